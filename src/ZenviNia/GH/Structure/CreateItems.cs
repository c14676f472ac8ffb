/*
 * Grasshopper components that turn canvas inputs into entries of the shared ModelStore.Model.Data
 * store: a Tekla item with a shape built from breps, and control points, lines, circles and
 * planes; a last component builds a planar bolt group. The control geometry components first scale
 * lengths from CAD units with SolviFen.mScaleFromCAD. Each storing component adds its object to a
 * ModelStore collection, records the object's ID in mExistData, and outputs a string or wrapper
 * for downstream components. Each ClearData override removes the recorded IDs from the store
 * before clearing its lists and calling the base. The bolt component stores nothing and only
 * outputs a GH_BoltGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;

using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using ZenviNia.SolviFen;
using ZenviNia.Properties;
namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Builds a TEKLAShape from breps and a TEKLAItem that refers to it through the upper-cased
    /// Guid input, adds both to the model store, and outputs the item as a string.
    /// </summary>
    public class ggCreateItemShape : ggGuidComp
    {
        /// <summary>
        /// IDs of the shapes this component added to ModelStore.Model.Data.Shapes, so ClearData can
        /// remove exactly those.
        /// </summary>
        protected List<int> mExistShapes = new List<int>();
        public ggCreateItemShape() : base(ModelStore.Prefix + StringResources.LookupString(12479), "S.Shape", "Create Shape", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quinary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Guid", "gd", "Guid", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "na", "Name of Item (optional)", GH_ParamAccess.item, "");
            pManager.AddBrepParameter("Breps", "bs", "List of Breps that the Shape consists of, Ensure Planar", GH_ParamAccess.list);
            pManager.AddTextParameter("Shape Name", "Sn", "Name of Shape (optional)", GH_ParamAccess.item);
            // Name and Shape Name may be left unconnected; Guid and Breps must carry data or
            // SolveInstance returns without output.
            pManager[1].Optional = pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_StringParam("Item", "I", "Tekla Structure Item"); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = "", sName = "";
            string guid = "";
            if (!DA.GetData(0, ref guid))
                return;
            DA.GetData(1, ref name);
            List<GH_Brep> breps = new List<GH_Brep>();
            // A missing or empty brep list stops the solve before anything is added to the store,
            // so no shape or item is left without the other.
            if (!DA.GetDataList(2, breps))
                return;
            if(breps.Count < 1)
                return;
                
            DA.GetData(3, ref sName);
            List<Brep> brs = new List<Brep>();
            List<Guid> gds = new List<Guid>();
            // Breps that reference a Rhino document object are passed by their ReferenceID, and
            // only unreferenced breps are passed as geometry. For example, two referenced breps
            // and one drawn in Grasshopper give gds a count of 2 and brs a count of 1.
            foreach (GH_Brep b in breps)
            {
                if (b.ReferenceID != Guid.Empty)
                    gds.Add(b.ReferenceID);
                else
                    brs.Add(b.Value);
            }
            // The Guid is upper-cased here and again for the item, so the shape and the item carry
            // the same key whatever case the input used.
            TEKLAShape shape = new TEKLAShape(guid.ToUpper(), brs, gds);
            ModelStore.Model.Data.Shapes.Add(shape);
            // Shape ids are kept apart from mExistData so that ClearData can remove them from
            // Shapes rather than TeklaItems.
            mExistShapes.Add(shape.ID);

            // The item is placed on the world XY plane, and getGuid() supplies its own identifier,
            // separate from the shape Guid passed third.
            TEKLAItem item = new TEKLAItem(getGuid(), name, guid.ToUpper(), sName, Plane.WorldXY);
            ModelStore.Model.Data.TeklaItems.Add(item);
            
            mExistData.Add(item.ID);
            
            DA.SetData(0, item.ToString());
        }
        public override void ClearData()
        {
            // Items are removed before shapes; every ID recorded by earlier solutions is taken out
            // so the store does not keep stale entries when the component recomputes.
            for (int i = 0; i < mExistData.Count; i++)
            {
                TEKLAItem c = ModelStore.Model.Data.TeklaItems.RemoveByID(mExistData[i], true);
            }
            mExistData.Clear();

            for (int i = 0; i < mExistShapes.Count; i++)
                ModelStore.Model.Data.Shapes.RemoveByID(mExistShapes[i], true);
            mExistShapes.Clear();
            base.ClearData();
        }
        public override Guid ComponentGuid { get { return new Guid("{271d19ec-fb75-4b21-9123-890ef3f1e3bb}"); } }

        protected override System.Drawing.Bitmap Icon => Resources.BitmapResource14;
    }
    /// <summary>
    /// Creates a control point at the input location, scaled from CAD units, and registers it in
    /// ControlGeometries.
    /// </summary>
    public class ggCreateNode : valroLixCompStructureElement
    {
        public ggCreateNode() : base(ModelStore.Prefix + StringResources.LookupString(12627), "CreateNode", "Create Node") { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quinary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Location", "P", "Location of control point", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Node", "n", "Node defining control point", GH_ParamAccess.item);
        }
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
            {
                TEKLAControlGeometry c = ModelStore.Model.Data.ControlGeometries.RemoveByID(mExistData[i], false);
            }
            mExistData.Clear();
            base.ClearData();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d pt = Point3d.Unset;
            // An unconnected input or an invalid point produces no output and adds nothing to the
            // store.
            if (DA.GetData(0, ref pt))
            {
                if (pt.IsValid)
                {
                    string typ = "";
                    // The point is multiplied by mScaleFromCAD, so all three coordinates are
                    // scaled about the origin; with a factor of 0.001, (1000, 2000, 0) becomes (1,
                    // 2, 0).
                    TeklaControlPoint tlc = new TeklaControlPoint(pt * SolviFen.SolviFen.mScaleFromCAD, typ);
                    tlc.Guid = getGuid();
                    ModelStore.Model.Data.ControlGeometries.Add(tlc);
                    GH_TeklaControlPoint gh = new GH_TeklaControlPoint(tlc);
                    // The ID is read back through the wrapper to record the object that was just
                    // added, so ClearData removes it later.
                    mExistData.Add(gh.Value.ID);
                    DA.SetData(0, gh);
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid("{EB95E4AF-6BD5-4CC0-B3BE-F9042E3A9D4B}"); } }

        protected override System.Drawing.Bitmap Icon => Resources.BitmapResource21;
    }
    /// <summary>
    /// Creates a control line from a Rhino line with optional colour, broken flag and length, and
    /// converts coordinates and length to model units.
    /// </summary>
    public class ggCreateLine : valroLixCompStructureElement
    {
        public ggCreateLine() : base(ModelStore.Prefix + StringResources.LookupString(13028), "CreateControlLine", "Create Control Line") { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quinary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Line", "C", "Geometry of control line", GH_ParamAccess.item);
            pManager.AddColourParameter("Colour", "Cl", "Colour of line", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Broken", "B", "True if line is broken", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Length", "L", "Length", GH_ParamAccess.item, 0);
            // Colour and Broken may be left unconnected; Length still falls back to its default of
            // 0 when nothing is connected.
            pManager[1].Optional = pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Line", "L", "Control Line", GH_ParamAccess.item);
        }
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
            {
                TEKLAControlGeometry c = ModelStore.Model.Data.ControlGeometries.RemoveByID(mExistData[i], false);
            }
            mExistData.Clear();
            base.ClearData();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Line cl = Line.Unset;
            if (DA.GetData(0, ref cl))
            {
                if (cl.IsValid)
                {
                    // Color.Empty is kept when no colour is supplied, because GetData leaves the
                    // variable unchanged on failure.
                    System.Drawing.Color tcolour = Color.Empty;
                    DA.GetData(1, ref tcolour);
                    bool broken = false;
                    DA.GetData(2, ref broken);
                    double length = 0;
                    DA.GetData(3, ref length);
                    // Both end points are scaled separately, so the line keeps its direction while
                    // its length changes by the same factor.
                    cl = new Line(cl.From * SolviFen.SolviFen.mScaleFromCAD, cl.To * SolviFen.SolviFen.mScaleFromCAD);
                    // The Length input is scaled by the same factor as the geometry so both are
                    // expressed in the same units.
                    TEKLAControlLine tlc = new TEKLAControlLine(cl, "", tcolour, broken, length * SolviFen.SolviFen.mScaleFromCAD);
                    tlc.Guid = getGuid();
                    ModelStore.Model.Data.ControlGeometries.Add(tlc);
                    ControlLineGoo gh = new ControlLineGoo(tlc);
                    mExistData.Add(gh.Value.ID);
                    DA.SetData(0, gh);
                }
            }
        }

        public override Guid ComponentGuid { get { return new Guid("{6536B8DE-9971-48A0-8F06-97D3B1216354}"); } }

        protected override System.Drawing.Bitmap Icon => Resources.BitmapResource21;
    }
    /// <summary>
    /// Creates a control circle with optional colour and length, and scales it from CAD units
    /// before registering it.
    /// </summary>
    public class ggCreateCircle : valroLixCompStructureElement
    {
        public ggCreateCircle() : base(ModelStore.Prefix + StringResources.LookupString(12887), "CreateControlCircle", "Create Control Circle") { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quinary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCircleParameter("Circle", "O", "Geometry of control circle", GH_ParamAccess.item);
            pManager.AddColourParameter("Colour", "Cl", "Colour of control circle", GH_ParamAccess.item);
            pManager.AddNumberParameter("Length", "L", "Length", GH_ParamAccess.item, 0);
            pManager[1].Optional = pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Circle", "C", "Geometry of control circle", GH_ParamAccess.item);
        }
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
            {
                TEKLAControlGeometry c = ModelStore.Model.Data.ControlGeometries.RemoveByID(mExistData[i], false);
            }
            mExistData.Clear();
            base.ClearData();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Circle circle = Circle.Unset;
            if (DA.GetData(0, ref circle))
            {
                if (circle.IsValid)
                {
                    string type = "";
                    System.Drawing.Color tcolour = Color.Empty;
                    DA.GetData(1, ref tcolour);
                    double length = 0;
                    DA.GetData(2, ref length);
                    // Only the plane origin and the radius are scaled, while the X and Y axes are
                    // kept as direction vectors. For example, a factor of 0.001 turns a radius of
                    // 500 centred at (1000, 0, 0) into radius 0.5 at (1, 0, 0).
                    circle = new Circle(new Plane(circle.Plane.Origin * SolviFen.SolviFen.mScaleFromCAD, circle.Plane.XAxis, circle.Plane.YAxis), circle.Radius * SolviFen.SolviFen.mScaleFromCAD);
                    TEKLAControlCircle tlc = new TEKLAControlCircle(circle, type, tcolour, length * SolviFen.SolviFen.mScaleFromCAD);
                    tlc.Guid = getGuid();
                    ModelStore.Model.Data.ControlGeometries.Add(tlc);
                    ControlCircleGoo gh = new ControlCircleGoo(tlc);
                    mExistData.Add(gh.Value.ID);
                    DA.SetData(0, gh);
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid("{4061382A-361C-4447-AA82-1C47E6356980}"); } }

        protected override System.Drawing.Bitmap Icon => Resources.BitmapResource21;
    }
    /// <summary>
    /// Creates a control plane with a material flag and an X and Y size, all converted to model
    /// units before registration.
    /// </summary>
    public class ggCreatePlane : valroLixCompStructureElement
    {
        public ggCreatePlane() : base(ModelStore.Prefix + StringResources.LookupString(11675), "CreateControlPlane", "Create Control Plane") { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quinary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Geometry of control plane", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Material", "M", "True if control plane is material", GH_ParamAccess.item);
            // The size defaults are written in CAD units through mScaleToCAD, so they pass through
            // the same mScaleFromCAD conversion in SolveInstance as values typed by the user.
            pManager.AddNumberParameter("SizeX", "SX", "X Size of plane", GH_ParamAccess.item, 1 * SolviFen.SolviFen.mScaleToCAD);
            pManager.AddNumberParameter("SizeY", "SY", "Y Size of plane", GH_ParamAccess.item, 1 * SolviFen.SolviFen.mScaleToCAD);
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Plane", "P", "Control Plane", GH_ParamAccess.item);
        }
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
            {
                TEKLAControlGeometry c = ModelStore.Model.Data.ControlGeometries.RemoveByID(mExistData[i], false);
            }
            mExistData.Clear();
            base.ClearData();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane = Plane.Unset;
            if (DA.GetData(0, ref plane))
            {
                if (plane.IsValid)
                {
                    string type = "";
                    bool material = false;
                    // Material stays false when the optional input is unconnected.
                    DA.GetData(1, ref material);
                    double sizeX = 1, sizeY = 1;
                    DA.GetData(2, ref sizeX);
                    DA.GetData(3, ref sizeY);
                    // The plane is rebuilt with a scaled origin and its original axes, so
                    // orientation is kept and only the position is converted.
                    plane = new Plane(plane.Origin * SolviFen.SolviFen.mScaleFromCAD, plane.XAxis, plane.YAxis);
                    TEKLAControlPlane tlc = new TEKLAControlPlane(plane, type, material, sizeX * SolviFen.SolviFen.mScaleFromCAD, sizeY * SolviFen.SolviFen.mScaleFromCAD);
                    tlc.Guid = getGuid();
                    ModelStore.Model.Data.ControlGeometries.Add(tlc);
                    ControlPlaneGoo gh = new ControlPlaneGoo(tlc);
                    mExistData.Add(gh.Value.ID);
                    DA.SetData(0, gh);
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid("{90767FF4-CA17-44E4-A3DC-97AEC4115501}"); } }

        protected override System.Drawing.Bitmap Icon => Resources.BitmapResource21;
    }
    /// <summary>
    /// Builds a PlanarBoltGroup from a plane, bolt points, a hole arrangement, optional active
    /// holes, parts and user properties. The result is only output and is not added to the model
    /// store.
    /// </summary>
    public class ggCreateTeklaBoltXY : valroLixComp
    {
        public ggCreateTeklaBoltXY() : base(ModelStore.Prefix + StringResources.LookupString(11306), "SG.BoltXY", "Create BoltArray", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.senary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Bolt Plane Start at the middle of bolts", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "Pts", "Bolt points inside bolt plane, using the X and Y. Will replace it is AngleStart and Span are used.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Hole Type", "H", "Hole Type or 'bolt Arrangement'", GH_ParamAccess.item);
            pManager.AddGenericParameter("UserProperties", "U", "List of TeklaUserProperties", GH_ParamAccess.list);
            pManager.AddGenericParameter("Active Holes", "Ae", "Active Holes of Bolt", GH_ParamAccess.item);
            pManager.AddGenericParameter("Tekla Assembly, Parent, Part to add bolts,", "PR", "Tekla Assembly", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Auto rotate", "aR", "auto rotate on points", GH_ParamAccess.item, true);
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GeometryParam("Bolt Group", "BG", ""); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Plane ghp = null;
            if (!DA.GetData(0, ref ghp))
                return;
            List<GH_Point> pts = new List<GH_Point>();
            // Points are required even though the comment on the input says they can be replaced;
            // a failed list read ends the solve with no output.
            bool getPts = DA.GetDataList(1, pts);
            if (!getPts)
                return;
            GH_BoltArrangement gha = null;
            if (!DA.GetData(2, ref gha))
                return;
            // A default GH_BoltActive is used when the Active Holes input is empty, because
            // GetData then leaves this instance in place.
            GH_BoltActive gHA = new GH_BoltActive();
            DA.GetData(4, ref gHA);
            List<GH_Part> ghParts = new List<GH_Part>();
            List<TEKLAPart> teklaParts = new List<TEKLAPart>();
            if (DA.GetDataList(5, ghParts))
            {
                // Invalid part wrappers are dropped so the bolt group receives only parts that
                // pass IsValid.
                for (int i = 0; i < ghParts.Count; i++)
                    if (ghParts[i].IsValid)
                        teklaParts.Add(ghParts[i].Value);
            }
            GH_Boolean autoX = new GH_Boolean(true);
            DA.GetData(6, ref autoX);

            Plane plane = ghp.Value;
            // With auto rotate on and at least two points, the plane is re-oriented from the
            // points themselves. The origin moves to the projection of the first point, X points
            // toward the projection of the second, and Y is Z cross X, so the original Z axis is
            // kept.
            if (autoX.Value && pts.Count > 1)
            {
                plane.Origin = plane.ClosestPoint(pts[0].Value);
                Vector3d dir = plane.ClosestPoint(pts[1].Value) - plane.Origin;
                dir.Unitize();
                Vector3d dir2 = Vector3d.CrossProduct(plane.ZAxis, dir);
                plane.XAxis = dir;
                plane.YAxis = dir2;
            }
            double scale = SolviFen.SolviFen.mScaleFromCAD;
            List<Point2d> points = new List<Point2d>(pts.Count);
            // Each point is expressed in the coordinates of the possibly re-oriented plane and
            // then scaled. With a factor of 0.001, a point 1000 along X and 500 along Y of the
            // plane becomes (1, 0.5); null, invalid or unprojectable points are skipped.
            for (int i = 0; i < pts.Count; i++)
            {
                if (pts[i] == null || !pts[i].IsValid)
                    continue;
                Point3d pt = pts[i].Value;
                if (plane.ClosestParameter(pt, out double x, out double y))
                    points.Add(new Point2d(x * scale, y * scale));
            }
            // The origin goes through the full mXformFromCAD transform while the axes are passed
            // unchanged, because the bolt coordinates are already relative to this origin.
            Point3d startPoint = plane.Origin;
            startPoint.Transform(SolviFen.SolviFen.mXformFromCAD);
            PlanarBoltGroup grp = new PlanarBoltGroup(new Plane(startPoint, plane.XAxis, plane.YAxis), points, gha.Value, gHA.Value, teklaParts);
            List<GH_TeklaUserProperty> props = new List<GH_TeklaUserProperty>();
            // User properties are optional and are attached after construction only when the list
            // read succeeds.
            if (DA.GetDataList(3, props))
                grp.UserProperties = props.ConvertAll(a => a.Value);
            GH_BoltGroup g = new GH_BoltGroup(grp);
            DA.SetData(0, g);
        }
        public override Guid ComponentGuid { get { return new Guid("{23995713-82A9-4344-A15A-E2BCADBC1FDF}"); } }

        protected override System.Drawing.Bitmap Icon => Resources.BitmapResource14;
    }
}
