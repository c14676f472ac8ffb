/*
 * Holds shared defaults: a name and a path read from string resources, and a model with tolerance
 * 0.0001, set once.
 */
using ZenviNia.Structure;

internal class ModelDefaults {
    internal static string DefaultName;
    internal static string DefaultPath;
    internal static StructureModel DefaultModel;
    public ModelDefaults() { }
    static ModelDefaults() {
        DefaultName = StringResources.LookupString(22306);
        DefaultPath = StringResources.LookupString(20691);
        DefaultModel = new StructureModel(0.0001);
    }
}
