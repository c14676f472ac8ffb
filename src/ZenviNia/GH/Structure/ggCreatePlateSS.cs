/*
 * Defines three Grasshopper components that build a contour plate part from a closed curve and a
 * 2D structural property, attach child parts, cut planes and bolt groups to it, and output it as
 * TeklaBrepGoo. The two derived classes change only the input registration and the flags they pass
 * to the shared Solve method in ggCreatePlateSS2_OBSOLETE. The userProps flag shifts every input
 * after index 3 by one. A solve that registers its plate in ModelStore.Model.Data.Nodes also
 * records the plate ID in mExistData, and ClearData walks that list to remove those nodes before
 * the next solve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using ZenviNia.Ifc;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino;
using ZenviNia.SolviFen;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Adds a User Properties list at index 4 and calls Solve with userProps true, so every later
    /// input sits one index higher than in ggCreatePlateSS3_OBSOLETE: numbering series at 5 and 6,
    /// parts at 7, cut planes at 8 and bolt groups at 9.
    /// </summary>
    public class ggCreatePlateSS4_OBSOLETE : ggCreatePlateSS2_OBSOLETE
    {
        /// <summary>
        /// Passes its strings to the protected five-argument constructor of
        /// ggCreatePlateSS2_OBSOLETE; the ComponentGuid override is what tells this component apart
        /// from the other two.
        /// </summary>
        public ggCreatePlateSS4_OBSOLETE() : base(ModelStore.Prefix + FaceConstants.CREATE + valleBex.SS_Suffix, "ggPlateSS", "3D TEKLA Structures Plate created from closed curve", ModelStore.Category, ModelStore.SubCategory) { }
        /// <summary>
        /// GH_Exposure.hidden keeps the component out of the ribbon, while placed instances still
        /// load by their GUID.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        /// <summary>
        /// Removes the nodes this component added on earlier solves by their IDs in mExistData,
        /// then empties the list, so the loop reached through base.ClearData finds nothing left to
        /// remove.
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
            // Registration order must match the fixed indices read in Solve: 0 property, 1 curve,
            // 2 depth, 3 assembly number, 4 user properties, then the counter-driven inputs from
            // 5.
            pManager.AddGenericParameter(Struct2DProp.NAME, Struct2DProp.ABREV, Struct2DProp.DESC + " to utilise", GH_ParamAccess.item);
            pManager.AddCurveParameter("curve", "Curve", "Curve to create Panel/Slab", GH_ParamAccess.item);
            string[] enumNames = Enum.GetNames(typeof(DepthEnum));
            // The depth input defaults to 0, and its description lists the DepthEnum names by
            // index; Solve casts the integer straight to DepthEnum.
            pManager.AddIntegerParameter(ParameterDepthPosition.NAME, ParameterDepthPosition.ABREV, ParameterDepthPosition.DESC + " " + valroLixBasic.JoinIndexedItems(enumNames), GH_ParamAccess.item, 0);
            // pManager[2] is the integer depth input just added, so the cast to Param_Integer
            // targets the parameter that AddIntegerParameter created.
            valroLixBasic.AddIndexedNamedValues(pManager[2] as Param_Integer, enumNames);
            pManager.AddTextParameter(TeklaAssemblyNumber.NAME, TeklaAssemblyNumber.ABREV, TeklaAssemblyNumber.DESC, GH_ParamAccess.item);
            pManager.AddGenericParameter("User Properties", "userProps", "TEKLA Structures User Properties to apply", GH_ParamAccess.list);
            pManager.AddGenericParameter(NumberingSeriesValue.NAME, NumberingSeriesValue.ABREV, NumberingSeriesValue.DESC, GH_ParamAccess.item);
            pManager.AddGenericParameter(NumberingSeriesAssembly.NAME, NumberingSeriesAssembly.ABREV, NumberingSeriesAssembly.DESC, GH_ParamAccess.item);
            pManager.AddGeometryParameter(ParameterBoltPartReference.NAME, ParameterBoltPartReference.ABREV, ParameterBoltPartReference.DESC, GH_ParamAccess.list);
            pManager.AddPlaneParameter(ParameterReferencePlanePart.NAME, ParameterReferencePlanePart.ABREV, ParameterReferencePlanePart.DESC, GH_ParamAccess.list);
            pManager.AddGeometryParameter(ParameterBoltGroup.NAME, ParameterBoltGroup.ABREV, ParameterBoltGroup.DESC, GH_ParamAccess.list);

            // Together with the next line this makes every input from 3 to 9 optional, leaving
            // only the property, the curve and the defaulted depth required.
            pManager[8].Optional = pManager[9].Optional = true;
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Panel", "Panel", "PLATE created");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // userProps true makes Solve read the user property list from index 4 and start the
            // numbering series at 5; phase false leaves the plate phase at -1.
            Solve(DA, true, false);
        }
        public override Guid ComponentGuid => new Guid("{014C0A75-C2CF-492C-8265-AFFB3145F90D}");
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource07;
    }
    /// <summary>
    /// Has the same layout as ggCreatePlateSS4_OBSOLETE but no User Properties input, so Solve
    /// reads the numbering series at 4 and 5, parts at 6, cut planes at 7 and bolt groups at 8.
    /// </summary>
    public class ggCreatePlateSS3_OBSOLETE : ggCreatePlateSS2_OBSOLETE
    {
        public ggCreatePlateSS3_OBSOLETE() : base(ModelStore.Prefix + FaceConstants.CREATE + valleBex.SS_Suffix, "ggPlateSS", "3D TEKLA Structures Plate created from closed curve", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
                ModelStore.Model.Data.Nodes.RemoveByID(mExistData[i], false);
            mExistData.Clear();
            base.ClearData();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(Struct2DProp.NAME, Struct2DProp.ABREV, "Struct 2D Props to utilise", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve", "crv", "Curve to create Panel/Slab", GH_ParamAccess.item);
            string[] enumNames = Enum.GetNames(typeof(DepthEnum));
            pManager.AddIntegerParameter("Depth", "Dpth", "Offset from centre of curve to extrude " + valroLixBasic.JoinIndexedItems(enumNames), GH_ParamAccess.item, 0);
            valroLixBasic.AddIndexedNamedValues(pManager[2] as Param_Integer, enumNames);
            pManager.AddTextParameter(TeklaAssemblyNumber.NAME, TeklaAssemblyNumber.ABREV, TeklaAssemblyNumber.DESC, GH_ParamAccess.item);
            pManager.AddGenericParameter(NumberingSeriesValue.NAME, NumberingSeriesValue.ABREV, NumberingSeriesValue.DESC, GH_ParamAccess.item);
            pManager.AddGenericParameter(NumberingSeriesAssembly.NAME, NumberingSeriesAssembly.ABREV, NumberingSeriesAssembly.DESC, GH_ParamAccess.item);
            pManager.AddGeometryParameter(ParameterBoltPartReference.NAME, ParameterBoltPartReference.ABREV, ParameterBoltPartReference.DESC, GH_ParamAccess.list);
            pManager.AddPlaneParameter(ParameterReferencePlanePart.NAME, ParameterReferencePlanePart.ABREV, ParameterReferencePlanePart.DESC, GH_ParamAccess.list);
            pManager.AddGeometryParameter(ParameterBoltGroup.NAME, ParameterBoltGroup.ABREV, ParameterBoltGroup.DESC, GH_ParamAccess.list);
            // With the next line this makes inputs 3 to 8 optional; only the property, the curve
            // and the defaulted depth are required.
            pManager[7].Optional = pManager[8].Optional = true;
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Panel", "pnl", "PLATE created");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // With both flags false, numbering starts at index 4 and no phase input is read.
            Solve(DA, false, false);
        }
        public override Guid ComponentGuid => new Guid("{FEC37FD8-4FCB-43B0-BDFE-1F005EFE64FE}");
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource07;
    }

    /// <summary>
    /// Holds the Solve method shared by all three components. It registers the same nine inputs as
    /// ggCreatePlateSS3_OBSOLETE, but builds the depth input as a ParameterDepthPosition instance
    /// instead of a plain integer parameter.
    /// </summary>
    public class ggCreatePlateSS2_OBSOLETE : ggGuidComp
    {
        public ggCreatePlateSS2_OBSOLETE() : base(ModelStore.Prefix + FaceConstants.CREATE + valleBex.SS_Suffix, "ggPlateSS", "3D TEKLA Structures Plate created from closed curve", ModelStore.Category, ModelStore.SubCategory) { }
        /// <summary>
        /// Lets the derived components supply their own strings while reusing the Solve, mExistData
        /// handling and ClearData of this class.
        /// </summary>
        protected ggCreatePlateSS2_OBSOLETE(string name, string abrev, string desc, string category, string subcategory) : base(name, abrev, desc, category, subcategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
                ModelStore.Model.Data.Nodes.RemoveByID(mExistData[i], false);
            mExistData.Clear();
            base.ClearData();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(Struct2DProp.NAME, Struct2DProp.ABREV, Struct2DProp.DESC + " to utilise", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve", "crv", "Curve to create Panel/Slab", GH_ParamAccess.item);
            // The depth parameter is configured before AddParameter, so its persistent value of 0
            // becomes the default and its named values list the DepthEnum members by index.
            ParameterDepthPosition depthParam = new ParameterDepthPosition();
            depthParam.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer(0));
            string[] enumNames = Enum.GetNames(typeof(DepthEnum));
            valroLixBasic.AddIndexedNamedValues(depthParam, enumNames);
            pManager.AddParameter(depthParam, ParameterDepthPosition.NAME, ParameterDepthPosition.ABREV, ParameterDepthPosition.DESC, GH_ParamAccess.item);
            pManager.AddTextParameter(TeklaAssemblyNumber.NAME, TeklaAssemblyNumber.ABREV, TeklaAssemblyNumber.DESC, GH_ParamAccess.item);
            pManager.AddGenericParameter(NumberingSeriesValue.NAME, NumberingSeriesValue.ABREV, NumberingSeriesValue.DESC, GH_ParamAccess.item);
            pManager.AddGenericParameter(NumberingSeriesAssembly.NAME, NumberingSeriesAssembly.ABREV, NumberingSeriesAssembly.DESC, GH_ParamAccess.item);
            pManager.AddGeometryParameter(ParameterBoltPartReference.NAME, ParameterBoltPartReference.ABREV, ParameterBoltPartReference.DESC, GH_ParamAccess.list);
            pManager.AddPlaneParameter(ParameterReferencePlanePart.NAME, ParameterReferencePlanePart.ABREV, ParameterReferencePlanePart.DESC, GH_ParamAccess.list);
            pManager.AddGeometryParameter(ParameterBoltGroup.NAME, ParameterBoltGroup.ABREV, ParameterBoltGroup.DESC, GH_ParamAccess.list);

            pManager[7].Optional = pManager[8].Optional = true;
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Panel", "pnl", "PLATE created");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Solve(DA, false, false);
        }
        /// <summary>
        /// Converts the curve, after mXformFromCAD, into a ContourPlatePart and then attaches child
        /// parts, cut planes and bolt groups. userProps inserts an input at index 4, and phase
        /// inserts one after the numbering series; counter tracks the next index. For example, with
        /// both flags false counter starts at 4, numbering is read from 4 and 5, parts from 6,
        /// planes from 7 and bolts from 8.
        /// </summary>
        protected void Solve(IGH_DataAccess DA, bool userProps, bool phase )
        {
            GH_Struct2dProp props = new GH_Struct2dProp();
            Curve curve = null;
            // Nothing is output unless both the property and the curve are supplied; props.Value
            // is later cast to Struct2DProp without a type check.
            if (DA.GetData(0, ref props) && DA.GetData(1, ref curve))
            {
                // An open curve stops the solve with an error, and nothing is output.
                if (!curve.IsClosed)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve is not closed");
                    return;
                }
                DepthEnum depth = DepthEnum.MIDDLE;
                int index = 0;
                // When no depth value is read, depth stays MIDDLE; otherwise the integer is cast
                // straight to DepthEnum.
                if (DA.GetData(2, ref index))
                {
                    try { depth = (DepthEnum)index; }
                    catch (Exception ) { }
                }
                
                string name = "";
                GH_TeklaNumberingSeries temp1 = null;
                GH_TeklaNumberingSeries temp2 = null;
                // The assembly name is optional; when input 3 is empty, name keeps its initial
                // value.
                DA.GetData(3, ref name);
                // counter holds the index of the next input to read: 4 for the numbering value, or
                // 5 when userProps places the user property list at 4. Each read advances it, so
                // with userProps true the numbering series come from 5 and 6 and counter ends at
                // 7.
                int counter = 4;
                if (userProps)
                    counter++;
                DA.GetData(counter++, ref temp1);
                DA.GetData(counter++, ref temp2);

                // phaseIndex stays -1 unless phase is true and a phase is supplied; when phase is
                // true, that input takes the slot after the numbering series and pushes the later
                // inputs one index further.
                int phaseIndex = -1;
                if (phase)
                {
                    GH_TeklaPhase temp3 = null;
                    if (DA.GetData(counter++, ref temp3))
                        phaseIndex = temp3.Value.ID;
                }
                // A missing numbering input leaves its value null, and that null is assigned to
                // the plate's numbering property.
                Tekla.Structures.Model.NumberingSeries nmValue = null, nmAssembly = null;
                if (temp1 != null)
                    nmValue = temp1.Value;
                if (temp2 != null)
                    nmAssembly = temp2.Value;

                // The fallbacks of 0.0001 and one degree (Math.PI / 180 radians) apply only when
                // there is no active Rhino document. Otherwise the document tolerances drive curve
                // simplification, circle detection and the thickness matching below.
                double tolerance = 0.0001, angle_tolerance = Math.PI / 180;
                if (RhinoDoc.ActiveDoc != null)
                {
                    tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                    angle_tolerance = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
                }
                
                // DuplicateCurve keeps mXformFromCAD from changing the curve held by the input;
                // each child outline built below from a curve or a brep also goes through this
                // transform.
                Curve crv = curve.DuplicateCurve();
                crv.Transform(SolviFen.SolviFen.mXformFromCAD);

                Polyline poly = null;
                ContourPlatePart plate = null;
                // The conversion tries a polyline first, then a closed ArcCurve (a full circle),
                // then a PolyCurve. Any other curve is rebuilt with SimplifyCurve and read as
                // an arc or a PolyCurve. If none of these succeed, plate stays null and nothing is
                // output.
                if (crv.TryGetPolyline(out poly))
                    plate = new ContourPlatePart(getGuid(), name, ((Struct2DProp)props.Value), new PolylineCurve(poly), depth, null) { AssemblyNumbering = nmAssembly, PartNumbering = nmValue };
                else
                {
                    // A closed ArcCurve is passed on as a Circle built from its Arc.
                    ArcCurve arc = crv as ArcCurve;
                    if (arc != null && crv.IsClosed)
                        plate = new ContourPlatePart(getGuid(), name, ((Struct2DProp)props.Value), new Circle(arc.Arc), depth, null) { AssemblyNumbering = nmAssembly, PartNumbering = nmValue };
                    else
                    {
                        PolyCurve pc = crv as PolyCurve;
                        // Only curves that are neither a polyline nor a PolyCurve are simplified;
                        // a PolyCurve input reaches ContourPlatePart unchanged.
                        if (pc == null)
                        {
                            // The main outline passes tolerance twice, while the child conversions
                            // below pass 2 * tolerance as the second value.
                            Curve rebuild = CurveConverter.SimplifyCurve(crv, tolerance, tolerance, angle_tolerance, false);

                            arc = rebuild as ArcCurve;
                            if (arc != null)
                                plate = new ContourPlatePart(getGuid(), name, ((Struct2DProp)props.Value), new Circle(arc.Arc), depth, null) { AssemblyNumbering = nmAssembly, PartNumbering = nmValue };
                            else
                                pc = rebuild as PolyCurve;
                        }
                        // This runs both for an original PolyCurve and for a simplified result
                        // that is a PolyCurve; any other result leaves plate null and the output
                        // unset.
                        if (pc != null)
                            plate = new ContourPlatePart(getGuid(), name, ((Struct2DProp)props.Value), pc, depth, null) { AssemblyNumbering = nmAssembly, PartNumbering = nmValue };
                    }
                }

                if (plate != null)
                {
                    // Phase is set after construction, so it applies whichever branch built the
                    // plate, including -1 when no phase was read.
                    plate.Phase = phaseIndex;
                    if (userProps)
                    {
                        List<GH_TeklaUserProperty> userProperties = new List<GH_TeklaUserProperty>();
                        // User properties come from the fixed index 4 that counter skipped
                        // earlier; a missing list leaves plate.UserProperties unchanged.
                        if (DA.GetDataList(4, userProperties))
                            plate.UserProperties = userProperties.ConvertAll(x => x.Value);
                    }
                    List<IGH_GeometricGoo> crvs = new List<IGH_GeometricGoo>();
                    // Reads the part list at the current counter (6, or 7 with userProps). Each
                    // item is tried as a GH_Part first, then as a brep whose outline becomes a
                    // child plate, then as a curve.
                    if (DA.GetDataList(counter++, crvs))
                    {
                        for (int i = 0; i < crvs.Count; i++)
                        {
                            // A GH_Part is attached as it is, with no transform and no property
                            // lookup.
                            GH_Part hp = crvs[i] as GH_Part;
                            if (hp != null)
                                plate.ChildParts.Add(hp.Value);
                            else
                            {
                                string errString = "";
                                string nm = " Part " + i.ToString();
                                Brep brep = null;
                                // GetOutline reduces the brep to an outline curve and an integer
                                // thickness; the plane, part and bolt lists it fills are not used
                                // afterwards. A null outline makes the item fall through to the
                                // curve cast below.
                                if (crvs[i].CastTo<Brep>(out brep))
                                {
                                    int thickness = 0;
                                    Plane pln = Plane.WorldXY;
                                    List<GH_Plane> refPlanes = new List<GH_Plane>();
                                    List<GH_Part> pr3ds = new List<GH_Part>();
                                    List<GH_BoltGroup> bls = new List<GH_BoltGroup>();
                                    Curve brepSilCurve = BrepPlateReverseEngineer.GetOutline(brep, ref thickness, ref pln, refPlanes, pr3ds, bls, tolerance, nm, "", true, ref errString, out GH_RuntimeMessageLevel messageType);
                                    if (brepSilCurve != null)
                                    {
                                        // The thickness is scaled by 0.001 for comparison with
                                        // mThickness; for example, 20 becomes 0.02, and a new
                                        // property stores (int)(1000 * 0.02) = 20 again.
                                        double tCrv = thickness * 0.001;
                                        // Scans properties from index 1 up to and including Last.
                                        // The first non-null property whose thickness is within
                                        // tolerance and whose Name equals PROPERTY_NONE, ignoring
                                        // case, is reused, so children of equal thickness share
                                        // one property.
                                        int propIndex = ModelStore.Model.Data.Struct2DProps.Last + 1;
                                        Struct2DProp p = null;
                                        for (int j = 1; j < propIndex; j++)
                                        {
                                            Struct2DProp str = ModelStore.Model.Data.Struct2DProps[j];
                                            if (str != null && Math.Abs(str.mThickness - tCrv) < tolerance && string.Compare(str.Name, ggRevitConstants.PROPERTY_NONE, true) == 0)
                                            {
                                                p = str;
                                                break;
                                            }
                                        }
                                        // Without a match, a PROPERTY_NONE property of this
                                        // thickness is added to the model, where the next lookup
                                        // for the same thickness finds it.
                                        if (p == null)
                                        {
                                            p = new Struct2DProp((int)(1000 * tCrv), ggRevitConstants.PROPERTY_NONE, ggRevitConstants.PROPERTY_NONE, "", false);
                                            ModelStore.Model.Data.Struct2DProps.Add(p);
                                        }

                                        Polyline poly2 = null;
                                        // A polyline outline becomes a child plate at once, and
                                        // continue skips the curve handling for this item. Brep
                                        // children always use DepthEnum.MIDDLE, not the depth
                                        // input.
                                        if (brepSilCurve.TryGetPolyline(out poly2))
                                        {
                                            poly2.Transform(SolviFen.SolviFen.mXformFromCAD);
                                            plate.ChildParts.Add(new ContourPlatePart(getGuid(), nm, p, new PolylineCurve(poly2), DepthEnum.MIDDLE, null));
                                            continue;
                                        }

                                        // Outlines that are not polylines are taken as a PolyCurve
                                        // or simplified into one, here with 2 * tolerance.
                                        PolyCurve pc2 = brepSilCurve as PolyCurve;
                                        if (pc2 == null)
                                            pc2 = CurveConverter.SimplifyCurve(brepSilCurve, tolerance, 2 * tolerance, angle_tolerance, false) as PolyCurve;
                                        // When no PolyCurve results, a circle within tolerance is
                                        // the last option. Failing that, the solve returns with an
                                        // error, so the plate is neither registered nor output,
                                        // even though earlier items were already attached to it.
                                        if (pc2 == null)
                                        {
                                            Circle c = Circle.Unset;
                                            if (brepSilCurve.TryGetCircle(out c, tolerance))
                                            {
                                                c.Transform(SolviFen.SolviFen.mXformFromCAD);
                                                plate.ChildParts.Add(new ContourPlatePart(getGuid(), nm, p, c, DepthEnum.MIDDLE, null));
                                                continue;
                                            }
                                            else
                                            {
                                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to create PolyCurve from brep silhouette");
                                                return;
                                            }
                                        }

                                        pc2.Transform(SolviFen.SolviFen.mXformFromCAD);
                                        plate.ChildParts.Add(new ContourPlatePart(getGuid(), nm, p, pc2, DepthEnum.MIDDLE, null));
                                        continue;
                                    }
                                }
                                // Curve items, and breps whose outline came back null, reach this
                                // branch; the child property uses the main property's mThickness.
                                Curve curve2 = null;
                                if (crvs[i].CastTo<Curve>(out curve2))
                                {
                                    double thickness = ((Struct2DProp)props.Value).mThickness;
                                    // Matches mThickness directly against the main thickness
                                    // without scaling; a new property uses the same (int)(1000 *
                                    // mThickness) conversion as the brep branch.
                                    int propIndex = ModelStore.Model.Data.Struct2DProps.Last + 1;
                                    Struct2DProp p = null;
                                    for (int j = 1; j < propIndex; j++)
                                    {
                                        Struct2DProp str = ModelStore.Model.Data.Struct2DProps[j];
                                        if (str != null && Math.Abs(str.mThickness - thickness) < tolerance && string.Compare(str.Name, ggRevitConstants.PROPERTY_NONE, true) == 0)
                                        {
                                            p = str;
                                            break;
                                        }
                                    }
                                    if (p == null)
                                    {
                                        p = new Struct2DProp((int)(1000 * ((Struct2DProp)props.Value).mThickness), ggRevitConstants.PROPERTY_NONE, ggRevitConstants.PROPERTY_NONE, "", false);
                                        ModelStore.Model.Data.Struct2DProps.Add(p);
                                    }

                                    // The duplicate keeps the transform below from changing the
                                    // input curve.
                                    curve2 = curve2.DuplicateCurve();
                                    PolyCurve pc2 = curve2 as PolyCurve;
                                    // A curve that is not a PolyCurve is simplified. An ArcCurve
                                    // result becomes a circular child; any other result that is
                                    // not a PolyCurve adds nothing for this item and raises no
                                    // message. Curve children use the depth input, unlike brep
                                    // children.
                                    if (pc2 == null)
                                    {
                                        Curve crv2 = CurveConverter.SimplifyCurve(curve2, tolerance, 2 * tolerance, angle_tolerance, false);
                                        ArcCurve ac = crv2 as ArcCurve;
                                        if (ac != null)
                                        {
                                            ac.Transform(SolviFen.SolviFen.mXformFromCAD);
                                            ContourPlatePart tp = new ContourPlatePart(getGuid(), nm, p, new Circle(ac.Arc), depth, null);
                                            plate.ChildParts.Add(tp);
                                        }
                                        else
                                            pc2 = crv2 as PolyCurve;
                                    }
                                    // This covers both an original PolyCurve and a simplified
                                    // result that is a PolyCurve.
                                    if (pc2 != null)
                                    {
                                        pc2.Transform(SolviFen.SolviFen.mXformFromCAD);
                                        ContourPlatePart tp = new ContourPlatePart(getGuid(), nm, p, pc2, depth, null);
                                        plate.ChildParts.Add(tp);
                                    }
                                }
                                else
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid (not curve or brep) in part input list . Item " + i.ToString() + " will be skipped");
                            }
                        }
                    }
                    // Cut planes come from the next counter slot (7, or 8 with userProps), and
                    // invalid planes are skipped. Only the origin goes through mXformFromCAD; the
                    // X and Y axes are used as given.
                    List<GH_Plane> planes = new List<GH_Plane>();
                    if (DA.GetDataList(counter++, planes))
                    {
                        for (int i = 0; i < planes.Count; i++)
                        {
                            if (planes[i].IsValid)
                            {
                                Plane ghpln = planes[i].Value;
                                Point3d origin = ghpln.Origin;
                                origin.Transform(SolviFen.SolviFen.mXformFromCAD);
                                plate.CutPlanes.Add(new Plane(origin, ghpln.XAxis, ghpln.YAxis));
                            }
                        }
                    }
                    // Bolt groups come from the last counter slot (8, or 9 with userProps); null
                    // values are skipped.
                    List<GH_BoltGroup> groups = new List<GH_BoltGroup>();
                    if (DA.GetDataList(counter++, groups))
                    {
                        for (int i = 0; i < groups.Count; i++)
                        {
                            if (groups[i].Value != null)
                                plate.BoltGroups.Add(groups[i].Value);
                        }
                    }
                    // The plate is added to the model, and its ID is recorded for ClearData, only
                    // when ClassName is not PROPERTY_NONE; the output below is set in either case.
                    if (plate.ClassName != ggRevitConstants.PROPERTY_NONE)
                    {
                        ModelStore.Model.Data.Nodes.Add(plate);
                        mExistData.Add(plate.ID);
                    }
                    DA.SetData(0, new TeklaBrepGoo(plate));

                }
            }
        }
        /// <summary>
        /// Each of the three classes returns its own GUID, so Grasshopper treats them as separate
        /// components.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{214820E3-C085-4830-8492-A4A860017B04}");
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource07;
    }
}
