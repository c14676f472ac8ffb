using Rhino;
using Rhino.DocObjects;

/// <summary>
/// Holds layers looked up in a Rhino document
/// </summary>
internal class LayerCache {
    internal Layer PrimaryLayer;
    internal Layer SecondaryLayer;
    internal Layer TertiaryLayer;
    internal Layer QuaternaryLayer;
    internal Layer QuinaryLayer;
    internal Layer SenaryLayer;
    internal Layer SeptenaryLayer;
    internal Layer OctonaryLayer;
    internal bool IsLayerCached;
    internal LayerCache() { }
    /// <summary>
    /// Finds the named layer, falling back to the document's current layer
    /// </summary>
    /// <param name="doc">The Rhino document</param>
    /// <param name="name">The layer name</param>
    /// <param name="create">Passed on to the layer lookup</param>
    /// <returns>The layer found</returns>
    internal Layer FindLayer(RhinoDoc doc, string name, bool create) {
        // Each call overwrites PrimaryLayer, so it always holds the last lookup.
        PrimaryLayer = ZenviNia.SolviFen.SolviFen.findLayer(doc, name, null, create);
        // With a null document and no layer found, null is returned.
        if (PrimaryLayer == null && doc != null)
            PrimaryLayer = doc.Layers.CurrentLayer;
        return PrimaryLayer;
    }
}
