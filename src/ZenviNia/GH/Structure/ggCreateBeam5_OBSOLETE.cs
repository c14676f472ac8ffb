/*
 * Builds a Tekla beam from a section, a centre curve and optional direction, planes, plates and
 * bolt groups, then stores it in the shared ModelStore and outputs it. SolveInstance turns the
 * direction input into a reference vector and moves planes, plate outlines and the curve through
 * SolviFen.mXformFromCAD. It turns loose breps into contour plates and picks the beam class from
 * the curve's shape. Each created ID is recorded in the inherited mExistData list, and ClearData
 * removes those IDs from the model before the next solve, so re-solving replaces beams rather than
 * piling them up.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateBeam5_OBSOLETE : ggGuidComp
    {
        /// <summary>
        /// The default constructor takes its name prefix, category and subcategory from ModelStore,
        /// so it is grouped with the other model components.
        /// </summary>
        public ggCreateBeam5_OBSOLETE() : base(ModelStore.Prefix + "Tekla Beam", "Tekla Beam", "Takes a profile and line to create Tekla Beam\nFalls back to compositecurve and polycurve", ModelStore.Category, ModelStore.SubCategory) { }
        public ggCreateBeam5_OBSOLETE(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
        /// <summary>
        /// Hidden exposure keeps the component off the Grasshopper toolbar, while documents that
        /// already contain it still load.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        /// <summary>
        /// Removes every beam this instance added to the shared model before Grasshopper clears its
        /// outputs. Without it, each re-solve would leave the previous beam in
        /// ModelStore.Model.Data.Beams.
        /// </summary>
        public override void ClearData()
        {
            for (int a = 0; a < mExistData.Count; a++)
            {
                ModelStore.Model.Data.Beams.RemoveByID(mExistData[a], false);
            }
            mExistData.Clear();
            base.ClearData();
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Profile", "Prof", "Name,Material name,Material race or any Grasshopper curve", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve", "Line", "Curve", GH_ParamAccess.item);
            string[] sa = Enum.GetNames(typeof(InsertPoint));
            // The integer is an index into the InsertPoint names, which Enum.GetNames returns in
            // order of their underlying values. The same array feeds the description text here and
            // the named values on the next line.
            pManager.AddIntegerParameter("CardinalPointCurve", "Prof", "Insertion Point\n" + valroLixBasic.JoinIndexedItems(sa), GH_ParamAccess.item, 6);
            valroLixBasic.AddIndexedNamedValues(pManager[2] as Param_Integer, sa); pManager.AddGenericParameter("Direction Pln/Srf/Point", "Sp", "Direction\nVector or Plane or Point or Plane or Flat face or Flat brep", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "N", "Name", GH_ParamAccess.item);
            pManager.AddGenericParameter("Attributes", "A", "Beam attributes", GH_ParamAccess.item); pManager.AddGeometryParameter("Geometry", "G", "Geometry", GH_ParamAccess.list);
            pManager.AddPlaneParameter("PlnArray", "Line", "PlnArray", GH_ParamAccess.list);
            pManager.AddPlaneParameter("PlnArray2", "PlnArray2", "PlnArray2", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Objects", "O", "Geometry objects to be set as additional members of BoltArray", GH_ParamAccess.list);
            pManager.AddIntegerParameter("DeformationID", "DeformationID", "Deformation ID", GH_ParamAccess.item, 0);
            // Only Profile, Curve and the two integer inputs with defaults are required. Inputs 3
            // to 9 may be left empty.
            pManager[3].Optional = pManager[4].Optional = pManager[5].Optional = pManager[6].Optional = pManager[7].Optional = pManager[8].Optional = pManager[9].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GeometryParam("Beam", "B", "Tekla Beam"); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These are the fallback tolerances (0.0001 and one degree) used when no Rhino
            // document is active. Otherwise the document's absolute and angle tolerances apply.
            double dTol = 0.0001, angleTol = Math.PI / 180;
            if (Rhino.RhinoDoc.ActiveDoc != null)
            {
                dTol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                angleTol = Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
            }

            SectionGoo prop = null;
            // Without a section nothing is built, no output is set and base.SolveInstance is not
            // called.
            if (DA.GetData(0, ref prop))
            {
                base.SolveInstance(DA);
                GH_Curve c = null;
                if (DA.GetData(1, ref c) && c != null)
                {
                    // Curves shorter than the tolerance stop the solve with an error, before any
                    // geometry is sent to the model.
                    if (c.Value.GetLength() < dTol)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid curve");
                        return;
                    }
                    InsertPoint cardinalPoint = InsertPoint.MID;
                    int nn = 0, deformationID = 0;
                    // MID is kept only when input 2 yields no value. The input has a default, so
                    // normally the supplied index is cast.
                    if (DA.GetData(2, ref nn))
                        try { cardinalPoint = (InsertPoint)nn; }
                        catch { }

                    IGH_Goo oDirection = null;
                    Vector3d refVector = Vector3d.Unset;
                    // The direction input is tried as a vector, a surface, a brep and a point, in
                    // that order, and the first match sets refVector. With no match, or no input,
                    // refVector stays Unset.
                    if (DA.GetData(3, ref oDirection))
                    {
                        if (oDirection.CastTo(out Vector3d tmp)) refVector = tmp;
                        else
                        {
                            if (oDirection.CastTo(out Surface srf))
                            {
                                // The surface normal is taken at the point closest to the curve's
                                // midpoint by length, not by parameter.
                                Point3d testPoint = c.Value.PointAtNormalizedLength(0.5);
                                if (srf.ClosestPoint(testPoint, out double u, out double v))
                                    refVector = srf.NormalAt(u, v);
                            }
                            else if (oDirection.CastTo(out Brep b))
                            {
                                Point3d testPoint = c.Value.PointAtNormalizedLength(0.5);
                                // A maximum distance of 0.0 places no limit on the search, so a
                                // far-off flat face still gives its normal.
                                if (b.ClosestPoint(testPoint, out Point3d pt, out ComponentIndex ci, out double u, out double v, 0.0, out Vector3d normal))
                                    refVector = normal;
                            }
                            else if (oDirection.CastTo(out Point3d pt))
                                refVector = pt - c.Value.PointAtStart;
                        }
                    }

                    string sName = "";
                    DA.GetData(4, ref sName);

                    // Invalid planes are dropped. Only each origin is moved by mXformFromCAD, and
                    // the X and Y axes are copied unchanged, so the planes are moved in position
                    // only.
                    List<Plane> pa = new List<Plane>();
                    DA.GetDataList(7, pa); List<Plane> pa1 = new List<Plane>(pa.Count);
                    for (int a = 0; a < pa.Count; a++)
                    {
                        Plane p = pa[a]; if (!p.IsValid) continue;
                        Point3d pt = p.Origin;
                        pt.Transform(SolviFen.SolviFen.mXformFromCAD);
                        pa1.Add(new Plane(pt, p.XAxis, p.YAxis));
                    }
                    // These are processed like the first array, but the results are attached to
                    // the beam as fitting planes only after it has been created.
                    List<Plane> pa2 = new List<Plane>();
                    DA.GetDataList(8, pa2); List<Plane> pa21 = new List<Plane>(pa2.Count);
                    for (int a = 0; a < pa2.Count; a++)
                    {
                        Plane p = pa2[a]; if (!p.IsValid) continue;
                        Point3d pt = p.Origin;
                        pt.Transform(SolviFen.SolviFen.mXformFromCAD);
                        pa21.Add(new Plane(pt, p.XAxis, p.YAxis));
                    }

                    List<IGH_GeometricGoo> lObjects = new List<IGH_GeometricGoo>();
                    List<TEKLAPart> splates = new List<TEKLAPart>();
                    // GH_Part items pass their existing part through. Any other item that casts to
                    // a brep is traced into a contour plate named "GH_" plus its list index. Items
                    // that fit neither case are skipped.
                    if (DA.GetDataList(6, lObjects))
                    {
                        for (int a = 0; a < lObjects.Count; a++)
                        {
                            GH_Part tmp = lObjects[a] as GH_Part;
                            if (tmp != null)
                                splates.Add(tmp.Value);
                            else if (lObjects[a] != null)
                            {
                                string m = "";
                                string sPartName = "GH_" + a.ToString();
                                if (lObjects[a].CastTo(out Brep b))
                                {
                                    int thickness = 0; Plane pln = Plane.WorldXY; List<GH_Plane> lNormals = new List<GH_Plane>(); List<GH_Part> rejects = new List<GH_Part>(); List<GH_BoltGroup> rejects2 = new List<GH_BoltGroup>();
                                    var result = BrepPlateReverseEngineer.GetOutline(b, ref thickness, ref pln, lNormals, rejects, rejects2, dTol, sPartName, "", true, ref m, out GH_RuntimeMessageLevel ml);
                                    if (result != null)
                                    {
                                        // GetOutline returns an integer thickness, which is scaled
                                        // by 0.001 to compare with stored mThickness and
                                        // multiplied back for the constructor: 10 becomes 0.01,
                                        // then 10 again.
                                        double dThickness = thickness * 0.001;
                                        // Entries 1 to Last are searched for a prop named "PL"
                                        // (case-insensitive) whose thickness is within tolerance.
                                        // Entry 0 is skipped. Plates of equal thickness therefore
                                        // share one prop, and a new one is added only when none
                                        // matches.
                                        int iCount = ModelStore.Model.Data.Struct2DProps.Last + 1; Struct2DProp prof = null;
                                        for (int i = 1; i < iCount; i++)
                                        {
                                            Struct2DProp p = ModelStore.Model.Data.Struct2DProps[i] as Struct2DProp;
                                            if (p != null && Math.Abs(p.mThickness - dThickness) < dTol && string.Compare(p.Name, "PL", true) == 0)
                                            {
                                                prof = p; break;
                                            }
                                        }
                                        if (prof == null)
                                        {
                                            prof = new Struct2DProp((int)(1000 * dThickness), "PL", "PL", "", false);
                                            ModelStore.Model.Data.Struct2DProps.Add(prof);
                                        }
                                        Arc a1 = Arc.Unset;
                                        // An outline recognised as an arc becomes a circular plate
                                        // built from the arc's circle. Other outlines are used as
                                        // a PolyCurve directly or after simplifying. If neither
                                        // gives a PolyCurve, the plate is silently dropped.
                                        if (CurveConverter.TryGetArc(result, dTol, out a1))
                                        {
                                            a1.Transform(SolviFen.SolviFen.mXformFromCAD);
                                            splates.Add(new ContourPlatePart(this.getGuid(), sPartName, prof, new Circle(a1), DepthEnum.MIDDLE, null));
                                        }
                                        else
                                        {
                                            PolyCurve pc = result as PolyCurve;
                                            if (pc == null)
                                                pc = CurveConverter.SimplifyCurve(result, dTol, 2 * dTol, angleTol, false) as PolyCurve;
                                            if (pc != null)
                                            {
                                                pc.Transform(SolviFen.SolviFen.mXformFromCAD);
                                                splates.Add(new ContourPlatePart(this.getGuid(), sPartName, prof, pc, DepthEnum.MIDDLE, null));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    List<GH_BoltGroup> lGroup = new List<GH_BoltGroup>();
                    DA.GetDataList(9, lGroup);
                    List<TEKLABoltGroup> clusters = new List<TEKLABoltGroup>(lGroup.Count);
                    // Null or invalid bolt groups are skipped, so clusters may be shorter than the
                    // input list.
                    for (int a = 0; a < lGroup.Count; a++)
                        if (lGroup[a] != null && lGroup[a].IsValid)
                            clusters.Add(lGroup[a].Value);

                    // When no attributes are connected, GetData leaves this default-constructed
                    // wrapper in place and its Value is used.
                    GH_TeklaBeamAttributes gha = new GH_TeklaBeamAttributes();
                    DA.GetData(5, ref gha);

                    TeklaBeamAttributes ba = gha.Value;

                    // The curve is duplicated so that the transform does not move the caller's
                    // geometry, which other components may share.
                    Curve rl = c.Value.DuplicateCurve();
                    rl.Transform(SolviFen.SolviFen.mXformFromCAD);
                    TEKLABeam beam = null;
                    IfcCardinalPointReference cardinalPointNew = StructPropSec.convert(cardinalPoint);
                    // Curves that are straight within tolerance become a TEKLABeam between their
                    // end points. Any bends smaller than the tolerance are lost.
                    if (rl.IsLinear(dTol)) // line
                        beam = new TEKLABeam(this.getGuid(), sName, new Line(rl.PointAtStart, rl.PointAtEnd), prop.Value, refVector, pa1, splates, clusters) { cardinalRef = cardinalPointNew, UserProperties = ba.UserProperties, deformingData = ba.Deforming, AssemblyNumbering = ba.AssemblyNumbering, PartNumbering = ba.PartNumbering };
                    else
                    {
                        Arc arc = Arc.Unset;
                        if (CurveConverter.TryGetArc(rl, dTol, out arc))
                        {
                            // DeformationID is read only for arcs. A positive ID gives a TEKLABeam
                            // on the arc, and 0 or less gives a CurveBeam on an ArcCurve.
                            DA.GetData(10, ref deformationID);
                            if (deformationID > 0)
                                beam = new TEKLABeam(this.getGuid(), sName, arc, deformationID, prop.Value, refVector, pa1, splates, clusters) { cardinalRef = cardinalPointNew, UserProperties = ba.UserProperties, deformingData = ba.Deforming, AssemblyNumbering = ba.AssemblyNumbering, PartNumbering = ba.PartNumbering };
                            else
                                beam = new CurveBeam(this.getGuid(), sName, new ArcCurve(arc), prop.Value, refVector, pa1, splates, clusters) { cardinalRef = cardinalPointNew, UserProperties = ba.UserProperties, deformingData = ba.Deforming, AssemblyNumbering = ba.AssemblyNumbering, PartNumbering = ba.PartNumbering };
                        }
                        else
                        {
                            Polyline pl = new Polyline();
                            // Curves that are not arcs are tried as a polyline, then as a
                            // PolyCurve, then simplified into a PolyCurve. If all of these fail,
                            // beam stays null and the error below is reported.
                            if (rl.TryGetPolyline(out pl))
                                beam = new CurveBeam(this.getGuid(), sName, new PolylineCurve(pl), prop.Value, refVector, pa1, splates, clusters) { cardinalRef = cardinalPointNew, UserProperties = ba.UserProperties, deformingData = ba.Deforming, AssemblyNumbering = ba.AssemblyNumbering, PartNumbering = ba.PartNumbering };
                            else
                            {
                                PolyCurve pc = rl as PolyCurve;
                                if (pc == null)
                                    pc = CurveConverter.SimplifyCurve(rl, dTol, 2 * dTol, angleTol, false) as PolyCurve;
                                if (pc != null)
                                    beam = new CurveBeam(this.getGuid(), sName, pc, prop.Value, refVector, pa1, splates, clusters) { cardinalRef = cardinalPointNew, UserProperties = ba.UserProperties, deformingData = ba.Deforming, AssemblyNumbering = ba.AssemblyNumbering, PartNumbering = ba.PartNumbering };
                            }
                        }

                    }
                    if (beam != null)
                    {
                        // Attributes are applied after construction so that every beam class
                        // receives them the same way. Local axes are set only if either the Y or
                        // the Z axis is valid.
                        if (ba.Phase != null)
                            beam.Phase = ba.Phase.ID;
                        beam.orientationHint = ba.PlaneXAxis;
                        if (ba.PlaneYAxis.IsValid || ba.PlaneZAxis.IsValid)
                            beam.localAxes = new Vector3d[] { ba.PlaneYAxis, ba.PlaneZAxis };
                        // Recording the ID is what lets ClearData remove this beam on the next
                        // solve.
                        ModelStore.Model.Data.Beams.Add(beam);
                        mExistData.Add(beam.ID);
                        TeklaBeamGoo part = new TeklaBeamGoo(beam);
                        // The output is set only for a valid wrapper. The beam stays in the model
                        // either way, because its ID was recorded above.
                        if (part.IsValid)
                        {
                            DA.SetData(0, part); mExistData.Add(part.Value.ID);
                        }
                        // The planes are added to the same beam object already stored in the
                        // model, so the stored beam gets them even though this comes after Add.
                        if (pa21.Count > 0)
                            beam.FittingPlanes.AddRange(pa21);
                    }
                    else
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to create beam");

                }
            }
        }
        /// <summary>
        /// Grasshopper uses this fixed GUID to identify the component in saved definitions.
        /// Changing it would stop existing files from finding this component.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("56171d7d-c133-43bd-a972-1f541edbdcbd"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource11; } }
    }
}
