/*
 * Presents a TEKLABeam as Grasshopper geometry for previews, bounds, casts, baking and a
 * serialized chunk. CalculateRendering fills the preview mesh and the axis curve, plus the curve
 * from GetSectionCurve when the beam has no mesh. GetMesh and GetCurve run it on first use, and
 * ClearCaches lowers the flag so the next call rebuilds. Drawing and GetBoundingBox prefer the
 * mesh over the axis, while the Boundingbox property prefers the axis. Curve casts use the cached
 * axis, while brep, mesh, ID and plane casts read the beam directly.
 */
using System;

using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using ZenviNia.GH.Structure;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ZenviNia.SolviFen;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using GH_IO.Serialization;

/// <summary>
/// Grasshopper wrapper for a TEKLABeam. Preview geometry is cached lazily on first draw or bounds
/// query and rebuilt only after ClearCaches.
/// </summary>
class TeklaBeamGoo : GH_Part, IGH_BakeAwareData, IGH_PreviewData
{
    /// <summary>
    /// Raised once CalculateRendering has run, even when it found nothing, so a beam with no mesh
    /// or curve is not rebuilt on every draw.
    /// </summary>
    internal bool cachesBuilt = false;
    internal Mesh previewMesh = null;
    internal Curve cachedCurve = null;
    /// <summary>
    /// Filled only when the beam has no mesh; DrawViewportWires draws it on top of whichever of
    /// mesh or axis it drew.
    /// </summary>
    internal Curve fallbackCurve = null;
    internal TeklaBeamGoo(TEKLABeam part) : base(part) { }
    public TeklaBeamGoo() : base() { }
    /// <summary>
    /// Takes the source's Value only when it is non-null; caches start empty, so the copy builds
    /// its own preview on first use.
    /// </summary>
    internal TeklaBeamGoo(TeklaBeamGoo teklabeam) : base()
    {
        if (teklabeam.IsValid)
            this.Value = teklabeam.Value;
    }

    private void CalculateRendering()
    {
        // The flag is raised before any work, so a null Value still counts as built and leaves
        // every cache null.
        cachesBuilt = true;
        if (this.Value != null)
        {
            Mesh mesh = this.Value.MeshRep;
            // The mesh is duplicated, so later changes to the cache do not touch the beam's own
            // mesh.
            if (mesh != null)
                previewMesh = mesh.DuplicateMesh();
            // previewMesh is still null here only when MeshRep was null, so the section curve is
            // fetched just in that case.
            if (previewMesh == null)
            {
                Curve curve = this.Value.GetSectionCurve();
                if (curve != null)
                    fallbackCurve = curve;
            }
             // The axis is cached whether or not a mesh exists; GetCurve returns it.
             Curve axis = this.Value.Curve;
            if (axis != null)
                cachedCurve = axis.DuplicateCurve();
        }
    }
    private Mesh GetMesh()
    {
        if (!cachesBuilt)
            this.CalculateRendering();
        return previewMesh;
    }
    private Curve GetCurve()
    {
        if (!cachesBuilt)
            this.CalculateRendering();
        return cachedCurve;
    }
    #region Overrides
    /// <summary>
    /// A duplicate of the cached mesh is transformed, or a duplicate of the axis when there is no
    /// mesh, so the cached geometry keeps its shape. The result is Empty when neither exists.
    /// </summary>
    public override BoundingBox GetBoundingBox(Transform xform)
    {
        Mesh rc = GetMesh();
        if (rc != null)
        {
            rc = rc.DuplicateMesh();
            rc.Transform(xform);
            return rc.GetBoundingBox(false);
        }
        Curve crv = GetCurve();
        if (crv == null)
            return BoundingBox.Empty;
        crv = crv.DuplicateCurve();
        crv.Transform(xform);
        return crv.GetBoundingBox(false);
    }

    public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
    {
        return this;
    }

    public override IGH_GeometricGoo DuplicateGeometry() { return new TeklaBeamGoo(this); }
    public BoundingBox GetBounds() { return Boundingbox; }

    public override IGH_GeometricGoo Transform(Transform xform)
    {
        return null;
    }

    public override bool LoadGeometry()
    {
        return false;
    }

    public override bool LoadGeometry(RhinoDoc doc)
    {
        return false;
    }

    /// <summary>
    /// Unlike GetBoundingBox, this tries curves first: the beam's mAxisCurve, then the cached axis,
    /// and the mesh only when no curve exists. Value must be non-null, because mAxisCurve is read
    /// without a check.
    /// </summary>
    public override BoundingBox Boundingbox
    {
        get
        {
            Curve crv = null;
            if (this.Value.mAxisCurve != null)
                crv = this.Value.mAxisCurve;
            else
                crv = GetCurve();
            if (crv != null)
                return crv.GetBoundingBox(false);
            Mesh mesh = GetMesh();
            if (mesh != null)
                return mesh.GetBoundingBox(false);
            return BoundingBox.Empty;
        }
    }

    /// <summary>
    /// Lowering cachesBuilt makes the next GetMesh or GetCurve call rebuild all three caches from
    /// the current Value.
    /// </summary>
    public override void ClearCaches()
    {
        cachesBuilt = false;
        previewMesh = null;
        cachedCurve = null;
        fallbackCurve = null;
    }
    public override bool IsGeometryLoaded { get { return true; } }
    public override bool IsReferencedGeometry { get { return false; } }
    public override Guid ReferenceID { get { return Guid.Empty; } set { } }

    public override bool CastFrom(object source)
    {
        GH_Curve crv = new GH_Curve();
        GH_Convert.ToGHCurve(source, GH_Conversion.Both, ref crv);
        return false;
    }

    /// <summary>
    /// Target types are tested in this order and the first match wins. A curve or brep branch with
    /// no geometry falls through to the later tests, while the integer, mesh and plane branches
    /// return true once matched.
    /// </summary>
    public override bool CastTo<Q>(out Q target)
    {
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_gh_curve))
        {
            Curve rc = GetCurve();
            if (rc != null)
            {
                object ow = new GH_Curve(rc);
                // Routing through object lets the generic cast compile; it holds because Q is
                // assignable from the wrapped type.
                target = (Q)ow;
                return true;
            }
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_rc_curve))
        {
            Curve rc = GetCurve();
            if (rc != null)
            {
                object ow = rc;
                target = (Q)ow;
                return true;
            }
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_rc_brep))
        {
            // GetBrep(true) is the same call BakeGeometry uses, so a cast brep and a baked brep
            // match.
            Brep rc = this.Value.GetBrep(true);
            if (rc != null)
            {
                object ow = rc;
                target = (Q)ow;
                return true;
            }
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_gh_brep))
        {
            Brep rc = this.Value.GetBrep(true);
            if (rc != null)
            {
                object ow = new GH_Brep(rc);
                target = (Q)ow;
                return true;
            }
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_guid))
        {
            StructObj value = Value;
            if (value != null)
            {
                object ow = value.Guid;
                target = (Q)ow;
                return true;
            }
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_gh_int))
        {
            // Both integer targets give the beam's ID.
            object w = new GH_Integer(Value.ID);
            target = (Q)w;
            return true;
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_int32))
        {
            object w = Value.ID;
            target = (Q)w;
            return true;
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_gh_mesh))
        {
            object ow = new GH_Mesh(this.Value.MeshRep);
            target = (Q)ow;
            return true;
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_rc_mesh))
        {
            object ow = this.Value.MeshRep;
            target = (Q)ow;
            return true;
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_gh_plane))
        {

            // Only the origin is scaled by SolviFen.mScaleToCAD, because the axes are directions.
            // With a scale of 1000, an origin at (1, 2, 0) becomes (1000, 2000, 0) and the axes
            // are kept as they are.
            Plane plane = this.Value.OrientationPlane();
            object ow = new GH_Plane(new Plane(plane.Origin * SolviFen.mScaleToCAD, plane.XAxis, plane.YAxis));                
            target = (Q)ow;
            return true;
        }
        if (typeof(Q).IsAssignableFrom(GH_TypeLib.t_rc_plane))
        {
            Plane plane = this.Value.OrientationPlane();
            object ow = new Plane(plane.Origin * SolviFen.mScaleToCAD, plane.XAxis, plane.YAxis);
            target = (Q)ow;
            return true;
        }
        target = default(Q);
        return false;
    }

    public override IGH_Goo Duplicate() { return new TeklaBeamGoo(this); }

    public override bool IsValid { get { return this.Value != null; } }

    public override string TypeDescription { get { return "Represents a MELDALIXGraphics Beam"; } }
    public override string TypeName { get { return "TeklaBeam"; } }


    /// <summary>
    /// A TEKLABEAM chunk holding Value.ToString() is written only when Value is set. The method
    /// returns true either way, so an empty beam writes nothing and still succeeds.
    /// </summary>
    public bool Write(GH_IWriter writer)
    {
        if (this.IsValid)
        {
            GH_IWriter chunk = writer.CreateChunk("TEKLABEAM");
            chunk.SetString("SERIALIZEDPART", this.Value.ToString());
        }
        return true;
    }

    public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out System.Guid rc)
    {
        // Bakes the brep, not the preview mesh; when GetBrep gives null the out value is
        // Guid.Empty and the result is false.
        Brep brep = Value.GetBrep(true);
        if (brep != null)
        {
            // GetBrep gives the brep in CAD units already, as CastTo gives its planes.
            rc = doc.Objects.AddBrep(brep, att);
            return true;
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
        Mesh vismesh = GetMesh();
        if (vismesh != null)
            args.Pipeline.DrawMeshShaded(vismesh, args.Material);
    }

    void IGH_PreviewData.DrawViewportWires(GH_PreviewWireArgs args)
    {
        // Wires come from the mesh when there is one, else from the axis.
        Mesh vismesh = GetMesh();
        if (vismesh != null)
            args.Pipeline.DrawMeshWires(vismesh, args.Color, args.Thickness);
        else
        {
            Curve vcrv = GetCurve();
            if (vcrv != null)
                args.Pipeline.DrawCurve(vcrv, args.Color, args.Thickness);
        }
        // fallbackCurve is read as a field because GetMesh above has already run
        // CalculateRendering.
        if (fallbackCurve != null)
            args.Pipeline.DrawCurve(fallbackCurve, args.Color, args.Thickness);
    }

    public override string ToString()
    {
        if (!this.IsValid)
            return "Invalid TEKLA Beam";
        return this.Value.ToString();
    }
    #endregion
}
