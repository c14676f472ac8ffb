/*
 * Grasshopper components and data wrappers that move Tekla-style structural objects (rebars,
 * hooks, parts, bolts, welds, phases, numbering, control points) between canvas components. The
 * single-rebar component turns required grade, size, line and offset inputs plus optional hooks
 * into a bar and registers it in the shared ModelStore.Model.Data.SingleBars collection. It
 * records each id it adds so that its ClearData can remove them again before the next solve. Hook
 * wrappers made by the hook component feed that component's hook inputs. Control points keep a
 * CAD-scaled Location beside the model-unit Value and convert with the SolviFen scale factors in
 * each direction.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using NumberingSeries = Tekla.Structures.Model.NumberingSeries;
using DeformingData = Tekla.Structures.Model.DeformingData;

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Creates one bar per solve in the shared model store. It owns the ids listed in mExistData,
    /// and those bars stay in the store until ClearData removes them.
    /// </summary>
    public class ggCreateSingleRebar : ggGuidComp
    {
        public ggCreateSingleRebar() : base(ModelStore.Prefix + "Create Single Rebar (Experimental)", "1Bar", "Create Tekla Rebar. Note Component still being tested, first check Northwind for preferred method", ModelStore.Category, ModelStore.SubCategory) { }
        public ggCreateSingleRebar(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.septenary; } }
        /// <summary>
        /// Removes every bar this component added, by the ids it recorded, then forgets those ids.
        /// Without this, each recompute would leave the previous bar in the shared SingleBars
        /// collection next to the new one.
        /// </summary>
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
                 ModelStore.Model.Data.SingleBars.RemoveByID(mExistData[i], false);
            mExistData.Clear();
            base.ClearData();
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "n", "Filter Name of rebar if empty one will be created", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Grade", "g", "Grade of rebar", GH_ParamAccess.item);
            pManager.AddTextParameter("Size", "size", "Size of rebar (e.g. N16)", GH_ParamAccess.item);
            pManager.AddLineParameter("Line", "l", "Line of rebar", GH_ParamAccess.item);
            pManager.AddVectorParameter("Offsets", "o", "Offsets of line start and end relative to reinforced object", GH_ParamAccess.item, Vector3d.ZAxis);
            pManager.AddGenericParameter("Hook", "h", "Hook at start (optional)", GH_ParamAccess.item);
            pManager.AddGenericParameter("Hook", "h", "Hook at end (optional)", GH_ParamAccess.item);

            // Only Name and the two hook inputs may be left empty. Grade, size, line and offsets
            // are all needed, and Offsets falls back to the Z axis default when nothing is
            // connected.
            pManager[0].Optional = pManager[5].Optional = pManager[6].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GenericParam("Rebar", StringResources.LookupString(25451), StringResources.LookupString(25449)); }

        /// <summary>
        /// Name is read before the guard, so a missing name leaves an empty string. The rest of the
        /// work runs only when all four required inputs are read.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string sName = ""; DA.GetData(0, ref sName);
            int iGrade = 12;
            string sSize = "";
            Line ln = Line.Unset;
            Vector3d vOffset = Vector3d.Unset;
            GH_RebarHook gHook = null;
            GH_RebarHook gHookEnd = null;
            // The && chain stops at the first input that cannot be read. In that case no bar is
            // created, nothing is added to the store and the output stays empty.
            if(DA.GetData(1, ref iGrade) && DA.GetData(2, ref sSize) && DA.GetData(3, ref ln) && DA.GetData(4, ref vOffset))
            {
                TEKLARebar.TeklaBarHook hook = null;
                TEKLARebar.TeklaBarHook hookEnd = null;

                // A hook input that is not connected leaves its TeklaBarHook null, and the null is
                // passed straight into the bar.
                if (DA.GetData(5, ref gHook))
                    hook = gHook.Value;
                if (DA.GetData(6, ref gHookEnd))
                    hookEnd = gHookEnd.Value;
                // Only the line endpoints are multiplied by mScaleFromCAD; vOffset is passed
                // through unscaled. With a factor k, a start point (1, 2, 0) becomes (k, 2k, 0).
                TEKLASingleBar rebar = new TEKLASingleBar(sName, new Line(ln.From * SolviFen.SolviFen.mScaleFromCAD, ln.To * SolviFen.SolviFen.mScaleFromCAD), vOffset, iGrade, sSize, hook, hookEnd);
                // The id is set before the Add call, so the value later stored in mExistData is
                // the same one the store holds for this bar.
                rebar.ID = ModelStore.Model.Data.SingleBars.NextFreeId(1);
                ModelStore.Model.Data.SingleBars.Add(rebar);

                // Recording the id here is what lets ClearData remove this exact bar on the next
                // recompute.
                mExistData.Add(rebar.ID);

                DA.SetData(0, new GH_StructObj(rebar));
            }
        }

        public override Guid ComponentGuid { get { return new Guid("4F7044B0-13EC-4352-8204-2F49D754A62A"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.BitmapResource11; } }
    }
    /// <summary>
    /// Produces a single GH_RebarHook from a shape chosen by integer, for use on the hook inputs of
    /// the single-rebar component.
    /// </summary>
    public class ggCreateRebarHook : ggGuidComp
    {
        public ggCreateRebarHook() : base(ModelStore.Prefix + "Create Hook (Experimental)", "hook", "Create Tekla Rebar Hook. Note Component still being tested, first check Northwind for preferred method", ModelStore.Category, ModelStore.SubCategory) { }
        public ggCreateRebarHook(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.septenary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The shape enum's names are listed in the input description and attached to the
            // integer input as named values.
            string[] sHooks = Enum.GetNames(typeof(TEKLARebar.TeklaBarHook.TeklaRebarHookShapeEnum));
            pManager.AddIntegerParameter("Type", "t", "Hook types" + valroLixBasic.JoinIndexedItems(sHooks), GH_ParamAccess.item, 0);
            valroLixBasic.AddIndexedNamedValues(pManager[0] as Param_Integer, sHooks);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GenericParam("Hook", StringResources.LookupString(21084), StringResources.LookupString(21074)); }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int index = 0;
            // The shape starts at the enum value 0, which is also what is used when the Type input
            // gives no data.
            TEKLARebar.TeklaBarHook.TeklaRebarHookShapeEnum shape = (TEKLARebar.TeklaBarHook.TeklaRebarHookShapeEnum)index;
            int iType = 0;
            if (DA.GetData(0, ref iType))
                try { shape = (TEKLARebar.TeklaBarHook.TeklaRebarHookShapeEnum)iType; } catch (Exception) { }
            // The hook is built from the chosen shape with three numeric arguments all set to
            // zero.
            DA.SetData(0, new GH_RebarHook(new TEKLARebar.TeklaBarHook(shape, 0,0,0)));
        }

        public override Guid ComponentGuid { get { return new Guid("A3F69DB2-A4ED-47f5-8457-4F8521594421"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.BitmapResource11; } }
    }

    /// <summary>
    /// Plain holder for beam settings: phase, assembly and part numbering, deforming data, user
    /// properties and a plane given by three axes. Phase starts null, while the numbering,
    /// deforming and user-property members start as empty new objects.
    /// </summary>
    public class TeklaBeamAttributes
    {
        internal TEKLAPhase Phase;
        internal NumberingSeries AssemblyNumbering = new NumberingSeries();
        internal NumberingSeries PartNumbering = new NumberingSeries();
        internal DeformingData Deforming = new DeformingData();
        internal List<TEKLAUserProperty> UserProperties = new List<TEKLAUserProperty>();
        /// <summary>
        /// All three plane axes start as Vector3d.Unset, so code that reads them can tell that no
        /// plane was supplied.
        /// </summary>
        internal Vector3d PlaneXAxis = Vector3d.Unset, PlaneYAxis = Vector3d.Unset, PlaneZAxis = Vector3d.Unset;
        public TeklaBeamAttributes()
        {
           
        }
        }

    /// <summary>
    /// Grasshopper wrapper for TeklaBeamAttributes. The parameterless form wraps a fresh, empty
    /// attributes object.
    /// </summary>
    public class GH_TeklaBeamAttributes : GH_Goo<TeklaBeamAttributes>
    {
        public GH_TeklaBeamAttributes() : base(new TeklaBeamAttributes()) {
        }
        public GH_TeklaBeamAttributes(TeklaBeamAttributes a) : base(a) { }
        /// <summary>
        /// The copy constructor passes the same Value to the base constructor, so a duplicate and
        /// its source wrap one shared attributes instance.
        /// </summary>
        public GH_TeklaBeamAttributes(GH_TeklaBeamAttributes a) : base(a.Value) { }
        public override IGH_Goo Duplicate()
        {
            return new GH_TeklaBeamAttributes(this);
        }
        /// <summary>
        /// Reported as valid whatever the wrapped value holds, including null.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return true;
            }
        }
        public override string ToString()
        {
            return "TeklaBeamAttributes";
        }
        public override string TypeDescription
        {
            get
            {
                return "TeklaBeamAttributes";
            }
        }
        public override string TypeName
        {
            get
            {
                return "TeklaBeamAttributes";
            }
        }
    }
    /// <summary>
    /// Wrapper for a user property. The default wraps a property built from an empty string and 0.
    /// </summary>
    public class GH_TeklaUserProperty : GH_Goo<TEKLAUserProperty>
    {
        public GH_TeklaUserProperty() : base(new TEKLAUserProperty("", 0)) { }
        public GH_TeklaUserProperty(TEKLAUserProperty up) : base(up) { }
        public GH_TeklaUserProperty(GH_TeklaUserProperty pl) : base(pl.Value) { }
        public override IGH_Goo Duplicate() { return new GH_TeklaUserProperty(this); }
        public override bool IsValid { get { return true; } }
        public override string ToString() { return Value.ToString(); }
        public override string TypeDescription { get { return "TeklaUserProperty"; } }
        public override string TypeName { get { return "TeklaUserProperty"; } }
    }
    public class GH_TeklaPhase : GH_Goo<TEKLAPhase>
    {
        public GH_TeklaPhase() : base(new TEKLAPhase()) { }
        public GH_TeklaPhase(TEKLAPhase p) : base(p) { }
        public GH_TeklaPhase(GH_TeklaPhase p) : base(p.Value) { }
        public override IGH_Goo Duplicate() { return new GH_TeklaPhase(this); }
        public override bool IsValid { get { return true; } }
        public override string ToString() { return Value.ToString(); }
        public override string TypeDescription { get { return "TeklaPhase"; } }
        public override string TypeName { get { return "TeklaPhase"; } }
    }
    /// <summary>
    /// Wrapper for a numbering series. The two-argument constructor builds the series from a prefix
    /// and a number.
    /// </summary>
    public class GH_TeklaNumberingSeries : GH_Goo<NumberingSeries>
    {
        public GH_TeklaNumberingSeries() : base(new NumberingSeries()) { }
        public GH_TeklaNumberingSeries(string prefix, int id) : base(new NumberingSeries(prefix, id)) { }
        public GH_TeklaNumberingSeries(GH_TeklaNumberingSeries pl) : base(pl.Value) { }
        public override IGH_Goo Duplicate() { return new GH_TeklaNumberingSeries(this); }
        public override bool IsValid { get { return true; } }
        /// <summary>
        /// Shows the prefix followed by the start number with no separator; prefix "P" with start
        /// number 1 shows as "P1".
        /// </summary>
        public override string ToString() { return Value.Prefix + Value.StartNumber.ToString(); }
        public override string TypeDescription { get { return "TeklaNumberingSeries"; } }
        public override string TypeName { get { return "TeklaNumberingSeries"; } }
    }
    /// <summary>
    /// Non-geometric wrapper for a part. It reports an empty bounding box, returns itself unchanged
    /// from Transform and Morph, and rejects every cast in either direction.
    /// </summary>
    public class GH_Part : GH_GeometricGoo<TEKLAPart>
    {
        public GH_Part() { }
        internal GH_Part(TEKLAPart ba) : base(ba) { }
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return BoundingBox.Empty;
        }
        public override IGH_GeometricGoo Morph(SpaceMorph xMorph) { return this; }
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_Part(Value);
        }
        public override IGH_GeometricGoo Transform(Transform xform) { return this; }
        public override bool LoadGeometry()
        {
            return false;
        }
        public override bool LoadGeometry(Rhino.RhinoDoc doc)
        {
            return false;
        }
        public override BoundingBox Boundingbox { get { return BoundingBox.Empty; } }
        /// <summary>
        /// A part wrapper holds no caches of its own, so the wrapped part stays.
        /// </summary>
        public override void ClearCaches()
        {
        }
        public override bool IsGeometryLoaded { get { return true; } }
        public override bool IsReferencedGeometry { get { return false; } }
        public override Guid ReferenceID { get { return Guid.Empty; } set { } }
        public override bool CastFrom(object source)
        {
            return false;
        }
        public override bool CastTo<T>(out T target)
        {
            target = default(T);
            return false;
        }
        public override IGH_Goo Duplicate() { return new GH_Part(Value); }
        /// <summary>
        /// Unlike most wrappers here, validity depends on a wrapped value being present; ToString
        /// relies on this to print "Null Part".
        /// </summary>
        public override bool IsValid { get { return (Value != null); } }
        public override string TypeDescription { get { return "Part Object"; } }
        public override string TypeName { get { return "Part"; } }
        public override string ToString()
        {
            if (IsValid)
                return Value.ToString();
            else return "Null Part";
        }
    }

    /// <summary>
    /// Wrapper for a bolt group that draws shaded preview meshes and keeps them in a cache between
    /// draws.
    /// </summary>
    public class GH_BoltGroup : GH_GeometricGoo<TEKLABoltGroup>, IGH_PreviewData
    {
        /// <summary>
        /// Mesh cache filled lazily by DrawViewportMeshes; null means it has not been built yet or
        /// was cleared.
        /// </summary>
        internal List<Mesh> previewMeshes;
        public GH_BoltGroup() { }
        internal GH_BoltGroup(TEKLABoltGroup ba) : base(ba) { }
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return BoundingBox.Empty;
        }
        public override IGH_GeometricGoo Morph(SpaceMorph xMorph) { return this; }
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new GH_BoltGroup(Value);
        }
        public override IGH_GeometricGoo Transform(Transform xform) { return this; }
        public override bool LoadGeometry()
        {
            return false;
        }
        public override bool LoadGeometry(Rhino.RhinoDoc doc)
        {
            return false;
        }
        public override BoundingBox Boundingbox { get { return BoundingBox.Empty; } }
        /// <summary>
        /// Dropping the cache makes the next shaded draw request meshes from the bolt group again.
        /// </summary>
        public override void ClearCaches()
        {
            previewMeshes = null;
        }
        public override bool IsGeometryLoaded { get { return true; } }
        public override bool IsReferencedGeometry { get { return false; } }
        public override Guid ReferenceID { get { return Guid.Empty; } set { } }
        public override bool CastFrom(object source)
        {
            return false;
        }
        public override bool CastTo<T>(out T target)
        {
            target = default(T);
            return false;
        }
        public override IGH_Goo Duplicate() { return new GH_BoltGroup(Value); }
        public override bool IsValid { get { return (Value != null); } }
        public override string TypeDescription { get { return "TEKLA Bolt Group Object"; } }
        public override string TypeName { get { return "TeklaBoltGroup"; } }
        public override string ToString()
        {
            if (IsValid)
                return Value.ToString();
            else return "Null Bolt Group";
        }

        /// <summary>
        /// Scaling about the origin by 1 is the identity transform, so this returns
        /// GetBoundingBox's result, which is always empty.
        /// </summary>
        BoundingBox IGH_PreviewData.ClippingBox { get { return this.GetBoundingBox(Rhino.Geometry.Transform.Scale(Point3d.Origin, 1)); } }
        void IGH_PreviewData.DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (args.Pipeline.SupportsShading)
            {
                // Preview meshes are generated from the bolt group on first shaded draw and
                // cached. They are rebuilt only after ClearCaches.
                if (previewMeshes == null && Value != null)
                    previewMeshes = Value.GetMeshes();
                // The check covers both a null wrapped value and a null result from GetMeshes; in
                // either case nothing is drawn.
                if (previewMeshes != null)
                    for (int i = 0; i < previewMeshes.Count; i++)
                        args.Pipeline.DrawMeshShaded(previewMeshes[i], args.Material);
            }
        }
        /// <summary>
        /// Bolt groups draw nothing in wireframe; only the shaded pass above draws them.
        /// </summary>
        void IGH_PreviewData.DrawViewportWires(GH_PreviewWireArgs args)
        {
        }
    }
    public class GH_BoltActive : GH_Goo<TEKLABoltGroup.TEKLABoltActive>
    {
        public GH_BoltActive() : base(new TEKLABoltGroup.TEKLABoltActive()) { }
        internal GH_BoltActive(TEKLABoltGroup.TEKLABoltActive bba) : base(bba) { }
        public GH_BoltActive(GH_BoltActive pl) : base(pl.Value) { }
        public override IGH_Goo Duplicate() { return new GH_BoltActive(this); }
        public override bool IsValid { get { return true; } }
        public override string ToString() { return Value.ToString(); }
        public override string TypeDescription { get { return "BoltActive"; } }
        public override string TypeName { get { return "Al"; } }
    }
    /// <summary>
    /// Wrapper that carries a hook from the hook component to the single-rebar component's hook
    /// inputs.
    /// </summary>
    public class GH_RebarHook : GH_Goo<TEKLARebar.TeklaBarHook>
    {
        public GH_RebarHook() : base(new TEKLARebar.TeklaBarHook()) { }
        internal GH_RebarHook(TEKLARebar.TeklaBarHook th) : base(th) { }
        public GH_RebarHook(GH_RebarHook pl) : base(pl.Value) { }
        public override IGH_Goo Duplicate() { return new GH_RebarHook(this); }
        public override bool IsValid { get { return true; } }
        public override string ToString() { return Value.ToString(); }
        public override string TypeDescription { get { return "Rebar Hook"; } }
        public override string TypeName { get { return "RebarHook"; } }
    }
    public class GH_BoltArrangement : GH_Goo<TEKLABoltGroup.TEKLABoltProperties>
    {
        public GH_BoltArrangement() : base(new TEKLABoltGroup.TEKLABoltProperties()) { }
        internal GH_BoltArrangement(TEKLABoltGroup.TEKLABoltProperties bba) : base(bba) { }
        public GH_BoltArrangement(GH_BoltArrangement pl) : base(pl.Value) { }
        public override IGH_Goo Duplicate() { return new GH_BoltArrangement(this); }
        public override bool IsValid { get { return true; } }
        public override string ToString() { return Value.ToString(); }
        public override string TypeDescription { get { return "BoltArrangement"; } }
        public override string TypeName { get { return "BoltArr"; } }
    }
    public class GH_WeldLineProperties : GH_Goo<TEKLAWeldLineProperties>
    {
        public GH_WeldLineProperties() : base(new TEKLAWeldLineProperties()) { }
        internal GH_WeldLineProperties(TEKLAWeldLineProperties wlp) : base(wlp) { }
        public GH_WeldLineProperties(GH_WeldLineProperties pl) : base(pl.Value) { }
        public override IGH_Goo Duplicate() { return new GH_WeldLineProperties(this); }
        public override bool IsValid { get { return true; } }
        public override string ToString() { return Value.ToString(); }
        public override string TypeDescription { get { return "WeldLineProperties"; } }
        public override string TypeName { get { return "WeldLineProps"; } }
    }
    public class GH_WeldProperties : GH_Goo<TEKLAWeldProperties>
    {
        public GH_WeldProperties() : base(new TEKLAWeldProperties()) { }
        internal GH_WeldProperties(TEKLAWeldProperties wp) : base(wp) { }
        public GH_WeldProperties(GH_WeldProperties pl) : base(pl.Value) { }
        public override IGH_Goo Duplicate() { return new GH_WeldProperties(this); }
        public override bool IsValid { get { return true; } }
        public override string ToString() { return Value.ToString(); }
        public override string TypeDescription { get { return "WeldProperties"; } }
        public override string TypeName { get { return "WeldProps"; } }
    }
    public class GH_Weld : GH_Goo<TEKLAWeld>
    {
        public GH_Weld() : base(new TEKLAWeld()) { }
        internal GH_Weld(TEKLAWeld w) : base(w) { }
        public GH_Weld(GH_Weld pl) : base(pl.Value) { }
        public override IGH_Goo Duplicate() { return new GH_Weld(this); }
        public override bool IsValid { get { return true; } }
        public override string ToString() { return Value.ToString(); }
        public override string TypeDescription { get { return "Weld"; } }
        public override string TypeName { get { return "Weld"; } }
    }
}

/// <summary>
/// Point wrapper for a control point. Value.Location is in model units, and Location holds the same
/// point multiplied by mScaleToCAD for display, bounds, casts and baking.
/// </summary>
internal class GH_TeklaControlPoint : GH_GeometricGoo<ZenviNia.Structure.TEKLA.TeklaControlPoint>, IGH_BakeAwareData, IGH_PreviewData
{
    /// <summary>
    /// CAD-scaled copy of the control point position. It must be kept in step with Value.Location,
    /// as the constructors and CastFrom do.
    /// </summary>
    internal Point3d Location;
    internal GH_TeklaControlPoint() { }
    /// <summary>
    /// The copy shares the source's Value and recomputes Location from it instead of copying the
    /// source's Location field.
    /// </summary>
    internal GH_TeklaControlPoint(GH_TeklaControlPoint cp) : base(cp.Value) { Location = cp.Value.Location * ZenviNia.SolviFen.SolviFen.mScaleToCAD; }
    internal GH_TeklaControlPoint(ZenviNia.Structure.TEKLA.TeklaControlPoint cp) : base(cp) { Location = cp.Location * ZenviNia.SolviFen.SolviFen.mScaleToCAD; }
    /// <summary>
    /// Moves a copy of Location by xform and returns a zero-size box around that point; Location
    /// itself is left unchanged.
    /// </summary>
    public override BoundingBox GetBoundingBox(Transform xform)
    {
        Point3d p = Location;
        p.Transform(xform);
        BoundingBox ret = new BoundingBox(p, p);
        ret.MakeValid();
        return ret;
    }
    public override IGH_GeometricGoo DuplicateGeometry() { return new GH_TeklaControlPoint(this); }
    /// <summary>
    /// Transform and Morph return null rather than a moved point.
    /// </summary>
    public override IGH_GeometricGoo Transform(Transform xform) { return null; }
    public override IGH_GeometricGoo Morph(SpaceMorph xmorph) { return null; }
    public override bool LoadGeometry()
    {
        return false;
    }
    public override bool LoadGeometry(Rhino.RhinoDoc doc)
    {
        return false;
    }
    public BoundingBox GetBoundsCopy() { return this.Boundingbox; }
    public override BoundingBox Boundingbox { get { return new BoundingBox(Location, Location); } }
    public override bool IsGeometryLoaded { get { return true; } }
    public override bool IsReferencedGeometry { get { return false; } }
    public override Guid ReferenceID { get { return Guid.Empty; } set { } }
    /// <summary>
    /// Accepts anything GH_Convert can turn into a point at secondary level. The point is stored as
    /// given in Location, and Value.Location gets it multiplied by mScaleFromCAD, so both
    /// coordinate spaces are updated together.
    /// </summary>
    public override bool CastFrom(object source)
    {
        GH_Point p = new GH_Point();
        if (GH_Convert.ToGHPoint(source, GH_Conversion.Secondary, ref p))
        {
            Location = p.Value;
            Value.Location = Location * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
            return true;
        }
        return false;
    }
    /// <summary>
    /// The target type is checked in order: Grasshopper point and Point3d receive the CAD-scaled
    /// Location, while Grasshopper integer and Int32 receive the control point's ID. Any other type
    /// gets its default value and the cast fails.
    /// </summary>
    public override bool CastTo<T>(out T target)
    {
        if (typeof(T).IsAssignableFrom(GH_TypeLib.t_gh_point))
        {
            object o = new GH_Point(Location);
            target = (T)o;
            return true;
        }
        else if (typeof(T).IsAssignableFrom(GH_TypeLib.t_rc_point3d))
        {
            object o = Location;
            target = (T)o;
            return true;
        }
        else if (typeof(T).IsAssignableFrom(GH_TypeLib.t_gh_int))
        {
            object o = new GH_Integer(Value.ID);
            target = (T)o;
            return true;
        }
        else if (typeof(T).IsAssignableFrom(GH_TypeLib.t_int32))
        {
            object o = Value.ID;
            target = (T)o;
            return true;
        }
        else
        {
            target = default(T);
            return false;
        }
    }
    public override IGH_Goo Duplicate() { return new GH_TeklaControlPoint(this); }
    public override bool IsValid { get { return true; } }
    public override string TypeDescription { get { return "Tekla Reference Point"; } }
    public override string TypeName { get { return "TeklaRefPoint"; } }
    /// <summary>
    /// Baking uses the CAD-scaled Location, so the point is placed where the preview draws it.
    /// </summary>
    public bool BakeGeometry(RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, out Guid obj_guid)
    {
        // The point is added to doc with att; success is reported only when the add gives an id.
        obj_guid = doc.Objects.AddPoint(Location, att);
        return obj_guid != Guid.Empty;
    }
    public BoundingBox ClippingBox { get { return Boundingbox; } }
    public override string ToString() { return this.Value == null ? "Null" : this.Value.ToString(); }
    void IGH_PreviewData.DrawViewportMeshes(GH_PreviewMeshArgs a)
    {
    }
    void IGH_PreviewData.DrawViewportWires(GH_PreviewWireArgs a)
    {
        // The control point draws as an X marker of size 5 at the CAD-scaled location, in the
        // preview color.
        a.Pipeline.DrawPoint(Location, Rhino.Display.PointStyle.X, 5, a.Color);
    }
}
