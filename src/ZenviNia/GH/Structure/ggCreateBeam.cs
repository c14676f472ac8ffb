/*
 * Builds a Tekla beam from a centreline curve and a section property, and adds it to
 * ModelStore.Model as the component's single output. SolveInstance reads the inputs by index: the
 * direction, the edge and cut planes, the profile geometry, the reinforcement parts, the bolt
 * groups and the attributes. It moves each geometric input through SolviFen.mXformFromCAD. It then
 * chooses a straight, arc, polyline or polycurve beam from the shape of the transformed curve.
 * Profile breps are turned into contour plates whose 2D section properties are shared through the
 * model's Struct2DProps. The ids of registered beams go into mExistData, which ClearData uses to
 * remove those beams from the model before the next solve.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Rhino.Collections;
using GH_IO;
using GH_IO.Serialization;
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.GH.Structure;
using GeomPoint = Rhino.Geometry.Point3d;
using Plane = Rhino.Geometry.Plane;
using Line = Rhino.Geometry.Line;
using Mesh = Rhino.Geometry.Mesh;
using MeshFace = Rhino.Geometry.MeshFace;
using NurbsCurve = Rhino.Geometry.NurbsCurve;
using BakeType = Rhino.DocObjects.ObjectType;
using Param_Curve = Grasshopper.Kernel.Parameters.Param_Curve;
using Props = ZenviNia.Structure.Props;
using ZenviNia.SolviFen;
using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Grasshopper component that builds one Tekla beam per solve from a centreline curve and adds
    /// it to ModelStore.Model. The ids of beams it creates are kept in mExistData so they can be
    /// dropped when the component clears its data.
    /// </summary>
    public class ggCreateBeam : ggGuidComp
    {
        /// <summary>
        /// Registers the component under the ModelStore prefix, category and subcategory, with the
        /// abbreviation TeklaBm.
        /// </summary>
        public ggCreateBeam() : base(ModelStore.Prefix + ".Beam", "TeklaBm", "Create Tekla beam\nGeometry has to be Line or circle - these can be supplied by object selection", ModelStore.Category, ModelStore.SubCategory) { }
        /// <summary>
        /// Passes the given names straight to ggGuidComp, so other components can reuse this
        /// behaviour under their own names.
        /// </summary>
        public ggCreateBeam(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }

        /// <summary>
        /// Places the component in the third exposure group of its Grasshopper panel.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        /// <summary>
        /// Removes the beams it created from the model and empties their ids before the base class clears the outputs, so the
        /// next solve starts with an empty record.
        /// </summary>
        public override void ClearData()
        {
            // Each recorded id is removed from the model's beam list; the returned beam is not
            // used further.
            for (int i = 0; i < mExistData.Count; i++)
            {
                TEKLABeam b = ModelStore.Model.Data.Beams.RemoveByID(mExistData[i], false);
            }
            // Emptying the list stops a later ClearData from removing the same ids again.
            mExistData.Clear();
            base.ClearData();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads inputs by position: 0 property, 1 curve, 2 insert point, 3
            // direction, 4 mark, 5 attributes, 6 user properties, 7 profile, 8 edges, 9 cuts, 10
            // reinforcement, 11 bolts, 12 arc points. The registration order below must keep these
            // indices.
            int iProperty = pManager.AddGenericParameter("StructProperty", "SP", "Structural property", GH_ParamAccess.item);
            int iCurve = pManager.AddCurveParameter("Curve", "C", "Curve defining object", GH_ParamAccess.item);
            string[] ips = Enum.GetNames(typeof(Props.InsertPoint));
            {
                // The default of 6 is an index into the InsertPoint enum names, which are listed
                // in the description by valroLixBasic.JoinIndexedItems.
                int ipInsertPoint = pManager.AddIntegerParameter("InsertPoint", "IP", "Insert Point" + valroLixBasic.JoinIndexedItems(ips), GH_ParamAccess.item, 6);
                // Attaches the InsertPoint names to the integer parameter as indexed named values.
                valroLixBasic.AddIndexedNamedValues(pManager[ipInsertPoint] as Param_Integer, ips);
            }

            pManager.AddGenericParameter("Direction", "Dir", "Direction: a vector, a point (from the curve start), or a surface or brep (its normal at the curve midpoint)", GH_ParamAccess.item);

            pManager.AddTextParameter("Mark", "Mk", "Mark", GH_ParamAccess.item);
            pManager.AddGenericParameter("Attributes", "Atr", "Tekla Beam Attributes", GH_ParamAccess.item);

            pManager.AddGenericParameter("User Properties", "UDA",  "Up to 10 user defined properties (name, value pairs)", GH_ParamAccess.list);

            pManager.AddGeometryParameter("Profile", "Prof", "Profile parametrized from centreline", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Edges", "Edg", "Plane defining edge", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Cuts", "Cut", "Circular plane defining cutting plane of linear beam", GH_ParamAccess.list);
            pManager.AddGenericParameter("Reinf", "Reinf", "Add a part as reinforcement (individually or as a list)", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Bolts", "Blt", "Bolt groups", GH_ParamAccess.list);

            // A value of 0 means the arc is kept as a curved beam; only a positive count selects
            // the point-based arc constructor in SolveInstance.
            pManager.AddIntegerParameter("ArcPoints", "AP", "For Arc geometry, if supplied only centre is used with this number of points and fromCAD transform", GH_ParamAccess.item, 0);

            // Indices 3 to 11 are optional. Property and curve stay required, and insert point and
            // arc points already carry defaults.
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = pManager[8].Optional = pManager[9].Optional = pManager[10].Optional = pManager[11].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The single output at index 0 receives the TeklaBeamGoo of the built beam.
            pManager.Register_GeometryParam("Beam", "Bm", "Tekla Beam");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These fallback tolerances are used when no Rhino document is active; otherwise the
            // document's absolute and angle tolerances replace them.
            double tolerance = 0.0001;
            double angleTolerance = valleBex.DEGREES_TO_RADIANS;
            if (Rhino.RhinoDoc.ActiveDoc != null)
            {
                tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                angleTolerance = Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            }
            SectionGoo prof = null;
            // Without a section property nothing is read or output, and base.SolveInstance is not
            // called.
            if (DA.GetData(0, ref prof))
            {
                base.SolveInstance(DA);
                GH_Curve curve = null;
                if (DA.GetData(1, ref curve) && curve != null)
                {
                    // Curves shorter than the model tolerance are rejected before any other input
                    // is read.
                    if (curve.Value.GetLength() < tolerance)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Curve has insufficient length");
                        return;
                    }

                    // MID is the insert point used when index 2 yields no value.
                    Props.InsertPoint ip = Props.InsertPoint.MID;
                    int gi = 0;
                    int iArcPts = 0;
                    if (DA.GetData(2, ref gi))
                    {
                        try
                        {
                            ip = (Props.InsertPoint)gi;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    IGH_Goo gooFrom = null;
                    // Unset stays in place when no direction is given or when none of the casts
                    // below succeeds, and it is passed to the beam constructor as is.
                    Vector3d vDir = Vector3d.Unset;
                    if (DA.GetData(3, ref gooFrom))
                    {
                        Vector3d vect;
                        // The casts are tried in a fixed order: vector, then surface, then brep,
                        // then point. A goo that can cast to a vector therefore never reaches the
                        // geometric cases.
                        if (gooFrom.CastTo(out vect))
                        {
                            vDir = vect;
                        }
                        else
                        {
                            Brep brep;
                            // The curve's midpoint by length is the point projected onto a surface
                            // or brep to sample its normal.
                            GeomPoint point = curve.Value.PointAtNormalizedLength(0.5);
                            if (gooFrom.CastTo(out Surface surf))
                            {
                                // If the projection fails, vDir stays Unset.
                                if (surf.ClosestPoint(point, out double u, out double v))
                                    vDir = surf.NormalAt(u, v);
                            }
                            else if (gooFrom.CastTo(out brep))
                            {
                                // The normal returned at the brep's closest point becomes the
                                // direction.
                                if (brep.ClosestPoint(point, out GeomPoint pCP, out ComponentIndex ci, out double s, out double t, 0, out Vector3d vCP))
                                    vDir = vCP;
                            }
                            else if (gooFrom.CastTo(out GeomPoint pFrom))
                            {
                                // A point gives the vector from the curve start, e.g. a point
                                // (10,0,0) with the start at (0,0,0) gives (10,0,0).
                                vDir = pFrom - curve.Value.PointAtStart;
                            }
                        }
                    }
                    string mark = "";
                    DA.GetData(4, ref mark);
                    List<Plane> planes = new List<Plane>();
                    // Only the origin of each plane is moved into model space; the X and Y axes
                    // are kept unchanged, and invalid planes are dropped.
                    DA.GetDataList(8, planes);
                    List<Plane> edges = new List<Plane>(planes.Count);
                    for (int i = 0; i < planes.Count; i++)
                    {
                        Plane p = planes[i];
                        if (p.IsValid)
                        {
                            GeomPoint orig = p.Origin;
                            orig.Transform(SolviFen.SolviFen.mXformFromCAD);
                            edges.Add(new Plane(orig, p.XAxis, p.YAxis));
                        }
                    }
                    // A fresh list keeps the cut planes apart from the edge planes read just
                    // above.
                    planes = new List<Plane>();
                    DA.GetDataList(9, planes);
                    List<Plane> cuts = new List<Plane>(planes.Count);
                    for (int i = 0; i < planes.Count; i++)
                    {
                        Plane p = planes[i];
                        if (p.IsValid)
                        {
                            GeomPoint orig = p.Origin;
                            orig.Transform(SolviFen.SolviFen.mXformFromCAD);
                            cuts.Add(new Plane(orig, p.XAxis, p.YAxis));
                        }

                    }

                    // Profile items that are already parts are used directly. Other items are
                    // turned into contour plates when they cast to a brep, and items that cast to
                    // neither are skipped.
                    List<IGH_GeometricGoo> profileData = new List<IGH_GeometricGoo>();
                    List<TEKLAPart> profile = new List<TEKLAPart>();
                    List<TEKLAPart> reinf = new List<TEKLAPart>();
                    if (DA.GetDataList(7, profileData))
                    {
                        for (int i = 0; i < profileData.Count; i++)
                        {
                            IGH_GeometricGoo igeo2d = profileData[i];
                            if (igeo2d is GH_Part part)
                                profile.Add(part.Value);
                            else if (igeo2d != null)
                            {
                                string profileLog = "";
                                // The index names each generated plate, e.g. the third item
                                // becomes Undefined_Profile2.
                                string ipName = "Undefined_Profile" + i.ToString();
                                if (profileData[i].CastTo(out Brep brep))
                                {
                                    int iHeight = 0;
                                    Plane plane = Plane.WorldXY;
                                    List<GH_Plane> cutPlanes = new List<GH_Plane>();
                                    List<GH_Part> parts = new List<GH_Part>();
                                    List<GH_BoltGroup> boltGrps = new List<GH_BoltGroup>();
                                    // Of the values GetOutline fills in, only the outline curve
                                    // and iHeight are used below; a null outline skips the item.
                                    Curve outer = BrepPlateReverseEngineer.GetOutline(brep, ref iHeight, ref plane, cutPlanes, parts, boltGrps, tolerance, ipName, "", true, ref profileLog, out GH_RuntimeMessageLevel level);
                                    if (outer != null)
                                    {
                                        double profileHeight = iHeight * 0.001;
                                        // The search covers indices 1 through Last, so index 0 is
                                        // never matched.
                                        int matchCount = ModelStore.Model.Data.Struct2DProps.Last + 1;
                                        Props.Struct2DProp ss = null;
                                        for (int j = 1; j < matchCount; j++)
                                        {
                                            Props.Struct2DProp match = ModelStore.Model.Data.Struct2DProps[j];
                                            // The first property whose thickness lies within
                                            // tolerance and whose name equals
                                            // Utilities.BrepProfile, ignoring case, is reused.
                                            // Profiles of equal height therefore share one
                                            // property.
                                            if (match != null && Math.Abs(match.mThickness - profileHeight) < tolerance && string.Compare(match.Name, Utilities.BrepProfile, true) == 0)
                                            {
                                                ss = match;
                                                break;
                                            }
                                        }
                                        if (ss == null)
                                        {
                                            ss = new Props.Struct2DProp((int)(1000 * profileHeight), Utilities.BrepProfile, Utilities.BrepProfile, "", false);
                                            // A new property is added to the model, so later items
                                            // and later solves can find it.
                                            ModelStore.Model.Data.Struct2DProps.Add(ss);
                                        }
                                        Arc arc = Arc.Unset;
                                        // A circular outline becomes a circle plate. Any other
                                        // outline is passed on as a PolyCurve, simplified first
                                        // when it is not already one, and left out when that
                                        // gives none.
                                        if (CurveConverter.TryGetArc(outer, tolerance, out arc))
                                        {
                                            // Arc detection runs on the outline in CAD
                                            // coordinates; only the found arc is moved into model
                                            // space.
                                            arc.Transform(SolviFen.SolviFen.mXformFromCAD);
                                            ContourPlatePart slab = new ContourPlatePart(getGuid(), ipName, ss, new Circle(arc), DepthEnum.MIDDLE, null);
                                            profile.Add(slab);
                                        }
                                        else
                                        {
                                            PolyCurve polyCurve = outer as PolyCurve;
                                            if (polyCurve == null)
                                                polyCurve = CurveConverter.SimplifyCurve(outer, tolerance, 2 * tolerance, angleTolerance, false) as PolyCurve;
                                            if (polyCurve != null)
                                            {
                                                polyCurve.Transform(SolviFen.SolviFen.mXformFromCAD);
                                                ContourPlatePart slab = new ContourPlatePart(getGuid(), ipName, ss, polyCurve, DepthEnum.MIDDLE, null);
                                                profile.Add(slab);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    List<GH_Part> pReinf = new List<GH_Part>();
                    // Reinforcement parts are collected here and attached to the beam only after
                    // it has been built.
                    if (DA.GetDataList(10, pReinf))
                    {
                        foreach (GH_Part part in pReinf)
                            reinf.Add(part.Value);
                    }

                    List<GH_BoltGroup> bgs = new List<GH_BoltGroup>();
                    DA.GetDataList(11, bgs);
                    List<TEKLABoltGroup> tbgs = new List<TEKLABoltGroup>(bgs.Count);
                    for (int i = 0; i < bgs.Count; i++)
                    {
                        // Null or invalid bolt groups are left out.
                        if (bgs[i] != null && bgs[i].IsValid)
                            tbgs.Add(bgs[i].Value);
                    }

                    // A default attributes object means ifcAtts has a value even when input 5 is
                    // empty.
                    GH_TeklaBeamAttributes attr = new GH_TeklaBeamAttributes();
                    DA.GetData(5, ref attr);
                    TeklaBeamAttributes ifcAtts = attr.Value;

                    // The copy is transformed, so the input curve is left as it was.
                    Curve c = curve.Value.DuplicateCurve();
                    c.Transform(SolviFen.SolviFen.mXformFromCAD);

                    TEKLABeam b = null;
                    // The chosen insert point is converted to the cardinal point reference set on
                    // every beam variant.
                    IfcCardinalPointReference cp = Props.StructPropSec.convert(ip);
                    // The branches are tried in order: linear, arc, polyline, then polycurve. A
                    // linear curve keeps only its end points as a Line.
                    if (c.IsLinear(tolerance))
                    {
                        b = new TEKLABeam(getGuid(), mark, new Line(c.PointAtStart, c.PointAtEnd), prof.Value, vDir, edges, profile, tbgs) { cardinalRef = cp, UserProperties = ifcAtts.UserProperties, deformingData = ifcAtts.Deforming, AssemblyNumbering = ifcAtts.AssemblyNumbering, PartNumbering = ifcAtts.PartNumbering };
                    }
                    else
                    {
                        Arc arc;
                        if (CurveConverter.TryGetArc(c, tolerance, out arc))
                        {
                            // ArcPoints is read only when the centreline is an arc.
                            DA.GetData(12, ref iArcPts);
                            if (iArcPts > 0)
                                b = new TEKLABeam(getGuid(), mark, arc, iArcPts, prof.Value, vDir, edges, profile, tbgs) { cardinalRef = cp, UserProperties = ifcAtts.UserProperties, deformingData = ifcAtts.Deforming, AssemblyNumbering = ifcAtts.AssemblyNumbering, PartNumbering = ifcAtts.PartNumbering };
                            else
                                b = new CurveBeam(getGuid(), mark, new ArcCurve(arc), prof.Value, vDir, edges, profile, tbgs) { cardinalRef = cp, UserProperties = ifcAtts.UserProperties, deformingData = ifcAtts.Deforming, AssemblyNumbering = ifcAtts.AssemblyNumbering, PartNumbering = ifcAtts.PartNumbering };
                        }
                        else
                        {
                            // A non-arc curve that reads as a polyline becomes a CurveBeam over a
                            // PolylineCurve.
                            if (c.TryGetPolyline(out Polyline poly))
                                b = new CurveBeam(getGuid(), mark, new PolylineCurve(poly), prof.Value, vDir, edges, profile, tbgs) { cardinalRef = cp, UserProperties = ifcAtts.UserProperties, deformingData = ifcAtts.Deforming, AssemblyNumbering = ifcAtts.AssemblyNumbering, PartNumbering = ifcAtts.PartNumbering };
                            else
                            {
                                PolyCurve polyCurve = c as PolyCurve;
                                // Other curves are simplified into a PolyCurve with the same
                                // tolerances as the profile outlines. If that gives none, b stays
                                // null and the warning below is raised.
                                if (polyCurve == null)
                                    polyCurve = CurveConverter.SimplifyCurve(c, tolerance, 2 * tolerance, angleTolerance, false) as PolyCurve;
                                if (polyCurve != null)
                                    b = new CurveBeam(getGuid(), mark, polyCurve, prof.Value, vDir, edges, profile, tbgs) { cardinalRef = cp, UserProperties = ifcAtts.UserProperties, deformingData = ifcAtts.Deforming, AssemblyNumbering = ifcAtts.AssemblyNumbering, PartNumbering = ifcAtts.PartNumbering };
                            }
                        }
                    }
                    if (b != null)
                    {
                        if (reinf.Count > 0)
                            b.FailedParts.AddRange(reinf);
                        if (ifcAtts.Phase != null)
                            b.Phase = ifcAtts.Phase.ID;
                        b.orientationHint = ifcAtts.PlaneXAxis;
                        // Local axes are set when either the Y or the Z axis is valid; both
                        // vectors are stored as given.
                        if (ifcAtts.PlaneYAxis.IsValid || ifcAtts.PlaneZAxis.IsValid)
                            b.localAxes = new Vector3d[] { ifcAtts.PlaneYAxis, ifcAtts.PlaneZAxis };

                        List<GH_TeklaUserProperty> udas = new List<GH_TeklaUserProperty>();
                        // A connected user-property input replaces the UserProperties taken from
                        // the attributes in the constructor.
                        if (DA.GetDataList(6, udas))
                        {
                            b.UserProperties = udas.ConvertAll(i => i.Value);
                        }
                        // The beam is registered with the model before its output goo is created,
                        // and its id is recorded for ClearData.
                        ModelStore.Model.Data.Beams.Add(b);
                        mExistData.Add(b.ID);

                        TeklaBeamGoo beamGoo = new TeklaBeamGoo(b);
                        // If the goo is not valid, nothing is output, although the beam has
                        // already been added to the model and its id recorded.
                        if (beamGoo.IsValid)
                        {
                            DA.SetData(0, beamGoo);
                            mExistData.Add(beamGoo.Value.ID);
                        }
                        // Cut planes, with origins already in model space, are attached as fitting
                        // planes once the beam is registered and output.
                        if (cuts.Count > 0)
                            b.FittingPlanes.AddRange(cuts);
                    }
                    else
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unable to determine valid IFC extrusion for " + c.GetType().ToString() + "\nAny non-linear centreline is approximated as Nurbs - consider defining geometry curve with arcs and linesegments directly");
                }
            }
        }

        /// <summary>
        /// This fixed GUID is how Grasshopper matches saved definitions to the component, so it
        /// must not change.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("deda0fd4-a8dc-42f6-ba77-76fe24256b7a"); } }

        protected override System.Drawing.Bitmap Icon
        {

            get
            {
                // Returns the embedded bitmap resource shown as the component icon.
                return Properties.Resources.BitmapResource11;
            }
        }
    }
}
