/*
 * Builds one beam from a section, an axis curve and optional extras, adds it to the shared model
 * in ModelStore and outputs it. SolveInstance reads inputs by the indices that RegisterInputParams
 * sets up, moves geometry out of the CAD frame with GeomGym.mXformFromCAD, and picks a straight or
 * curved beam type from the shape of the axis. Every beam ID it creates is stored in mExistData,
 * and ClearData uses that list to take those beams back out of the model. Brep inputs can be
 * turned into contour plates, which may add a Struct2DProp to the model; ClearData does not remove
 * it.
 */
using GeomGym = ZenviNia.SolviFen.SolviFen;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using ZenviNia.Structure.TEKLA;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GH = ZenviNia.GH;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using ZenviNia.Ifc;

namespace ZenviNia.GH.Structure
{
    public class ggCreateBeamSS2_OBSOLETE : ggGuidComp
    {
        /// <summary>
        /// Takes the component name, nickname and description from string resources, and the
        /// category and subcategory from ModelStore. The name is prefixed with ModelStore.Prefix.
        /// </summary>
        public ggCreateBeamSS2_OBSOLETE()
          : base(ModelStore.Prefix + StringResources.LookupString(32667), StringResources.LookupString(32687), StringResources.LookupString(29892), ModelStore.Category, ModelStore.SubCategory)
        {
        }
        /// <summary>
        /// Lets a caller supply its own name, abbreviation, description and category strings
        /// instead of the resource lookups.
        /// </summary>
        public ggCreateBeamSS2_OBSOLETE(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory)
          : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory)
        {
        }
        /// <summary>
        /// Hidden exposure keeps the component out of the toolbar. Definitions that already contain
        /// it can still load and run it.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        public override void ClearData()
        {
            // Every ID recorded during earlier solves is removed from the model's beams with false,
            // then the list is emptied. This runs before the base class clears its data.
            for (int i = 0; i < mExistData.Count; i++)
                ModelStore.Model.Data.Beams.RemoveByID(mExistData[i], false);
            mExistData.Clear();
            base.ClearData();
        }
        /// <summary>
        /// SolveInstance reads inputs by position, so this order is part of the contract. 0 is the
        /// section, 1 the axis curve and 2 the insertion option. 3 is the depth direction, 4 the
        /// name and 5 the attributes. 6 is part geometry, 7 taper planes, 8 end fitting planes and
        /// 9 bolt groups.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int index = pManager.AddGenericParameter(StringResources.LookupString(29887), StringResources.LookupString(29384), StringResources.LookupString(29431), GH_ParamAccess.item);
            index = pManager.AddCurveParameter(StringResources.LookupString(29409), StringResources.LookupString(29342), StringResources.LookupString(29409), GH_ParamAccess.item);
            // The InsertPoint enum names go into the description text and become named values on
            // the integer input at index 2. The default 6 is read as the InsertPoint member whose
            // integer value is 6.
            string[] names = Enum.GetNames(typeof(InsertPoint));
            pManager.AddIntegerParameter(StringResources.LookupString(29360), StringResources.LookupString(29384), StringResources.LookupString(27942) + GH.valroLixBasic.JoinIndexedItems(names), GH_ParamAccess.item, 6);
            GH.valroLixBasic.AddIndexedNamedValues(pManager[2] as Param_Integer, names);
            pManager.AddGenericParameter(StringResources.LookupString(28380), StringResources.LookupString(26333), StringResources.LookupString(26309), GH_ParamAccess.item);
            pManager.AddTextParameter(StringResources.LookupString(26274), StringResources.LookupString(24742), StringResources.LookupString(26274), GH_ParamAccess.item);
            pManager.AddGenericParameter(StringResources.LookupString(24590), StringResources.LookupString(24633), StringResources.LookupString(24590), GH_ParamAccess.item);
            pManager.AddGeometryParameter(StringResources.LookupString(24639), StringResources.LookupString(25025), StringResources.LookupString(24639), GH_ParamAccess.list);
            pManager.AddPlaneParameter(StringResources.LookupString(25066), StringResources.LookupString(29342), StringResources.LookupString(25066), GH_ParamAccess.list);
            pManager.AddPlaneParameter(StringResources.LookupString(25061), StringResources.LookupString(25020), StringResources.LookupString(25061), GH_ParamAccess.list);
            pManager.AddGeometryParameter(StringResources.LookupString(23921), StringResources.LookupString(23027), StringResources.LookupString(22957), GH_ParamAccess.list);
            // Only inputs 0 to 2 are required. For any of the others, a missing value makes its
            // GetData or GetDataList call return false or leave the default in place.
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = pManager[8].Optional = pManager[9].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // The single output at index 0 receives the wrapped beam in SolveInstance.
            pManager.Register_GeometryParam(StringResources.LookupString(22790), StringResources.LookupString(22839), StringResources.LookupString(21947));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These fallbacks are used only when no Rhino document is active: 0.0001 for length
            // and π/180 radians (one degree, about 0.01745) for angles.
            double dTol = 0.0001;
            double dAngleTol = Math.PI / 180;
            if (RhinoDoc.ActiveDoc != null)
            {
                dTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                dAngleTol = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            }
            SectionGoo pf = null;
            // With no section at input 0, nothing is built, the output stays empty and no message
            // is shown. base.SolveInstance runs only after a section is found.
            if (DA.GetData(0, ref pf))
            {
                base.SolveInstance(DA);
                GH_Curve gh_curve = null;
                if (DA.GetData(1, ref gh_curve) && gh_curve != null)
                {
                    // An axis shorter than the tolerance is rejected with an error before anything
                    // is added to the model.
                    if (gh_curve.Value.GetLength() < dTol)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringResources.LookupString(21886));
                        return;
                    }
                    // If input 2 has no data, eIP stays MID. Otherwise the integer is cast to the
                    // enum, and a value outside the defined members is kept as that raw integer.
                    InsertPoint eIP = InsertPoint.MID;
                    int insertionOption = 0;
                    if (DA.GetData(2, ref insertionOption))
                    {
                        try
                        { eIP = (InsertPoint)insertionOption; }
                        catch (Exception) { }
                    }

                    IGH_Goo depthDirection = null;
                    // RefV stays Vector3d.Unset when input 3 is missing or matches none of the
                    // casts below, and the beam constructor then receives Unset.
                    Vector3d RefV = Vector3d.Unset;
                    if (DA.GetData(3, ref depthDirection))
                    {
                        Vector3d vIn;
                        // The casts are tried in order: vector, surface, Brep, point. The first
                        // one that succeeds decides how RefV is found.
                        if (depthDirection.CastTo(out vIn))
                            RefV = vIn;
                        else
                        {
                            Surface surfIn;
                            Brep brepIn;
                            Point3d ptIn;
                            // This is the point halfway along the axis by arc length. It is the
                            // probe for the surface and Brep normals.
                            Point3d ptNear = gh_curve.Value.PointAtNormalizedLength(0.5);
                            if (depthDirection.CastTo(out surfIn))
                            {
                                if (surfIn.ClosestPoint(ptNear, out double u, out double v))
                                    RefV = surfIn.NormalAt(u, v);
                            }
                            else if (depthDirection.CastTo(out brepIn))
                            {
                                // A maximum distance of 0.0 leaves the search unlimited. If the
                                // search succeeds, the normal at the closest Brep point becomes
                                // RefV.
                                if (brepIn.ClosestPoint(ptNear, out Point3d pt, out ComponentIndex ci, out double u, out double v, 0.0, out Vector3d nn))
                                    RefV = nn;
                            }
                            else if (depthDirection.CastTo(out ptIn))
                                RefV = ptIn - gh_curve.Value.PointAtStart;
                        }
                    }
                    // If input 4 is missing, the beam name stays an empty string.
                    string name = "";
                    DA.GetData(4, ref name);

                    List<Plane> taperPlanes = new List<Plane>();
                    DA.GetDataList(7, taperPlanes);
                    List<Plane> tps = new List<Plane>(taperPlanes.Count);
                    // Invalid planes are dropped. Only each plane's origin goes through
                    // mXformFromCAD, while its X and Y axes are copied unchanged. The result, tps,
                    // is passed to the beam constructor.
                    for (int i = 0; i < taperPlanes.Count; i++)
                    {
                        if (taperPlanes[i] is Plane plane && plane.IsValid)
                        {
                            Point3d pt = plane.Origin;
                            pt.Transform(GeomGym.mXformFromCAD);
                            tps.Add(new Plane(pt, plane.XAxis, plane.YAxis));
                        }
                    }
                    // The same list variable is reused for input 8. These planes are handled in
                    // the same way but end up in FittingPlanes after the beam is built.
                    taperPlanes = new List<Plane>();
                    DA.GetDataList(8, taperPlanes);
                    List<Plane> endTaperPlanes= new List<Plane>(taperPlanes.Count);
                    for (int i = 0; i < taperPlanes.Count; i++)
                    {
                        if (taperPlanes[i] is Plane plane && plane.IsValid)
                        {
                            Point3d pt = plane.Origin;
                            pt.Transform(GeomGym.mXformFromCAD);
                            endTaperPlanes.Add(new Plane(pt, plane.XAxis, plane.YAxis));
                        }
                    }
                    List<IGH_GeometricGoo> geoms = new List<IGH_GeometricGoo>();
                    List<TEKLAPart> parts = new List<TEKLAPart>();
                    if (DA.GetDataList(6, geoms))
                    {
                        for(int i=0; i< geoms.Count; i++)
                        {
                            // An input that is already a part is used as it is. Any other geometry
                            // is turned into a contour plate only if it casts to a Brep and
                            // GetOutline returns an outline. Otherwise it is skipped with no
                            // message.
                            if (geoms[i] as GH_Part is GH_Part part)
                                parts.Add(part.Value);
                            else if (geoms[i] is IGH_GeometricGoo geom)
                            {
                                string err = "";
                                // Each plate name is a resource prefix followed by the input's
                                // index, so geometry at index 2 gets the prefix plus "2".
                                string partName = StringResources.LookupString(22210) + i.ToString();
                                if (geoms[i].CastTo(out Brep b))
                                {
                                    // thickness and pl start at 0 and WorldXY and are filled in by
                                    // GetOutline through ref. A null return means no plate is
                                    // built.
                                    int thickness = 0;
                                    Plane pl = Plane.WorldXY;
                                    List<GH_Plane> ghplanes = new List<GH_Plane>();
                                    List<GH_Part> ghparts = new List<GH_Part>();
                                    List<GH_BoltGroup> plateBoltGroups = new List<GH_BoltGroup>();
                                    GH_RuntimeMessageLevel ell;
                                    Curve cc = BrepPlateReverseEngineer.GetOutline(b, ref thickness, ref pl, ghplanes, ghparts, plateBoltGroups, dTol, partName, "", true, ref err, out ell);
                                    if (cc != null)
                                    {
                                        // The plate thickness from GetOutline is divided by 1000
                                        // before it is compared with the Struct2DProp thickness.
                                        // For example, 12 becomes 0.012.
                                        double dThickness = thickness / 1000.0;
                                        // count is Last + 1 so that the loop below also reaches
                                        // the entry at index Last.
                                        int count = ModelStore.Model.Data.Struct2DProps.Last + 1;
                                        ZenviNia.Structure.Props.Struct2DProp prop = null;
                                        // The search starts at index 1 and runs over the current
                                        // model's Struct2DProps. A match needs a thickness within
                                        // dTol and a name that matches regardless of case.
                                        for (int j = 1; j < count; j++)
                                        {
                                            ZenviNia.Structure.Props.Struct2DProp p = ModelStore.Model.Data.Struct2DProps[j];
                                            if (p != null && Math.Abs(p.mThickness - dThickness) < dTol && string.Compare(p.Name, StringResources.LookupString(22250), true) == 0)
                                            {
                                                prop = p;
                                                break;
                                            }
                                        }
                                        if (prop == null)
                                        {
                                            // Multiplying by 1000 turns the thickness back into
                                            // the integer scale that GetOutline used, so 0.012
                                            // gives 12. The cast truncates.
                                            prop = new ZenviNia.Structure.Props.Struct2DProp((int)(1000 * dThickness), StringResources.LookupString(22250), StringResources.LookupString(22250), "", false);
                                            ModelStore.Model.Data.Struct2DProps.Add(prop);
                                        }
                                        // The outline is used directly if it is already a
                                        // PolyCurve; otherwise it is simplified. If the result is
                                        // still not a PolyCurve, no plate is added, although a new
                                        // prop from the step above stays in the model.
                                        PolyCurve plc = cc as PolyCurve;
                                        if (plc == null)
                                            plc = CurveConverter.SimplifyCurve(cc, dTol, 2 * dTol, dAngleTol, false) as PolyCurve;
                                        if (plc != null)
                                        {
                                            // The outline moves into the model frame only after
                                            // the prop search, which works on thickness alone.
                                            plc.Transform(GeomGym.mXformFromCAD);
                                            // Each plate gets a fresh GUID from getGuid, uses
                                            // DepthEnum.MIDDLE and is added to the parts passed to
                                            // the beam.
                                            ContourPlatePart slab = new ContourPlatePart(getGuid(), partName, prop, plc, DepthEnum.MIDDLE, null);
                                            parts.Add(slab);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    List<GH_BoltGroup> ghbgs = new List<GH_BoltGroup>();
                    DA.GetDataList(9, ghbgs);
                    List<TEKLABoltGroup> bgs = new List<TEKLABoltGroup>(ghbgs.Count);
                    // Null or invalid bolt groups are skipped. The rest are unwrapped and passed
                    // to the beam.
                    for (int i = 0; i < ghbgs.Count; i++)
                    {
                        if (ghbgs[i] != null && ghbgs[i].IsValid)
                            bgs.Add(ghbgs[i].Value);
                    }
                    // attr starts as a new instance, so it still holds an object when input 5 has
                    // no data.
                    GH_TeklaBeamAttributes attr = new GH_TeklaBeamAttributes();
                    DA.GetData(5, ref attr);
                    TeklaBeamAttributes tba = attr.Value;

                    // The curve is duplicated so that the transform to the model frame does not
                    // change the input geometry.
                    Curve c = gh_curve.Value.DuplicateCurve();
                    c.Transform(GeomGym.mXformFromCAD);
                    TEKLABeam beam = null;
                    ZenviNia.Ifc.IfcCardinalPointReference rp = StructPropSec.convert(eIP);
                    // The axis is tested from the most specific shape to the least: a straight
                    // line gives a TEKLABeam with a Line, an arc a CurveBeam with an ArcCurve, and
                    // a polyline a CurveBeam with a PolylineCurve. Anything else is used as a
                    // PolyCurve, after simplifying it if needed. Each branch copies the same
                    // values from tba.
                    if (c.IsLinear(dTol))
                        beam = new TEKLABeam(getGuid(), name, new Line(c.PointAtStart, c.PointAtEnd), pf.Value, RefV, tps, parts, bgs)
                        { cardinalRef = rp, UserProperties = tba.UserProperties, deformingData = tba.Deforming, AssemblyNumbering = tba.AssemblyNumbering, PartNumbering = tba.PartNumbering };
                    else
                    {
                        Arc arc = Arc.Unset;
                        if (CurveConverter.TryGetArc(c, dTol, out arc))
                            beam = new CurveBeam(getGuid(), name, new ArcCurve(arc), pf.Value, RefV, tps, parts, bgs)
                            { cardinalRef = rp, UserProperties = tba.UserProperties, deformingData = tba.Deforming, AssemblyNumbering = tba.AssemblyNumbering, PartNumbering = tba.PartNumbering };
                        else
                        {
                            Polyline pln = new Polyline();
                            if (c.TryGetPolyline(out pln))
                                beam = new CurveBeam(getGuid(), name, new PolylineCurve(pln), pf.Value, RefV, tps, parts, bgs)
                                { cardinalRef = rp, UserProperties = tba.UserProperties, deformingData = tba.Deforming, AssemblyNumbering = tba.AssemblyNumbering, PartNumbering = tba.PartNumbering };
                            else
                            {
                                PolyCurve plc2 = c as PolyCurve;
                                if (plc2 == null)
                                    plc2 = CurveConverter.SimplifyCurve(c, dTol, 2 * dTol, dAngleTol, false) as PolyCurve;
                                // If simplifying does not yield a PolyCurve, beam stays null and
                                // the error below is reported.
                                if (plc2 != null)
                                    beam = new CurveBeam(getGuid(), name, plc2, pf.Value, RefV, tps, parts, bgs)
                                    { cardinalRef = rp, UserProperties = tba.UserProperties, deformingData = tba.Deforming, AssemblyNumbering = tba.AssemblyNumbering, PartNumbering = tba.PartNumbering };
                            }
                        }
                    }
                    if (beam != null)
                    {
                        // The phase ID is set only when the attributes carry a phase.
                        // orientationHint is always copied, even if it is not valid.
                        if (tba.Phase != null)
                            beam.Phase = tba.Phase.ID;
                        beam.orientationHint = tba.PlaneXAxis;
                        // Both axes are stored together once either one is valid, so an invalid
                        // partner is kept beside a valid one.
                        if (tba.PlaneYAxis.IsValid || tba.PlaneZAxis.IsValid)
                            beam.localAxes = new Vector3d[2] { tba.PlaneYAxis, tba.PlaneZAxis };
                        // The beam goes into the model and its ID into mExistData. This lets
                        // ClearData remove it later even if wrapping it below fails.
                        ModelStore.Model.Data.Beams.Add(beam);
                        mExistData.Add(beam.ID);
                        TeklaBeamGoo ghsn = new TeklaBeamGoo(beam);
                        if (ghsn.IsValid)
                        {
                            // The wrapped value's ID is also recorded. ClearData removes every
                            // recorded ID, so repeated entries are removed more than once.
                            DA.SetData(0, ghsn);
                            mExistData.Add(ghsn.Value.ID);
                        }
                        // End fitting planes are added after the beam is already in the model and
                        // set on the output. They change that same beam object.
                        if (endTaperPlanes.Count > 0)
                            beam.FittingPlanes.AddRange(endTaperPlanes);
                    }
                    else AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringResources.LookupString(22243));
                }
            }
        }
        /// <summary>
        /// The GUID comes from a string resource. It must stay the same across builds, because
        /// saved definitions identify the component by it.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid(StringResources.LookupString(20513)); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The icon is a fixed bitmap from the project's resources.
                return ZenviNia.Properties.Resources.BitmapResource11;
            }
        }
    }
}
