/*
 * Builds a contour plate part from a 2d structural property and a closed curve inside a
 * Grasshopper component, and outputs it wrapped in a TeklaBrepGoo. Along the way it attaches
 * optional identifier, numbering series, phase, user properties, child plates, associated parts,
 * cut planes and bolt groups. The input curve is duplicated, moved by mXformFromCAD, then
 * classified as polyline, circle or polycurve. Each created plate whose class name is not "STEEL"
 * is added to the shared ModelStore model and its ID recorded in mExistData, which ClearData uses
 * to remove those nodes before the next solution. A hidden variant registers a different input
 * layout and hands all solving to the base Solve method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System.Drawing;

using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using ZenviNia.Structure.Props;

using Rhino.Geometry;
using static ZenviNia.SolviFen.SolviFen;

using Tekla.Structures.Model;

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Current plate component; mExistData, mXformFromCAD and getGuid are inherited from the base
    /// class.
    /// </summary>
    public class ggCreatePlate : ggCreatePlateSS2_OBSOLETE
    {
        /// <summary>
        /// Name, nickname and description come from the string table, while the prefix, category
        /// and subcategory are shared through ModelStore.
        /// </summary>
        public ggCreatePlate() : base(ModelStore.Prefix + StringResources.LookupString(6764), StringResources.LookupString(6686), StringResources.LookupString(6663), ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        /// <summary>
        /// Removes every node this component added to the shared model in earlier solutions, so a
        /// re-solve replaces its plates rather than adding more; the ID list is emptied before the
        /// base clears its own data.
        /// </summary>
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
                ModelStore.Model.Data.Nodes.RemoveByID(mExistData[i], false);
            mExistData.Clear();
            base.ClearData();
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Struct2dProp", "Properties", "2d Structural Properties", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve", "", "Defining Curve for 2d Element", GH_ParamAccess.item);
            string[] names = Enum.GetNames(typeof(DepthEnum));
            // The description is built from the DepthEnum names, and SolveInstance casts the
            // integer straight to DepthEnum, so the number entered is taken as an enum value.
            pManager.AddIntegerParameter("Depth", "", "Depth: " + valroLixBasic.JoinIndexedItems(names), GH_ParamAccess.item, 0);
            valroLixBasic.AddIndexedNamedValues(pManager[2] as Grasshopper.Kernel.Parameters.Param_Integer, names);
            pManager.AddTextParameter("Identifier", "", "Optional Identifier", GH_ParamAccess.item);
            pManager.AddGenericParameter("USER", "User Properties", "Optional User Properties as GH_TeklaProperty", GH_ParamAccess.list);
            pManager.AddGenericParameter(BasicParams.mNumberingSeriesGoo, BasicParams.mNumberingSeriesGoo, "Numbering Series for Part", GH_ParamAccess.item);
            pManager.AddGenericParameter(BasicParams.mNumberingSeriesAssemblyGoo, BasicParams.mNumberingSeriesAssemblyGoo, "Numbering Series for Assembly", GH_ParamAccess.item);
            pManager.AddGenericParameter(PhaseParams.mPhaseGoo, PhaseParams.mPhaseGoo, PhaseParams.mPhaseDescription, GH_ParamAccess.item);
            pManager.AddGeometryParameter("Geometry", "Geometry", "Additional Plate Geometry", GH_ParamAccess.list);
            pManager.AddGenericParameter("TEKLAPart", "Parts", "GH_Part associated with the Plate", GH_ParamAccess.list);

            pManager.AddPlaneParameter("Plane", "BoltPl.", "Bolt Plane", GH_ParamAccess.list);

            // Registered as a geometry parameter, but SolveInstance reads index 11 as a list of
            // GH_BoltGroup.
            pManager.AddGeometryParameter(BasicParams.mStringGoo, BasicParams.mStringGoo, "Ray Bolt Pattern in String Format", GH_ParamAccess.list);

            // Only the property, curve and depth stay required, and depth has a default of 0;
            // everything from the identifier at 3 through the bolt list at 11 may be left
            // unconnected.
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = pManager[8].Optional = pManager[9].Optional = pManager[10].Optional = pManager[11].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("TEKLAPlate", "TeklaPlate", "TEKLA Plate", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Nothing is produced unless both the property and the curve are supplied.
            GH_Struct2dProp goo = new GH_Struct2dProp();
            Curve c = null;
            if (DA.GetData(0, ref goo) && DA.GetData(1, ref c))
            {
                // p is reused later as scratch storage for Brep outline planes and cut planes.
                Rhino.Geometry.Plane p = new Rhino.Geometry.Plane();
                // An open curve stops here with an error and no output.
                if (!c.IsClosed)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve should be closed");
                else
                {
                    // MIDDLE is kept only if the Depth input yields no value; otherwise the
                    // integer is cast, e.g. 0 becomes the DepthEnum member whose value is 0.
                    DepthEnum depth = DepthEnum.MIDDLE;
                    int d = 0;
                    if (DA.GetData(2, ref d))
                    {
                        try
                        {
                            depth = (DepthEnum)d;
                        }
                        catch (Exception)
                        { }
                    }
                    string identifier = "";
                    GH_TeklaNumberingSeries tns = null, tnsa = null;
                    DA.GetData(3, ref identifier);
                    DA.GetData(5, ref tns);
                    DA.GetData(6, ref tnsa);
                    int tekPhase = -1;
                    GH_TeklaPhase gfPhs = null;
                    // tekPhase stays -1 when no phase is connected.
                    if (DA.GetData(7, ref gfPhs))
                        tekPhase = gfPhs.Value.ID;
                    NumberingSeries numSer = null, numSerA = null;
                    if (tns != null)
                        numSer = tns.Value;
                    if (tnsa != null)
                        numSerA = tnsa.Value;
                    // Fallback tolerances used when Rhino has no active document: 0.0001 absolute
                    // and one degree, about 0.01745 radians.
                    double tol = 0.0001, angleTol = Math.PI / 180;
                    if (Rhino.RhinoDoc.ActiveDoc != null)
                    {
                        tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                        angleTol = Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
                    }
                    // The duplicate takes the transform, so the caller's curve is left unchanged.
                    Curve c2 = c.DuplicateCurve();
                    c2.Transform(mXformFromCAD);
                    Polyline pl = null;
                    // The return value is ignored; a null pl is what marks the curve as not a
                    // polyline.
                    c2.TryGetPolyline(out pl);
                    ContourPlatePart pl1 = null;
                    // Shape selection order: polyline first, then a closed ArcCurve as a full
                    // circle, then a PolyCurve; any other curve type is simplified first and
                    // retried as an arc or polycurve.
                    if (pl != null)
                        pl1 = new ContourPlatePart(base.getGuid(), identifier, (Struct2DProp)(goo as GH_Struct2dProp).Value, new Rhino.Geometry.PolylineCurve(pl), depth, null) { AssemblyNumbering = numSerA, PartNumbering = numSer };
                    else
                    {
                        ArcCurve ac = c2 as ArcCurve;
                        if (ac != null && c2.IsClosed)
                            pl1 = new ContourPlatePart(base.getGuid(), identifier, (Struct2DProp)(goo as GH_Struct2dProp).Value, new Circle(ac.Arc), depth, null) { AssemblyNumbering = numSerA, PartNumbering = numSer };
                        else
                        {
                            PolyCurve pc = c2 as PolyCurve;
                            if (pc == null)
                            {
                                // tol is passed for both distance tolerances; an arc result
                                // becomes a circle, and anything else is tried as a polycurve.
                                Curve c3 = CurveConverter.SimplifyCurve(c2, tol, tol, angleTol, false);
                                ac = c3 as ArcCurve;
                                if (ac != null)
                                    pl1 = new ContourPlatePart(base.getGuid(), identifier, (Struct2DProp)(goo as GH_Struct2dProp).Value, new Circle(ac.Arc), depth, null) { AssemblyNumbering = numSerA, PartNumbering = numSer };
                                else
                                    pc = c3 as PolyCurve;
                            }
                            // If no branch produced a shape, pl1 stays null and the component sets
                            // no output and reports nothing.
                            if (pc != null)
                                pl1 = new ContourPlatePart(base.getGuid(), identifier, (Struct2DProp)(goo as GH_Struct2dProp).Value, pc, depth, null) { AssemblyNumbering = numSerA, PartNumbering = numSer };
                        }
                    }
                    if (pl1 != null)
                    {
                        pl1.Phase = tekPhase;
                        List<GH_TeklaUserProperty> UGH_TeklaUserProperty = new List<GH_TeklaUserProperty>();
                        // User properties replace pl1.UserProperties as a whole, and only when the
                        // list input has data.
                        if (DA.GetDataList(4, UGH_TeklaUserProperty))
                            pl1.UserProperties = UGH_TeklaUserProperty.ConvertAll(a => a.Value);

                        List<GH_Part> UGH_Part = new List<GH_Part>();
                        // Parts connected here go into FailedParts, not ChildParts.
                        if (DA.GetDataList(9, UGH_Part))
                            pl1.FailedParts.AddRange(UGH_Part.Select(a => a.Value));

                        List<IGH_GeometricGoo> goos = new List<IGH_GeometricGoo>();
                        // Each extra geometry item becomes a child: a GH_Part is added as is, a
                        // Brep is reduced to a plate outline with its own thickness, and a curve
                        // becomes a plate with the main property's thickness.
                        if (DA.GetDataList(8, goos))
                        {
                            for (int i = 0; i < goos.Count; i++)
                            {
                                GH_Part ghp = goos[i] as GH_Part;
                                if (ghp != null)
                                    pl1.ChildParts.Add(ghp.Value);
                                else
                                {
                                    string idf = "";
                                    // Child names follow the input index, Plate_0, Plate_1 and so
                                    // on, so items that are dropped still use up a number.
                                    string suggested = "Plate_" + i.ToString();
                                    Rhino.Geometry.Brep b = null;
                                    if (goos[i].CastTo(out b))
                                    {
                                        int th = 0;
                                        p = Rhino.Geometry.Plane.WorldXY;
                                        List<GH_Plane> ghPlanes = new List<GH_Plane>();
                                        List<GH_Part> ghParts = new List<GH_Part>();
                                        List<GH_BoltGroup> ghBolts = new List<GH_BoltGroup>();
                                        GH_RuntimeMessageLevel rml;
                                        // GetOutline returns the Brep's outline curve and fills th
                                        // with the plate thickness and p with its plane; a null
                                        // result sends the item on to the curve cast below.
                                        Curve c3 = BrepPlateReverseEngineer.GetOutline(b, ref th, ref p, ghPlanes, ghParts, ghBolts, tol, suggested, "", true, ref idf, out rml);
                                        if (c3 != null)
                                        {
                                            // The integer thickness is scaled by 0.001, e.g. th =
                                            // 12 gives 0.012, before it is compared with stored
                                            // thicknesses.
                                            double th1 = th * 0.001;
                                            // Scans stored props from index 1 up to Last
                                            // inclusive, skipping nulls, for the first one named
                                            // STEEL (any case) whose thickness lies within tol;
                                            // index 0 is never checked.
                                            int id = ModelDefaults.DefaultModel.Data.Struct2DProps.Last + 1;
                                            Struct2DProp p2 = null;
                                            for (int j = 1; j < id; j++)
                                            {
                                                Struct2DProp p3 = ModelDefaults.DefaultModel.Data.Struct2DProps[j];
                                                if (p3 != null)
                                                {
                                                    if (Math.Abs(p3.mThickness - th1) < tol && string.Compare(p3.Name, "STEEL", true) == 0)
                                                    {
                                                        p2 = p3;
                                                        break;
                                                    }
                                                }
                                            }
                                            // With no match a new STEEL prop is registered in the
                                            // default model, so later items of the same thickness
                                            // find and reuse it.
                                            if (p2 == null)
                                            {
                                                p2 = new Struct2DProp((int)(1000 * th1), "STEEL", "STEEL", "", false);
                                                ModelDefaults.DefaultModel.Data.Struct2DProps.Add(p2);
                                            }
                                            Polyline pl2 = null;
                                            if (c3.TryGetPolyline(out pl2))
                                            {
                                                // The outline comes back untransformed, so
                                                // mXformFromCAD is applied here to the polyline
                                                // copy.
                                                pl2.Transform(mXformFromCAD);
                                                pl1.ChildParts.Add(new ContourPlatePart(base.getGuid(), suggested, p2, new PolylineCurve(pl2), DepthEnum.MIDDLE, null));
                                                continue;
                                            }
                                            PolyCurve pc = c3 as PolyCurve;
                                            if (pc == null)
                                                pc = CurveConverter.SimplifyCurve(c3, tol, 2 * tol, angleTol, false) as PolyCurve;
                                            if (pc == null)
                                            {
                                                Circle cir = Circle.Unset;
                                                if (c3.TryGetCircle(out cir, tol))
                                                {
                                                    cir.Transform(mXformFromCAD);
                                                    pl1.ChildParts.Add(new ContourPlatePart(base.getGuid(), suggested, p2, cir, DepthEnum.MIDDLE, null));
                                                    continue;
                                                }
                                                // A Brep outline that is neither polyline, polycurve
                                                // nor circle aborts the whole solution, leaving no
                                                // output even though pl1 was already built.
                                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid plate curve");
                                                return;
                                            }
                                            pc.Transform(mXformFromCAD);
                                            pl1.ChildParts.Add(new ContourPlatePart(base.getGuid(), suggested, p2, pc, DepthEnum.MIDDLE, null));
                                            continue;
                                        }
                                    }
                                    Curve c4 = null;
                                    // Reached both for plain curves and for Breps whose outline
                                    // extraction returned null.
                                    if (goos[i].CastTo(out c4))
                                    {
                                        // Loose curves take the main plate's thickness, e.g. a
                                        // main thickness of 0.01 searches for a STEEL prop of
                                        // 0.01.
                                        double th1 = ((Struct2DProp)(goo as GH_Struct2dProp).Value).mThickness;
                                        int id = ModelDefaults.DefaultModel.Data.Struct2DProps.Last + 1;
                                        Struct2DProp p2 = null;
                                        for (int j = 1; j < id; j++)
                                        {
                                            Struct2DProp p3 = ModelDefaults.DefaultModel.Data.Struct2DProps[j];
                                            if (p3 != null)
                                            {
                                                if (Math.Abs(p3.mThickness - th1) < tol && string.Compare(p3.Name, "STEEL", true) == 0)
                                                {
                                                    p2 = p3;
                                                    break;
                                                }
                                            }
                                        }

                                        if (p2 == null)
                                        {
                                            p2 = new Struct2DProp((int)(1000 * ((Struct2DProp)(goo as GH_Struct2dProp).Value).mThickness), "STEEL", "STEEL", "", false);
                                            ModelDefaults.DefaultModel.Data.Struct2DProps.Add(p2);
                                        }
                                        // Duplicated so the transforms below do not modify the
                                        // input geometry.
                                        c4 = c4.DuplicateCurve();
                                        PolyCurve pc = c4 as PolyCurve;
                                        if (pc == null)
                                        {
                                            Curve c3 = CurveConverter.SimplifyCurve(c4, tol, 2 * tol, angleTol, false);
                                            ArcCurve ac2 = c3 as ArcCurve;
                                            if (ac2 != null)
                                            {
                                                ac2.Transform(mXformFromCAD);
                                                // Unlike Brep children, which use MIDDLE, curve
                                                // children keep the main plate's depth.
                                                ContourPlatePart pl2 = new ContourPlatePart(base.getGuid(), suggested, p2, new Circle(ac2.Arc), depth, null);
                                                pl1.ChildParts.Add(pl2);
                                            }
                                            else
                                                pc = c3 as PolyCurve;
                                        }
                                        // If simplification gives neither an arc nor a polycurve,
                                        // the item is dropped without a message.
                                        if (pc != null)
                                        {
                                            pc.Transform(mXformFromCAD);
                                            ContourPlatePart pl2 = new ContourPlatePart(base.getGuid(), suggested, p2, pc, depth, null);
                                            pl1.ChildParts.Add(pl2);
                                        }
                                    }
                                    else
                                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Plate Input at Index " + i.ToString() + " was not Part, Brep or Curve");
                                }
                            }
                        };
                        List<GH_Plane> UGH_Plane = new List<GH_Plane>();
                        if (DA.GetDataList(10, UGH_Plane))
                        {
                            for (int i = 0; i < UGH_Plane.Count; i++)
                            {
                                // Invalid planes are skipped without a message.
                                if (UGH_Plane[i].IsValid)
                                {
                                    // Only the origin is moved by mXformFromCAD; the X and Y axes
                                    // are copied untransformed.
                                    p = UGH_Plane[i].Value;
                                    Point3d pt = p.Origin;
                                    pt.Transform(mXformFromCAD);
                                    pl1.CutPlanes.Add(new Rhino.Geometry.Plane(pt, p.XAxis, p.YAxis));
                                }
                            }
                        }
                        List<GH_BoltGroup> ghBGs = new List<GH_BoltGroup>();
                        if (DA.GetDataList(11, ghBGs))
                        {
                            for (int i = 0; i < ghBGs.Count; i++)
                            {
                                // Bolt group entries with a null value are skipped.
                                if (ghBGs[i].Value != null)
                                    pl1.BoltGroups.Add(ghBGs[i].Value);
                            }
                        }

                        // A plate whose class name is STEEL is still output, but it is neither
                        // added to ModelStore nor tracked for removal in ClearData.
                        if (pl1.ClassName != "STEEL")
                        {
                            ModelStore.Model.Data.Nodes.Add(pl1);
                            mExistData.Add(pl1.ID);
                        }
                        // The output is set whether or not the plate was added to the model.
                        DA.SetData(0, new TeklaBrepGoo(pl1));
                    }
                }
            }
        }
        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("954d307b-8564-4505-9eb2-756024c4c18b");
        protected override Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource07;
    }
    /// <summary>
    /// Older plate component with a different input layout: no assembly numbering series, an added
    /// Group input, and the geometry list last.
    /// </summary>
    public class ggCreatePlate5_OBSOLETE : ggCreatePlateSS2_OBSOLETE
    {
        public ggCreatePlate5_OBSOLETE() : base(ModelStore.Prefix + StringResources.LookupString(5267), StringResources.LookupString(5261), StringResources.LookupString(5253), ModelStore.Category, ModelStore.SubCategory) { }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while definitions that use it still
        /// load.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Same cleanup as the current component: nodes recorded in mExistData are removed from the
        /// shared model before the base clears its data.
        /// </summary>
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
                ModelStore.Model.Data.Nodes.RemoveByID(mExistData[i], false);
            mExistData.Clear();
            base.ClearData();
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Plate", "Struct2dProp", "2d Structural Properties", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve", "", "Defining Curve for 2d Element", GH_ParamAccess.item);
            string[] names = Enum.GetNames(typeof(DepthEnum));
            pManager.AddIntegerParameter("Depth", "", "Depth: " + valroLixBasic.JoinIndexedItems(names), GH_ParamAccess.item, 0);
            valroLixBasic.AddIndexedNamedValues(pManager[2] as Grasshopper.Kernel.Parameters.Param_Integer, names);
            pManager.AddTextParameter("Identifier", "", "Optional Identifier", GH_ParamAccess.item);
            pManager.AddGenericParameter("USER", "User Properties", "Optional User Properties as GH_TeklaProperty", GH_ParamAccess.list);
            pManager.AddGenericParameter("NumberingSeries", "Numbering Series", "Numbering Series for Part", GH_ParamAccess.item);

            pManager.AddGenericParameter("Group", "Group", "Sub-assembly position code", GH_ParamAccess.item);
            pManager.AddGenericParameter("Phase", "Phase", "Construction phase", GH_ParamAccess.item);
            pManager.AddGeometryParameter("TEKLAPart", "Parts", "GH_Part associated with the Plate", GH_ParamAccess.list);

            pManager.AddPlaneParameter("Plane", "BoltPl.", "Bolt Plane", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Geometry", "Geometry", "Additional Plate Geometry", GH_ParamAccess.list);

            // Everything from the identifier at 3 through the bolt plane list at 10 is optional.
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = pManager[8].Optional = pManager[9].Optional = pManager[10].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("TEKLABeam", "TeklaBeam", "TEKLA Beam", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // All solving is delegated to the base class Solve with both flags set.
            this.Solve(DA, true, true);
        }
        /// <summary>
        /// Kept as its own fixed GUID so saved definitions still resolve to this obsolete
        /// component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("e77d0503-7eee-4010-bbe8-3a9ea24bf998");
        protected override Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource07;
    }
}
