/*
 * Presents a ContourPlatePart as Grasshopper geometry that previews, casts and bakes as a brep.
 * The preview brep comes from GetBrep(false) and is cached on first draw or cast. Bounds come
 * separately from the plate outline scaled to CAD units, and ClearCaches resets both caches.
 * Baking asks GetBrep(true) each time, and Transform and Morph hand back this same instance.
 */
using System;

using ZenviNia.Structure.TEKLA;
using ZenviNia.GH.Structure;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ZenviNia.SolviFen;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;

class TeklaBrepGoo : GH_Part, IGH_BakeAwareData, IGH_PreviewData
{
    internal Brep cachedBrep = null;
    /// <summary>
    /// Any box that fails IsValid, Unset included, makes Boundingbox compute the bounds again.
    /// </summary>
    internal BoundingBox cachedBounds = BoundingBox.Unset;
    internal TeklaBrepGoo() : base() { }
    internal TeklaBrepGoo(ContourPlatePart part) : base(part) { }

    #region Overrides
    /// <summary>
    /// BoundingBox is a struct, so transforming this local copy leaves cachedBounds as it was.
    /// </summary>
    public override BoundingBox GetBoundingBox(Transform xform)
    {
        BoundingBox box = Boundingbox;
        box.Transform(xform);
        return box;
    }

    public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
    {
        return this;
    }

    /// <summary>
    /// The copy wraps the same part with empty caches. Value must be a ContourPlatePart or null for
    /// the cast to succeed.
    /// </summary>
    public override IGH_GeometricGoo DuplicateGeometry() { return new TeklaBrepGoo((ContourPlatePart)this.Value); }
    public BoundingBox GetBounds() { return Boundingbox; }

    public override IGH_GeometricGoo Transform(Transform xform)
    {
        return this;
    }

    public override bool LoadGeometry()
    {
        return false;
    }

    public override bool LoadGeometry(RhinoDoc doc)
    {
        return false;
    }

    public override BoundingBox Boundingbox
    {
        get
        {
            if (!cachedBounds.IsValid)
            {
                cachedBounds = BoundingBox.Empty;
                // A Value of another part type, or a plate without an outline, leaves the bounds
                // Empty.
                ContourPlatePart plate = this.Value as ContourPlatePart;
                if (plate != null)
                {
                    Curve outline = plate.Outline;
                    if (outline != null)
                    {
                        // The outline is duplicated before scaling, so the plate's own curve keeps
                        // its size. With a scale of 1000, an outline reaching x = 2 gives a box
                        // reaching x = 2000.
                        Curve crv = outline.DuplicateCurve();
                        crv.Scale(SolviFen.mScaleToCAD);
                        cachedBounds = crv.GetBoundingBox(false);
                    }
                }
            }
            return cachedBounds;
        }
    }

    public override void ClearCaches()
    {
        cachedBrep = null;
        cachedBounds = BoundingBox.Unset;
    }
    public override bool IsGeometryLoaded { get { return true; } }
    public override bool IsReferencedGeometry { get { return false; } }
    public override Guid ReferenceID { get { return Guid.Empty; } set { } }

    public override bool CastFrom(object source)
    {
        return false;
    }

    /// <summary>
    /// Only brep targets succeed, the Grasshopper brep being tested first; both come from the
    /// preview cache, not from the GetBrep(true) used when baking.
    /// </summary>
    public override bool CastTo<Q>(out Q target)
    {
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_gh_brep))
        {
            Brep rc = GetCachedBrep();
            if (rc != null)
            {
                object ow = new GH_Brep(rc);
                target = (Q)ow;
                return true;
            }
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_rc_brep))
        {
            Brep rc = GetCachedBrep();
            if (rc != null)
            {
                object ow = rc;
                target = (Q)ow;
                return true;
            }
        }
        target = default(Q);
        return false;
    }

    public override IGH_Goo Duplicate() { return new TeklaBrepGoo((ContourPlatePart)this.Value); }

    public override bool IsValid { get { return this.Value != null; } }

    /// <summary>
    /// Type strings are looked up from StringResources by number.
    /// </summary>
    public override string TypeDescription { get { return StringResources.LookupString(13327); } }
    public override string TypeName { get { return StringResources.LookupString(12325); } }

    public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out System.Guid rc)
    {
        if (this.IsValid)
        {
            Brep brep = Value.GetBrep(true);
            if (brep != null)
            {
                // GetBrep gives the brep in CAD units already. It is fetched fresh instead of
                // reusing the preview cache.
                rc = doc.Objects.AddBrep(brep, att);
                return true;
            }
        }
        rc = Guid.Empty;
        return false;
    }

    public BoundingBox ClippingBox
    {
        get
        {
            return Boundingbox;
        }
    }

    void IGH_PreviewData.DrawViewportMeshes(GH_PreviewMeshArgs args)
    {
        Brep brep = GetCachedBrep();
        if (brep != null)
            args.Pipeline.DrawBrepShaded(brep, args.Material);
    }

    void IGH_PreviewData.DrawViewportWires(GH_PreviewWireArgs args)
    {
        Brep brep = GetCachedBrep();
        if (brep != null)
            args.Pipeline.DrawBrepWires(brep, args.Color, args.Thickness);
    }

    public override string ToString()
    {
        if (!this.IsValid)
            return StringResources.LookupString(12752);
        return this.Value.ToString();
    }
    #endregion

    /// <summary>
    /// Fills cachedBrep on the first call. If GetBrep returns null the cache stays null, and the
    /// next call asks again.
    /// </summary>
    private Brep GetCachedBrep()
    {
        if (cachedBrep == null)
            cachedBrep = ((ContourPlatePart)this.Value).GetBrep(false);
        return cachedBrep;
    }
}
