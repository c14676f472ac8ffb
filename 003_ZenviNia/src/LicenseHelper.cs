/// <summary>
/// The licence check. No licence key ships with the source and none is made, so every check answers
/// that the licence is not valid.
/// </summary>
internal class LicenseHelper
{
    internal enum LicenseStatus { Valid, NotFound }

    internal static LicenseHelper Instance;

    internal LicenseHelper()
    {
        Instance = this;
    }

    /// <summary>
    /// Checks the licence and says what is wrong in problems.
    /// </summary>
    internal LicenseStatus awe(ref string problems)
    {
        problems = "No licence key found.";
        return LicenseStatus.NotFound;
    }
}
