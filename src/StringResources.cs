/// <summary>
/// The code's own hidden strings. The table is not part of the source, so every id gives the empty string.
/// </summary>
internal static class StringResources
{
    internal static string LookupString(int id) { return ""; }
}
