/*
 * Wraps the BrepReverseEngineer routines in two hidden Grasshopper components that take a Brep or
 * an object GUID, optionally with a section, and output a recovered centreline, local Z, working
 * planes, parts and bolt data. Each SolveInstance reads its inputs, turns the geometry input into
 * either a Brep or a Guid, and calls ExtractSectionProfile or ResolveBrepFromGuid to match. Both
 * calls are handed the component's catalogueIds list, which keeps its contents across solutions
 * until ClearData empties it. The SS3 variant exposes class name, cleanup and thickness inputs and
 * outputs bolt groups, while the SS2 variant fixes those arguments and turns bolt groups into axis
 * lines and diameters.
 */
using ZenviNia.SectionCatalogue;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Hidden component that forwards class name, cleanup and thickness inputs to the
    /// reverse-engineering calls and outputs the resulting bolt groups as GH_BoltGroup items.
    /// </summary>
    public class BrepReverseEngineerSS3_OBSOLETE : valroLixComp
    {
        /// <summary>
        /// Runs before a new solution: each id collected in catalogueIds is passed to GetSection
        /// with false, then the list is emptied so ids from the previous run do not carry over.
        /// </summary>
        public override void ClearData()
        {
            for (int i = 0; i < catalogueIds.Count; i++)
            {
                ModelStore.Model.SectionCatalog.Sections.GetSection(catalogueIds[i], false);
            }
            catalogueIds.Clear();
            base.ClearData();
        }
        /// <summary>
        /// Filled by the BrepReverseEngineer calls during SolveInstance and only emptied in
        /// ClearData, so it spans every iteration of one solution.
        /// </summary>
        internal List<int> catalogueIds = new List<int>();
        /// <summary>
        /// Both classes in this file register the same name and nickname; Grasshopper tells them
        /// apart only by ComponentGuid.
        /// </summary>
        public BrepReverseEngineerSS3_OBSOLETE()
          : base(ModelStore.Prefix + "BrepReverseEngineerSS", "Reverse Eng.", "Attempts to transform a surface structure built from planar faces", ModelStore.Category, ModelStore.SubCategory)
        { }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while definitions that already
        /// contain it still load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("StructuralMember", "StructuralMember", "Input a structural member to be updated or removed", GH_ParamAccess.item);
            // SolveInstance reads this input, not input 0, as the geometry: a Brep, or something
            // convertible to a GUID string.
            pManager.AddGenericParameter("Structure", "Structure", "Structural Object to access grid and/or levels", GH_ParamAccess.item);
            // Because this input has a persistent default of 0, DA.GetData normally succeeds and
            // replaces the document tolerance seeded in SolveInstance.
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerances on selection of points to be joined.  Internally set to model tolerance", GH_ParamAccess.item, 0);
            ParameterCatalogueRegion paramRegion = new ParameterCatalogueRegion();
            paramRegion.SetPersistentData(new GH_Integer(0));
            // The value list shows the Region enum names, and SolveInstance casts the selected
            // integer straight back to Region.
            valroLixBasic.AddIndexedNamedValues(paramRegion, Enum.GetNames(typeof(StructCatalogueCollection.Region)));
            pManager.AddParameter(paramRegion, "Catalogue Region", "Catalogue Region", "Region to be searched in cataloguing interface.", GH_ParamAccess.item);
            pManager.AddTextParameter("ClassName", "ClassName", "ClassName", GH_ParamAccess.item, "");
            // The default is expressed through mScaleToCAD, and SolveInstance multiplies the value
            // by mScaleFromCAD before passing it on.
            pManager.AddNumberParameter("Cleanup", "Cleanup", "Cleanup", GH_ParamAccess.item, 0.1 * SolviFen.SolviFen.mScaleToCAD);
            pManager.AddNumberParameter("ThicknessPlate", "TPlate", "ThicknessPlate", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("ThicknessEdge", "Tol", "ThicknessEdge", GH_ParamAccess.item, 2 / 1000.0 * SolviFen.SolviFen.mScaleToCAD);

            // Inputs 1, 2 and 3 stay required; input 1 is the one whose absence stops
            // SolveInstance before any output is set.
            pManager[0].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("GlobalID", "GlobalID", "GlobalID");
#pragma warning disable CS0618 // Type or member is obsolete
            pManager.Register_LineParam("Centreline", "Centreline", "Centreline");
#pragma warning restore CS0618 // Type or member is obsolete
            pManager.Register_VectorParam("Local Z", "Local Z", "Local Z");
            pManager.Register_StringParam("Info", "Info", "Info");
            // Only the first four outputs exist at this point, so only they are grafted: each
            // solution's single GlobalID, line, vector and name gets its own branch.
            pManager[0].DataMapping = pManager[1].DataMapping = pManager[2].DataMapping = pManager[3].DataMapping = GH_DataMapping.Graft;
            pManager.Register_GeometryParam("Component", "Component", "Component");
            pManager.Register_PlaneParam("WorkingPlanes", "WPs", "Working Plane Systems based on global plane, aligned to members");
            pManager.Register_GeometryParam("BoltGroups", "Bolts", "BoltGroups");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);
            IGH_Goo goo = null;
            // Without a geometry input the method returns before setting any output.
            if (!DA.GetData(1, ref goo))
                return;
            Brep arg = null;
            Guid g = Guid.Empty;
            string gIn = "";
            string info = "", name = "";
            // A Brep conversion failure falls back to reading the input as text and parsing it as
            // a Guid for ResolveBrepFromGuid.
            if (!GH_Convert.ToBrep(goo, ref arg, GH_Conversion.Both))
            {
                string s = "";
                if (!GH_Convert.ToString(goo, out s, GH_Conversion.Both))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not a valid reference");
                    // Only the three list outputs are nulled before returning on an unusable
                    // input.
                    DA.SetDataList(4, null);
                    DA.SetDataList(5, null);
                    DA.SetDataList(6, null);
                    return;
                }
                g = new Guid(s);
            }
            else if (goo is GH_Guid && RhinoDoc.ActiveDoc != null)
            {
                RhinoObject ro = RhinoDoc.ActiveDoc.Objects.Find(((GH_Guid)goo).Value);
                if (ro != null)
                    name = ro.Name;
            }
            SectionGoo sec = null;
            DA.GetData(0, ref sec);
            // 1e-4 applies only when no Rhino document is active; otherwise the model's absolute
            // tolerance is the fallback used if input 2 yields nothing.
            double tolerance = 1e-4;
            if (RhinoDoc.ActiveDoc != null)
                tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            GH_Number tol = new GH_Number(tolerance);
            GH_Number cleanup = new GH_Number(0);
            GH_Number thicknessPlate = new GH_Number(0), thicknessEdge = new GH_Number(0);
            GH_String className = new GH_String("");

            DA.GetData(2, ref tol);
            int catalogRegion = 0;
            StructCatalogueCollection.Region region = StructCatalogueCollection.Region.All;
            DA.GetData(3, ref catalogRegion);
            // The integer is interpreted as Region's underlying value.
            try { region = (StructCatalogueCollection.Region)catalogRegion; }
            catch (Exception) { }
            DA.GetData(4, ref className);
            DA.GetData(5, ref cleanup);
            DA.GetData(6, ref thicknessPlate);
            DA.GetData(7, ref thicknessEdge);
            
            Line l = new Line();
            Vector3d v = new Vector3d();
            List<GH_Plane> wps = new List<GH_Plane>();
            List<GH_Part> parts = new List<GH_Part>();
            StructBaseProperties mat = null;
            // A supplied section is initialised first, and it provides both the material
            // properties and the starting GlobalId, which the call below may overwrite through
            // ref.
            if (sec != null && sec.Value != null)
            {
                sec.Value.initSection(true);
                mat = sec.Value.baseProperties;
                gIn = sec.Value.GlobalId;
            }
            List<PlanarBoltGroup> boltGroups = new List<PlanarBoltGroup>();
            Curve axis = null;
            GH_RuntimeMessageLevel msgLevel;
            // Tolerance is passed unscaled, while cleanup and both thicknesses are multiplied by
            // mScaleFromCAD; for example the ThicknessEdge default 2/1000*mScaleToCAD arrives as
            // 0.002 when the two factors are reciprocal.
            if (arg != null)
                msgLevel = Structure.BrepReverseEngineer.ExtractSectionProfile(arg, "", mat, tol.Value, region, ref axis, ref v, ref gIn, className.Value, cleanup.Value * SolviFen.SolviFen.mScaleFromCAD, thicknessPlate.Value * SolviFen.SolviFen.mScaleFromCAD, thicknessEdge.Value * SolviFen.SolviFen.mScaleFromCAD, wps, parts, catalogueIds, boltGroups, ref info);
            else
                msgLevel = Structure.BrepReverseEngineer.ResolveBrepFromGuid(g, mat, tol.Value, region, ref axis, ref v, ref name, ref gIn, className.Value, cleanup.Value * SolviFen.SolviFen.mScaleFromCAD, thicknessPlate.Value * SolviFen.SolviFen.mScaleFromCAD, thicknessEdge.Value * SolviFen.SolviFen.mScaleFromCAD, wps, parts, catalogueIds, boltGroups, ref info);
            // A Blank result is reported as a warning carrying info; Remark and other levels add
            // no message.
            if (msgLevel == GH_RuntimeMessageLevel.Warning || msgLevel == GH_RuntimeMessageLevel.Blank)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, info);
            else if (msgLevel == GH_RuntimeMessageLevel.Error)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, info);
            // With no axis, the default Line, whose two points are both at the origin, is output.
            if (axis != null)
                l = new Line(axis.PointAtStart, axis.PointAtEnd);
            DA.SetData(0, new GH_String(gIn));
            DA.SetData(1, new GH_Line(l));
            DA.SetData(2, new GH_Vector(v));
            // Output 3 receives the object name, not the info text that goes into runtime
            // messages.
            DA.SetData(3, new GH_String(name));
            DA.SetDataList(4, parts);
            DA.SetDataList(5, wps);
            // Every bolt group returned must be a TEKLABoltGroup, or this cast throws.
            DA.SetDataList(6, boltGroups.ConvertAll(x => new GH_BoltGroup((ZenviNia.Structure.TEKLA.TEKLABoltGroup)x)));
        }
        /// <summary>
        /// This Guid must stay fixed so saved definitions bind to this class.
        /// </summary>
        public override Guid ComponentGuid => new Guid("f5f4f545-6b5c-49b9-8eba-e9e6eeb6b4f6");
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource24;
    }
    /// <summary>
    /// Hidden component that runs the same reverse engineering with fixed arguments and outputs
    /// bolt groups as one axis line and one diameter per bolt.
    /// </summary>
    public class BrepReverseEngineerSS2_OBSOLETE : valroLixComp
    {
        public override void ClearData()
        {
            for (int i = 0; i < catalogueIds.Count; i++)
            {
                ModelStore.Model.SectionCatalog.Sections.GetSection(catalogueIds[i], false);
            }
            catalogueIds.Clear();
            base.ClearData();
        }
        internal List<int> catalogueIds = new List<int>();
        public BrepReverseEngineerSS2_OBSOLETE()
          : base(ModelStore.Prefix + "BrepReverseEngineerSS", "Reverse Eng.", "Attempts to transform a surface structure built from planar faces", ModelStore.Category, ModelStore.SubCategory)
        { }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("StructuralMember", "StructuralMember", "Input a structural member to be updated or removed", GH_ParamAccess.item);
            // Set right after adding input 0 because pManager indexes only parameters already
            // added.
            pManager[0].Optional = true;
            pManager.AddGenericParameter("Structure", "Structure", "Structural Object to access grid and/or levels", GH_ParamAccess.item);
            pManager.AddNumberParameter("Tolerance", "Tol", "Tolerances on selection of points to be joined.  Internally set to model tolerance", GH_ParamAccess.item, 0);
            ParameterCatalogueRegion paramRegion = new ParameterCatalogueRegion();
            paramRegion.SetPersistentData(new GH_Integer(0));
            valroLixBasic.AddIndexedNamedValues(paramRegion, Enum.GetNames(typeof(StructCatalogueCollection.Region)));
            pManager.AddParameter(paramRegion, "Catalogue Region", "Catalogue Region", "Region to be searched in cataloguing interface.", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("GlobalID", "GlobalID", "GlobalID");
#pragma warning disable CS0618 // Type or member is obsolete
            pManager.Register_LineParam("Centreline", "Centreline", "Centreline");
#pragma warning restore CS0618 // Type or member is obsolete
            pManager.Register_VectorParam("Local Z", "Local Z", "Local Z");
            pManager.Register_StringParam("Info", "Info", "Info");
            // Grafts only the four single-value outputs registered above, as in the SS3 class.
            pManager[0].DataMapping = pManager[1].DataMapping = pManager[2].DataMapping = pManager[3].DataMapping = GH_DataMapping.Graft;
            pManager.Register_PlaneParam("WorkingPlanes", "WPs", "Working Plane Systems based on global plane, aligned to members");
            pManager.Register_GeometryParam("Component", "GlobalID", "Component");
            pManager.Register_LineParam("Bolt Axis", "Axis", "Bolt Axis");
            pManager.Register_DoubleParam("Bolt Diameter", "Axis", "Bolt Diameter");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);
            IGH_Goo goo = null;
            if (!DA.GetData(1, ref goo))
                return;
            Brep arg = null;
            Guid g = Guid.Empty;
            string gIn = "";
            string info = "", name = "";
            if (!GH_Convert.ToBrep(goo, ref arg, GH_Conversion.Both))
            {
                string s = "";
                if (!GH_Convert.ToString(goo, out s, GH_Conversion.Both))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not a valid reference");
                    DA.SetDataList(4, null);
                    DA.SetDataList(5, null);
                    DA.SetDataList(6, null);
                    // This variant has four list outputs, so indices 4 to 7 are nulled.
                    DA.SetDataList(7, null);
                    return;
                }
                g = new Guid(s);
            }
            else if (goo is GH_Guid && RhinoDoc.ActiveDoc != null)
            {
                RhinoObject ro = RhinoDoc.ActiveDoc.Objects.Find(((GH_Guid)goo).Value);
                if (ro != null)
                    name = ro.Name;
            }
            SectionGoo sec = null;
            DA.GetData(0, ref sec);
            double tolerance = 1e-4;
            if (RhinoDoc.ActiveDoc != null)
                tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            GH_Number tol = new GH_Number(tolerance);
            DA.GetData(2, ref tol);
            StructCatalogueCollection.Region region = StructCatalogueCollection.Region.All;
            int catalogRegion = 0;
            DA.GetData(3, ref catalogRegion);
            try { region = (StructCatalogueCollection.Region)catalogRegion; }
            catch (Exception) { }

            Line l = new Line();
            Vector3d v = new Vector3d();
            List<GH_Plane> wps = new List<GH_Plane>();
            List<GH_Part> parts = new List<GH_Part>();
            StructBaseProperties mat = null;
            if (sec != null && sec.Value != null)
            {
                sec.Value.initSection(true);
                mat = sec.Value.baseProperties;
                gIn = sec.Value.GlobalId;
            }
            List<GH_Line> boltAxes = new List<GH_Line>();
            List<GH_Number> boltDiameters = new List<GH_Number>();
            List<PlanarBoltGroup> boltGroups = new List<PlanarBoltGroup>();
            Curve axis = null;
            GH_RuntimeMessageLevel msgLevel;
            // Class name "XIX" and zero cleanup and thicknesses are passed as fixed values, unlike
            // the SS3 variant.
            if (arg != null)
                msgLevel = Structure.BrepReverseEngineer.ExtractSectionProfile(arg, "", mat, tol.Value, region, ref axis, ref v, ref gIn, "XIX", 0, 0, 0, wps, parts, catalogueIds, boltGroups, ref info);
            else
                msgLevel = Structure.BrepReverseEngineer.ResolveBrepFromGuid(g, mat, tol.Value, region, ref axis, ref v, ref name, ref gIn, "XIX", 0, 0, 0, wps, parts, catalogueIds, boltGroups, ref info);
            if (msgLevel == GH_RuntimeMessageLevel.Warning || msgLevel == GH_RuntimeMessageLevel.Blank)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, info);
            else if (msgLevel == GH_RuntimeMessageLevel.Error)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, info);
            if (axis != null)
                l = new Line(axis.PointAtStart, axis.PointAtEnd);
            // Flattens every group into parallel lists: a group with 4 points gives 4 axis lines
            // and 4 equal diameter entries.
            for (int i = 0; i < boltGroups.Count; i++)
            {
                PlanarBoltGroup bg = boltGroups[i];
                // The diameter is converted with mScaleToCAD here because it is a number, while
                // the line geometry is converted by the transform below.
                double diameter = bg.BoltProperties.diameter * SolviFen.SolviFen.mScaleToCAD;
                Plane p = bg.WorkPlane;
                Vector3d vec = p.ZAxis;
                vec.Unitize();
                // The axis starts at the bolt point on the work plane and runs directionZDistance
                // along the plane's negative Z.
                vec = -bg.BoltProperties.directionZDistance * vec;
                for(int j=0; j<bg.Points.Count; j++)
                {
                    boltDiameters.Add(new GH_Number(diameter));
                    Point2d pt = bg.Points[j];
                    // Bolt points are plane coordinates, so PointAt maps them into 3D using the
                    // group's work plane.
                    Point3d pt3 = p.PointAt(pt.X, pt.Y);
                    Line ln = new Line(pt3, pt3 + vec);
                    // The whole line is moved into CAD units, so its length and position are
                    // scaled together.
                    ln.Transform(SolviFen.SolviFen.mXformToCAD);
                    boltAxes.Add(new GH_Line(ln));
                }
            }
            DA.SetData(0, new GH_String(gIn));
            DA.SetData(1, new GH_Line(l));
            DA.SetData(2, new GH_Vector(v));
            DA.SetData(3, new GH_String(name));
            // Output order here is planes before parts, the reverse of the SS3 variant.
            DA.SetDataList(4, wps);
            DA.SetDataList(5, parts);
            DA.SetDataList(6, boltAxes);
            DA.SetDataList(7, boltDiameters);
        }
        public override Guid ComponentGuid => new Guid("e354f746-91ee-4d25-8ea4-e9e65ca3ceb2");
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource24;
    }
}
