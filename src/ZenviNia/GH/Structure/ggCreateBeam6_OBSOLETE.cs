/*
 * Builds a TEKLA beam from a section, a curve and optional orientation, plate, bolt and part
 * inputs, adds it to the shared ModelStore model and outputs it wrapped in a TeklaBeamGoo.
 * SolveInstance reads the inputs by index and moves geometry into model space with
 * SolviFen.mXformFromCAD. It then picks the beam type from the curve's shape (line, arc, polyline
 * or polycurve) and copies the attribute values onto the result. The ID of each beam it adds is
 * recorded in mExistData, so ClearData can take those beams back out of the model before the next
 * solution.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using ZenviNia.Ifc;
using ZenviNia.SolviFen;
using ZenviNia.Structure.Props;

namespace ZenviNia.GH.Structure
{
    /// <summary>
    /// Grasshopper component to create a TEKLA beam.
    /// </summary>
    public class ggCreateBeam6_OBSOLETE : ggGuidComp
    {
        /// <summary>
        /// Uses the ModelStore prefix, category and subcategory, so the name and ribbon placement
        /// follow those shared values.
        /// </summary>
        public ggCreateBeam6_OBSOLETE()
          : base(ModelStore.Prefix + "TeklaBeam", "TeklaBeam", "Tekla Beam", ModelStore.Category, ModelStore.SubCategory)
        { }

        /// <summary>
        /// Passes all naming and placement values straight to the base component.
        /// </summary>
        public ggCreateBeam6_OBSOLETE(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory)
        { }
        /// <summary>
        /// Hidden exposure keeps the component off the Grasshopper ribbon, while copies already
        /// placed in definitions still load and solve.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        /// <summary>
        /// Removes every beam ID recorded in mExistData from the model's beam store, then empties
        /// the list. The loop has to run before the Clear, or the IDs needed for removal would be
        /// lost.
        /// </summary>
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
                ModelStore.Model.Data.Beams.RemoveByID(mExistData[i], false);
            mExistData.Clear();
            base.ClearData();
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // SolveInstance reads these inputs by position: 0 section, 1 curve, 2 insert point, 3
            // vector, 4 reference, 5 attributes, 6 cut plane, 7 contour plate, 8 polybeam, 9
            // bolts, 10 parts, 11 arc segments. Reordering the registrations breaks those reads.
            pManager.AddGenericParameter("Tekla Section", "S", "Tekla Section", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve", "C", "Curve", GH_ParamAccess.item);
            string[] names = Enum.GetNames(typeof(InsertPoint));
            // The description lists the InsertPoint names with their indices, and the default
            // value is 6.
            pManager.AddIntegerParameter("Insert Point", "S", "Position of cross-section centreline relative to geometry\n" + valroLixBasic.JoinIndexedItems(names), GH_ParamAccess.item, 6);
            // pManager[2] is the insert-point parameter only while it stays the third one
            // registered.
            valroLixBasic.AddIndexedNamedValues(pManager[2] as Param_Integer, names);
            pManager.AddGenericParameter("Vector", "V", "Cross-section z-axis reference vector or 3D line", GH_ParamAccess.item);
            pManager.AddTextParameter("Reference", "R", "Reference", GH_ParamAccess.item);
            pManager.AddGenericParameter("Attributes", "A", "Tekla Beam Attributes", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Cut Plane", "CP", "Cut Plane", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Contour Plate",  "C" ,"Contour Plate", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Polybeam",  "PB" ,"Polybeam", GH_ParamAccess.list);
            pManager.AddGenericParameter("Bolts", "A", "Bolts", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Parts", "P", "Parts (beams, plates and bolts) to use in cut/fitting methods.  These objects are left in the Rhino {'MeldaLix','Supporting Geometry'} layer", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Arc Segments", "As", "Number of linear segments to use to represent single arc (provide 0 to use Rhino arc geometry", GH_ParamAccess.item,0);
            // Marks inputs 3 to 10 optional. Inputs 0 and 1 stay required, and inputs 2 and 11
            // fall back to their default values.
            for (int i = 3; i <= 10; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Beam", "B", "Tekla Beam");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            {
                // Fallback tolerances of 0.0001 units and one degree apply when no Rhino document
                // is active; otherwise the document's own tolerances replace them.
                double tolerance = 0.0001;
                double angleTolerance = Math.PI / 180;
                if (RhinoDoc.ActiveDoc != null)
                {
                    tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                    angleTolerance = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
                }
                SectionGoo section = null;
                // Without a section nothing is built and no output is set, and base.SolveInstance
                // runs only once a section has been read.
                if (DA.GetData(0, ref section))
                {
                    base.SolveInstance(DA);
                    GH_Curve curve = null;
                    if (DA.GetData(1, ref curve) && curve != null)
                    {
                        // A curve shorter than the length tolerance is rejected before any beam
                        // data is gathered.
                        if (curve.Value.GetLength() < tolerance)
                        {
                            base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid function input: Curve");
                            return;
                        }
                        // MID is used only when input 2 cannot be read; otherwise the integer,
                        // which is 6 by default, is cast directly to InsertPoint.
                        InsertPoint ip = InsertPoint.MID;
                        int iip = 0;
                        int iarcSegments = 0;
                        if (DA.GetData(2, ref iip))
                        {
                            try
                            {
                                ip = (InsertPoint)iip;
                            }
                            catch (Exception) { }
                        }
                        IGH_Goo vec = null;
                        Vector3d rv = Vector3d.Unset;
                        // Resolves the cross-section z reference in this order: a value that casts
                        // to a vector is used as is. A surface gives its normal at the point
                        // closest to the curve's mid-length point, and a Brep likewise. A point
                        // gives the vector from the curve start to that point. Anything else
                        // leaves rv as Unset.
                        if (DA.GetData(3, ref vec))
                        {
                            Vector3d rvg;
                            if (vec.CastTo(out rvg))
                                rv = rvg;
                            else
                            {
                                Surface surf;
                                Brep brep;
                                Point3d rp;
                                Point3d mid = curve.Value.PointAtNormalizedLength(0.5);
                                if (vec.CastTo(out surf))
                                {
                                    double u, v;
                                    if (surf.ClosestPoint(mid, out u, out v))
                                        rv = surf.NormalAt(u, v);
                                }
                                else if (vec.CastTo(out brep))
                                {
                                    Point3d cp;
                                    ComponentIndex ci;
                                    double s, t;
                                    Vector3d n;
                                    // Passing 0 as the maximum distance means no distance limit in
                                    // RhinoCommon, so any Brep yields a normal when the
                                    // closest-point search succeeds.
                                    bool bl = brep.ClosestPoint(mid, out cp, out ci, out s, out t, 0, out n);
                                    if (bl)
                                        rv = n;
                                }
                                else if (vec.CastTo(out rp))
                                    rv = rp - curve.Value.PointAtStart;
                            }
                        }
                        // Stays empty when no reference text is connected.
                        string referenceText = "";
                        DA.GetData(4, ref referenceText);
                        // Only each plane's origin goes through mXformFromCAD; the X and Y axes
                        // are reused unchanged, and invalid planes are dropped.
                        List<Plane> contourPlates = new List<Plane>();
                        DA.GetDataList(7, contourPlates);
                        List<Plane> contourPlatesScaled = new List<Plane>(contourPlates.Count);
                        for (int i = 0; i < contourPlates.Count; i++)
                        {
                            Plane p = contourPlates[i];
                            if (p.IsValid)
                            {
                                Point3d pt = p.Origin;
                                pt.Transform(SolviFen.SolviFen.mXformFromCAD);
                                contourPlatesScaled.Add(new Plane(pt, p.XAxis, p.YAxis));
                            }
                        }

                        // Reuses the list for input 8 and treats it the same way. The results
                        // later become the beam's fitting planes.
                        contourPlates = new List<Plane>();
                        DA.GetDataList(8, contourPlates);
                        List<Plane> polybeams = new List<Plane>(contourPlates.Count);
                        for (int i = 0; i < contourPlates.Count; i++)
                        {
                            Plane p = contourPlates[i];
                            if (p.IsValid)
                            {
                                Point3d pt = p.Origin;
                                pt.Transform(SolviFen.SolviFen.mXformFromCAD);
                                polybeams.Add(new Plane(pt, p.XAxis, p.YAxis));
                            }
                        }

                        // Items from input 6 go into boltParts. GH_Part values are taken as they
                        // are, and other geometry that casts to a Brep is turned into a contour
                        // plate. Geometry that casts to neither is skipped.
                        List<IGH_GeometricGoo> geoms = new List<IGH_GeometricGoo>();
                        List<TEKLAPart> boltParts = new List<TEKLAPart>();
                        List<TEKLAPart> cutParts = new List<TEKLAPart>();
                        if (DA.GetDataList(6, geoms))
                        {
                            for (int i = 0; i < geoms.Count; i++)
                            {
                                IGH_GeometricGoo geo = geoms[i];
                                GH_Part ghp = geo as GH_Part;
                                if (ghp != null)
                                    boltParts.Add(ghp.Value);
                                else if (geo != null)
                                {
                                    string reference = "";
                                    // Plates are named by their index in input 6, for example the
                                    // third item becomes "BENDplate2".
                                    string gname = "BENDplate" + i.ToString();
                                    Brep brep = null;
                                    if (geoms[i].CastTo(out brep))
                                    {
                                        int thickness = 0;
                                        Plane plane = Plane.WorldXY;
                                        List<GH_Plane> holes = new List<GH_Plane>();
                                        List<GH_Part> subParts = new List<GH_Part>();
                                        List<GH_BoltGroup> cuts = new List<GH_BoltGroup>();
                                        GH_RuntimeMessageLevel ml;
                                        // GetOutline returns the plate outline and fills in the
                                        // integer thickness and plane. The holes, sub-parts and
                                        // cuts it collects are not used here, and a null outline
                                        // skips the item.
                                        Curve rc = BrepPlateReverseEngineer.GetOutline(brep, ref thickness, ref plane, holes, subParts, cuts, tolerance, gname, "", true, ref reference, out ml);
                                        if (rc != null)
                                        {
                                            // The integer thickness is scaled by 0.001 for
                                            // comparison, so 10 becomes 0.01. If a new property is
                                            // needed, 1000 times that value brings it back to 10.
                                            double thick = 0.001 * thickness;
                                            // Scans property indices 1 up to and including Last
                                            // for a thickness match within tolerance named "BEND",
                                            // compared without regard to case. The first match is
                                            // reused, so plates of equal thickness share one
                                            // property; when none matches, a new one is added.
                                            int last = ModelStore.Model.Data.Struct2DProps.Last + 1;
                                            Struct2DProp secBend = null;
                                            for (int r = 1; r < last; r++)//sec = 0 represents invalid
                                            {
                                                Struct2DProp sec2 = ModelStore.Model.Data.Struct2DProps[r];
                                                if (sec2 != null)
                                                {
                                                    if (Math.Abs(sec2.mThickness - thick) < tolerance && string.Compare(sec2.Name, "BEND", true) == 0)
                                                    {
                                                        secBend = sec2;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (secBend == null)
                                            {
                                                secBend = new Struct2DProp((int)(1000.0 * thick), "BEND", "BEND", "", false);
                                                ModelStore.Model.Data.Struct2DProps.Add(secBend);
                                            }
                                            Arc arc = Arc.Unset;
                                            // A circular outline becomes a plate built from a
                                            // Circle. Otherwise the outline is used as a
                                            // PolyCurve, simplified first if needed, and the plate
                                            // is silently left out when no PolyCurve results.
                                            if (CurveConverter.TryGetArc(rc, tolerance, out arc))
                                            {
                                                arc.Transform(SolviFen.SolviFen.mXformFromCAD);
                                                ContourPlatePart bp = new ContourPlatePart(getGuid(), gname, secBend, new Circle(arc), DepthEnum.MIDDLE, null);
                                                boltParts.Add(bp);
                                            }
                                            else
                                            {
                                                PolyCurve plc = rc as PolyCurve;
                                                if (plc == null)
                                                    plc = CurveConverter.SimplifyCurve(rc, tolerance, 2 * tolerance, angleTolerance, false) as PolyCurve;
                                                if (plc != null)
                                                {
                                                    plc.Transform(SolviFen.SolviFen.mXformFromCAD);
                                                    ContourPlatePart bp = new ContourPlatePart(getGuid(), gname, secBend, plc, DepthEnum.MIDDLE, null);
                                                    boltParts.Add(bp);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Parts from input 10 are gathered separately from those of input 6.
                        List<GH_Part> parts = new List<GH_Part>();
                        if (DA.GetDataList(10, parts))
                            foreach (GH_Part part in parts)
                                cutParts.Add(part.Value);
                        // Null or invalid bolt groups are dropped before their TEKLA values are
                        // passed to the beam.
                        List<GH_BoltGroup> bolts = new List<GH_BoltGroup>();
                        DA.GetDataList(9, bolts);
                        List<TEKLABoltGroup> tbg = new List<TEKLABoltGroup>(bolts.Count);
                        for (int i = 0; i < bolts.Count; i++)
                        {
                            if (bolts[i] != null && bolts[i].IsValid)
                                tbg.Add(bolts[i].Value);
                        }

                        // An empty attributes object stands in when input 5 is not connected, so
                        // tba is never null below.
                        GH_TeklaBeamAttributes attributes = new GH_TeklaBeamAttributes();
                        DA.GetData<GH_TeklaBeamAttributes>(5, ref attributes);
                        TeklaBeamAttributes tba = attributes.Value;
                        // The curve is duplicated so that the transform into model space does not
                        // change the input geometry.
                        Curve c = curve.Value.DuplicateCurve();
                        c.Transform(SolviFen.SolviFen.mXformFromCAD);
                        TEKLABeam beam = null;
                        // The insert point is converted to an IFC cardinal point reference and set
                        // on whichever beam type is created.
                        IfcCardinalPointReference cfc = StructPropSec.convert(ip);
                        // A curve that is linear within tolerance becomes a straight TEKLABeam
                        // between its end points. The other branches try an arc, then a polyline,
                        // then a polycurve. If every branch fails, beam stays null and the error
                        // below is reported.
                        if (c.IsLinear(tolerance))
                        {
                            beam = new TEKLABeam(getGuid(), referenceText, new Line(c.PointAtStart, c.PointAtEnd), section.Value, rv, contourPlatesScaled, boltParts, tbg);
                            beam.cardinalRef = cfc;
                            beam.UserProperties = tba.UserProperties;
                            beam.deformingData = tba.Deforming;
                            beam.AssemblyNumbering = tba.AssemblyNumbering;
                            beam.PartNumbering = tba.PartNumbering;
                        }
                        else
                        {
                            Arc arc;
                            if (CurveConverter.TryGetArc(c, tolerance, out arc))
                            {
                                // The arc-segment count is read only for arcs. A value above 0
                                // makes a TEKLABeam split into that many segments, and 0, the
                                // default, keeps true arc geometry in a CurveBeam.
                                DA.GetData(11, ref iarcSegments);
                                if(iarcSegments > 0)
                                    beam = new TEKLABeam(getGuid(), referenceText, arc, iarcSegments, section.Value, rv, contourPlatesScaled, boltParts, tbg);
                                else
                                    beam = new CurveBeam(getGuid(), referenceText, new ArcCurve(arc), section.Value, rv, contourPlatesScaled, boltParts, tbg);
                                beam.cardinalRef = cfc;
                                beam.UserProperties = tba.UserProperties;
                                beam.deformingData = tba.Deforming;
                                beam.AssemblyNumbering = tba.AssemblyNumbering;
                                beam.PartNumbering = tba.PartNumbering;
                            }
                            else
                            {
                                Polyline pl = new Polyline();
                                // A curve made of straight segments becomes a CurveBeam over a
                                // PolylineCurve with the same vertices.
                                if (c.TryGetPolyline(out pl))
                                {
                                    beam = new CurveBeam(getGuid(), referenceText, new PolylineCurve(pl), section.Value, rv, contourPlatesScaled, boltParts, tbg);
                                    beam.cardinalRef = cfc;
                                    beam.UserProperties = tba.UserProperties;
                                    beam.deformingData = tba.Deforming;
                                    beam.AssemblyNumbering = tba.AssemblyNumbering;
                                    beam.PartNumbering = tba.PartNumbering;
                                }
                                else
                                {
                                    // As a last resort the curve is used as a PolyCurve,
                                    // simplified first when needed. If simplification does not
                                    // give a PolyCurve, no beam is made.
                                    PolyCurve plc = c as PolyCurve;
                                    if (plc == null)
                                        plc = CurveConverter.SimplifyCurve(c, tolerance, 2 * tolerance, angleTolerance, false) as PolyCurve;

                                    if (plc != null)
                                    {
                                        beam = new CurveBeam(getGuid(), referenceText, plc, section.Value, rv, contourPlatesScaled, boltParts, tbg);
                                        beam.cardinalRef = cfc;
                                        beam.UserProperties = tba.UserProperties;
                                        beam.deformingData = tba.Deforming;
                                        beam.AssemblyNumbering = tba.AssemblyNumbering;
                                        beam.PartNumbering = tba.PartNumbering;
                                    }
                                }
                            }
                        }
                        if (beam != null)
                        {
                            // Parts from input 10 are stored on the beam's FailedParts list.
                            if (cutParts.Count > 0)
                                beam.FailedParts.AddRange(cutParts);
                            // Phase is copied only when one is set, and then only its ID.
                            if (tba.Phase != null)
                                beam.Phase = tba.Phase.ID;
                            beam.orientationHint = tba.PlaneXAxis;
                            // Local axes are stored as a Y/Z pair when at least one of the two is
                            // valid, so one entry may still be invalid.
                            if (tba.PlaneYAxis.IsValid || tba.PlaneZAxis.IsValid)
                                beam.localAxes = new Vector3d[] { tba.PlaneYAxis, tba.PlaneZAxis };
                            // The beam goes into the model and its ID into mExistData before the
                            // output is set, so ClearData removes it on the next solution even
                            // when the wrapper turns out invalid.
                            ModelStore.Model.Data.Beams.Add(beam);
                            mExistData.Add(beam.ID);
                            TeklaBeamGoo objectWrapper = new TeklaBeamGoo(beam);
                            // Output 0 is set only for a valid wrapper, and the wrapped beam's ID
                            // is recorded as well.
                            if (objectWrapper.IsValid)
                            {
                                DA.SetData(0, objectWrapper);
                                mExistData.Add(objectWrapper.Value.ID);
                            }
                            // Planes from input 8 become the beam's fitting planes, and this
                            // happens after the beam has been added to the model and the output
                            // set.
                            if (polybeams.Count > 0)
                                beam.FittingPlanes.AddRange(polybeams);
                        }
                        else
                        {
                            // Reported when none of the curve branches produced a beam.
                            base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Unable to create beam - invalid curve");
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This fixed GUID identifies the component type in saved definitions, so changing it would
        /// stop existing files from finding this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{b6449b6f-a31b-4c25-9765-45dd7c60feb3}");

        /// <summary>
        /// Returns the component icon from the project resources.
        /// </summary>
        override protected System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource11; } }
    }
}
