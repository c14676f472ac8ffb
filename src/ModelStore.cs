/// <summary>
/// Static values shared by the components: the strings used for category, subcategory and menu
/// names, and the one structure model that baking reads.
/// </summary>
internal class ModelStore
{
    internal static string Category = "ZenviNia";
    internal static ZenviNia.Structure.StructureModel Model = new ZenviNia.Structure.StructureModel(0.0001);
    internal static string Label = "https://zenvinia.example";
    internal static string Prefix = "Tekla";
    internal static string SubCategory = "Tekla";
}
