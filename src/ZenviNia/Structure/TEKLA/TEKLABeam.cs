/*
 * Converts structural beams and columns between a Tekla Structures model, the active Rhino
 * document and an IFC database. Reading a Tekla part or beam resolves or registers its section,
 * takes the cardinal point, builds the axis scaled by 0.001, turns it into an arc when
 * USER_FIELD_1 asks for one, and stores start and end offsets. GetModelPart reverses this by
 * multiplying back by 1000, AddToDocument draws the axis and solid, and ToIfcBeam emits an IFC
 * beam. All three share mAxisCurve, localAxes, cardinalRef and propId. Tekla's current
 * transformation plane is global state that each Tekla step sets and then restores to global.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Ifc;
using ZenviNia.Structure.Elements;
using ZenviNia.Structure.Props;
using Rhino.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Arc = Rhino.Geometry.Arc;
using Line = Rhino.Geometry.Line;
using Plane = Rhino.Geometry.Plane;
using Point = Tekla.Structures.Geometry3d.Point;
using Brep = Rhino.Geometry.Brep;
namespace ZenviNia.Structure.TEKLA
{

    /// <summary>
    /// Structure beam or column
    /// </summary>
    public class TEKLABeam : TEKLAPart, IStructBeam
    {
        internal static string NickName = "Beam";
        public TEKLABeam()
        { }
        /// <summary>
        /// Builds from any IStructBeam through the base class; teklaType keeps its default.
        /// </summary>
        internal TEKLABeam(IStructBeam value) : base(value)
        {
            
        }
        /// <summary>
        /// The base copy handles TEKLAPart state; teklaType is declared in this class, so it is
        /// copied here.
        /// </summary>
        internal TEKLABeam(TEKLABeam value) : base((TEKLAPart)value)
        {
            teklaType = value.teklaType;
        }
        public TEKLABeam(int id) : base(id)
        { }
        /// <summary>
        /// Reads a generic Tekla part: finds or registers its section by profile string, then sets
        /// propId and cardinalRef from it.
        /// </summary>
        internal TEKLABeam(Tekla.Structures.Model.Part part, StructureModel sm, Model model) : base(part, model)
        {
            // The global plane is made current first so cs comes back in global coordinates; the
            // part's own plane is then made current for any later reads.
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
            CoordinateSystem cs = part.GetCoordinateSystem();
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane(cs));

            // A profile not yet known creates a TeklaProfile from the part's material, class,
            // finish and cast unit type, with the default cardinal point and an id from
            // NextFreeId(1), and adds it to the shared section list.
            StructPropSec ps = sm.Data.Sections.getByName(part.Profile.ProfileString);
            if (ps == null)
            {
                ps =new TeklaProfile(part.Profile.ProfileString, part.Material.MaterialString, part.Class, part.Finish,  TeklaType.BEAM, (CastUnitTypeEnum)part.CastUnitType, IfcCardinalPointReference.DEFAULT);
                ps.ID = sm.Data.Sections.NextFreeId(1);
                sm.Data.Sections.Add(ps);
            }
            if (ps != null)
            {
                propId = ps.ID;
                part.Select();
                // For sections not loaded from file, the cardinal point comes from part.Position
                // and is written into the shared section, so later beams using that section
                // inherit it; file sections keep their stored point.
                if (!ps.isFromFile)
                    cardinalRef = ps.insertPoint = GetCardinalPoint(part.Position);
                else
                    cardinalRef = ps.insertPoint;
            }
        }
        /// <summary>
        /// Runs the Part constructor first, so propId and cardinalRef are already set when the arc
        /// correction below reads them.
        /// </summary>
        internal TEKLABeam(Tekla.Structures.Model.Beam beam, StructureModel sm, Model model) : this((Tekla.Structures.Model.Part)beam, sm, model)
        {
            bool b = model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
            CoordinateSystem cs = beam.GetCoordinateSystem();
            // Both axes are unitized before building plLocal, and the Y axis direction is kept as
            // startOffset, the orientation later passed to IFC.
            Vector3d axisX = new Vector3d(cs.AxisX.X,cs.AxisX.Y, cs.AxisX.Z), axisY = new Vector3d(cs.AxisY.X, cs.AxisY.Y, cs.AxisY.Z);
            axisX.Unitize();axisY.Unitize();
            startOffset = axisY;
            Plane plLocal = new Plane(new Point3d(cs.Origin.X,cs.Origin.Y,cs.Origin.Z), axisX, axisY);
            // trLocal is applied to the points read while the beam's own plane is current; the
            // same transform, scaled by 0.001, is passed to getBolts.
            Transform trLocal = Transform.ChangeBasis(plLocal, Plane.WorldXY);

            b = model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(cs));
            beam.Select();
            Tekla.Structures.Geometry3d.Point tsp = beam.StartPoint, tep = beam.EndPoint;
            Point3d start = new Point3d(tsp.X, tsp.Y, tsp.Z), end = new Point3d(tep.X, tep.Y,tep.Z);
            start.Transform(trLocal); end.Transform(trLocal);
            // Axis points are scaled by 0.001; GetModelPart and the macro multiply by 1000 to go
            // back.
            mAxisCurve = new LineCurve(0.001 * start, 0.001 * end);
            string asUDA = "";
            beam.Select();
            // USER_FIELD_1 encodes an arc: it must be longer than 10 characters, the character at
            // index 9 picks the arc plane, and the text from index 10 is the radius. Values with
            // magnitude up to 1 are ignored, and larger ones are divided by 1000, so "…5000" gives
            // 5.0.
            if (beam.GetReportProperty("USER_FIELD_1", ref asUDA) && !string.IsNullOrEmpty(asUDA) && asUDA.Length > 10)
            {
                double rad = 0;
                // The arc plane origin is the scaled start point, so the chord runs from the
                // origin along plArc's X axis.
                Point3d pMid = 0.001 * start;
                if (Double.TryParse(asUDA.Substring(10), out rad))
                {
                    if (Math.Abs(rad) > 1)
                    {
                        rad /= 1000.0;
                        Plane plArc;
                        // A '1' puts the arc in the local X/Z plane; any other character puts it
                        // in the X/Y plane.
                        if (asUDA[9] == '1')
                        {
                            plArc = new Plane(pMid, plLocal.XAxis, plLocal.ZAxis);
                            // When the beam is not placed by its centre, the radius is corrected
                            // to the section centreline. In this plane, left cardinals move it by
                            // half the secondary depth toward zero and right cardinals move it
                            // away, for example rad 5 with depth 0.3 at TOPLEFT gives 4.85.
                            if (cardinalRef != IfcCardinalPointReference.MID)
                            {
                                StructPropSec ps = sm.Data.Sections[propId];
                                if (ps != null)
                                {
                                    double depth = ps.GetSecondaryDepth();
                                    if (cardinalRef == IfcCardinalPointReference.TOPLEFT || cardinalRef == IfcCardinalPointReference.MIDLEFT || cardinalRef == IfcCardinalPointReference.BOTLEFT)
                                        rad += (rad > 0 ? -0.5 : 0.5) * depth;
                                    else if (cardinalRef == IfcCardinalPointReference.TOPRIGHT || cardinalRef == IfcCardinalPointReference.MIDRIGHT || cardinalRef == IfcCardinalPointReference.BOTRIGHT)
                                        rad += (rad > 0 ? 0.5 : -0.5) * depth;
                                }
                            }
                        }
                        else
                        {
                            plArc = new Plane(pMid, plLocal.XAxis, plLocal.YAxis);
                            // In the X/Y plane the correction uses half of GetDepth for top and
                            // bottom cardinals, for example rad -5 with depth 0.4 at BOTMID gives
                            // -5.2.
                            if (cardinalRef != IfcCardinalPointReference.MID)
                            {
                                StructPropSec ps = sm.Data.Sections[propId];
                                if (ps != null)
                                {
                                    double width = ps.GetDepth();
                                    if (cardinalRef == IfcCardinalPointReference.TOPLEFT || cardinalRef == IfcCardinalPointReference.TOPMID || cardinalRef == IfcCardinalPointReference.TOPRIGHT)
                                        rad += (rad > 0 ? -0.5 : 0.5) * width;
                                    else if (cardinalRef == IfcCardinalPointReference.BOTLEFT || cardinalRef == IfcCardinalPointReference.BOTMID || cardinalRef == IfcCardinalPointReference.BOTRIGHT)
                                        rad += (rad > 0 ? 0.5 : -0.5) * width;
                                }
                            }
                        }
                        // This is half the chord, because the millimetre distance is divided by
                        // 2000 instead of 1000.
                        double chordLength = end.DistanceTo(start) / 2000.0;
                        // An arc exists only if the half chord is shorter than the radius;
                        // otherwise the straight axis is kept.
                        if (chordLength < Math.Abs(rad))
                        {
                            // The sagitta is r minus the square root of r² minus c², signed like
                            // the radius; with r 5 and half chord 3 it gives 1, so the mid point
                            // is (3, 1, 0) in plArc.
                            double dist = (rad > 0 ? 1 : -1) * (Math.Abs(rad) - Math.Sqrt(Math.Pow(rad, 2) - Math.Pow(chordLength, 2)));
                            Point3d pt = new Point3d(chordLength, dist, 0);
                            pt.Transform(Transform.ChangeBasis(plArc, Plane.WorldXY));
                            // Builds a three-point arc through start, sagitta point and end,
                            // replacing the straight axis.
                            mAxisCurve = new ArcCurve(new Arc(mAxisCurve.PointAtStart, pt, mAxisCurve.PointAtEnd));
                        }
                    }
                }
            }
            // Booleans and bolts are read while the beam's local plane is still current, which
            // matches the transform handed to getBolts.
            getBooleans(beam, sm, model);
            getBolts(beam, sm, model, Transform.Scale(Point3d.Origin, 0.001) * trLocal);
            // Offsets are read after the global plane is restored and are scaled by 0.001 like the
            // axis.
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane());
            beam.Select();
            Offset os = beam.StartPointOffset;
            Vector3d offsetStart = new Vector3d(0.001 * os.Dx, 0.001 * os.Dy, 0.001 * os.Dz);
            os = beam.EndPointOffset;
            Vector3d offsetEnd = new Vector3d(0.001 * os.Dx, 0.001 * os.Dy, 0.001 * os.Dz);
            // localAxes is set only when either offset is longer than 0.0001 after scaling;
            // smaller offsets leave it unchanged.
            if (offsetStart.Length > 0.0001 || offsetEnd.Length > 0.0001)
                localAxes = new Vector3d[] { offsetStart, offsetEnd };
        }
        /// <summary>
        /// Adds the axis curve to the Rhino document and returns its id through curveId, then adds
        /// a solid. A straight beam without booleans goes through AddExtrusion, whose id is
        /// returned directly. Booleans or a curved axis produce a brep that is processed, moved to
        /// CAD space and added. The method returns Guid.Empty when the section is missing or a
        /// curved brep fails.
        /// </summary>
        internal virtual Guid AddToDocument(ref Guid curveId)
        {
            Brep brep = null;
            Guid result = Guid.Empty;
            Rhino.DocObjects.ObjectAttributes attributes = CreateObjectAttributes(Name, MaterialString, ClassName);
            // The scaled tolerance is used for joining and processBrep, while CreateBrep receives
            // the unscaled document tolerance.
            double tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * SolviFen.SolviFen.mScaleFromCAD;
            // Works on a copy so mAxisCurve keeps model units while the copy moves into CAD space.
            Curve curve = mAxisCurve.DuplicateCurve();
            curve.Transform(SolviFen.SolviFen.mXformToCAD);
            curveId = Rhino.RhinoDoc.ActiveDoc.Objects.AddCurve(curve, attributes);
            StructPropSec ps = m_owner.Data.Sections[propId];
            if (ps != null)
            {
                // Missing or invalid offsets count as zero, so the solid follows the bare axis.
                Vector3d offsetStart = localAxes != null && localAxes[0].IsValid ? localAxes[0] : Vector3d.Zero;
                Vector3d offsetEnd = localAxes != null && localAxes[1].IsValid ? localAxes[1] : Vector3d.Zero;
                // The profile is oriented by a reference point one orientation-plane normal above
                // the offset start.
                Vector3d normal = OrientationPlane().ZAxis;
                if (mAxisCurve.IsLinear(0.001))
                {
                    if (!hasBooleans())
                        result = ps.AddExtrusion(new Line(mAxisCurve.PointAtStart + offsetStart, mAxisCurve.PointAtEnd + offsetEnd), mAxisCurve.PointAtStart + offsetStart + normal, 0, Guid.Empty, attributes, DepthPlaneOffset);
                    else
                        brep = ps.CreateBrep(new LineCurve(mAxisCurve.PointAtStart + offsetStart, mAxisCurve.PointAtEnd + offsetEnd), mAxisCurve.PointAtStart + offsetStart + normal, 0, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, DepthPlaneOffset, true);
                }
                else
                {
                    brep = ps.CreateBrep(mAxisCurve, mAxisCurve.PointAtStart + offsetStart + normal, 0, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, DepthPlaneOffset, true);
                    if (brep == null)
                        return Guid.Empty;
                    // Each face of the curved brep is duplicated and rejoined; the join result
                    // replaces the brep only if it yields exactly one piece.
                    List<Brep> faces = new List<Brep>(brep.Faces.Count);
                    for (int icounter = 0; icounter < brep.Faces.Count; icounter++)
                        faces.Add(brep.Faces[icounter].DuplicateFace(false));
                    Brep[] joined = Brep.JoinBreps(faces, tol);
                    if (joined != null && joined.Length == 1)
                        brep = joined[0];
                }
            }
            if (brep != null)
            {
                brep = processBrep(brep, tol, true);
                brep.Transform(SolviFen.SolviFen.mXformToCAD);
                return Rhino.RhinoDoc.ActiveDoc.Objects.AddBrep(brep, attributes);
            }
            return result;
        }
        
        /// <summary>
        /// Shared setup: teklaType and cardinalRef come from the section, and a valid orient is
        /// stored as startOffset.
        /// </summary>
        protected TEKLABeam(Guid guid, string name, StructPropSec ps, Vector3d orient, List<Plane> cutPlanes, List<TEKLAPart> cutParts, List<TEKLABoltGroup> boltGroups)
            : base(guid, name, ps, cutPlanes, cutParts, boltGroups)
        {
            teklaType = ps.teklaType;
            if (orient.IsValid)
            {
                Vector3d axis = orient;
                axis.Unitize();
                startOffset = orient;
            }
            cardinalRef = ps.insertPoint;
        }
        internal TEKLABeam(Guid guid, string name, Line l, StructPropSec ps, Vector3d orient, List<Plane> cutPlanes, List<TEKLAPart> cutParts, List<TEKLABoltGroup> boltGroups)
            : this(guid, name, ps, orient, cutPlanes, cutParts, boltGroups)
        {
            mAxisCurve = new LineCurve(l);
            // IsParallelTo returns nonzero for both parallel and antiparallel, so a vertical line
            // in either direction becomes a column.
            if ((l.To - l.From).IsParallelTo(Vector3d.ZAxis) != 0)
                teklaType = TeklaType.COLUMN;
        }
        internal TEKLABeam(Guid guid, string name, Arc a, int numSegments, StructPropSec ps, Vector3d orient, List<Plane> cutPlanes, List<TEKLAPart> cutParts, List<TEKLABoltGroup> boltGroups)
            : this(guid, name, ps, orient, cutPlanes, cutParts, boltGroups)
        {
            mAxisCurve = new ArcCurve(a);
            // At least 3 segments are kept, so 0 becomes 3; a nonzero value also marks the beam as
            // an arc in GetModelPart.
            arcSegments = Math.Max(3, numSegments);
        }
        static internal TEKLABeam FromId(int id)
        {
            return new TEKLABeam(id);
        }
        /// <summary>
        /// Creates or updates the Tekla beam and caches it in ModelPart, so later calls return it
        /// at once. The beam is placed in a work plane at its start point, with the start at the
        /// local origin and the end on the local X axis. Offsets and arc curvature are applied
        /// afterwards.
        /// </summary>
        internal override Part GetModelPart(GenerateOptions options)
        {
            // options.Tolerance serves as the minimum axis length, compared with the unscaled
            // curve; shorter beams are counted as skipped and not created.
            double scale = options.Tolerance;
            if (ModelPart != null)
                return ModelPart; 
            Point3d start = mAxisCurve.PointAtStart;
            start.Transform(TEKLAPart.CadScaleTransform);
            Point3d end = mAxisCurve.PointAtEnd;
            end.Transform(TEKLAPart.CadScaleTransform);
            if (mAxisCurve.GetLength() < scale)
            {
                StructureModel.SkippedCount++;
                return null;
            }
            Point tsPointStart = new Point(start.X, start.Y, start.Z);
            Plane pl = OrientationPlane();
            // For an arc, the plane's X axis is the chord from start to end, and Y is the
            // orientation normal crossed with the chord.
            if (arcSegments > 0)
            {
                Vector3d axis = end - start;
                pl = new Plane(pl.Origin, axis, Vector3d.CrossProduct(pl.ZAxis, axis));
            }
            if (!pl.IsValid)
            {
                valleBex.printMessage("oriention plane is invalid for " + ToString());
                return null;
            }
            Vector3d axisX = pl.XAxis * 1000, axisY = pl.YAxis * 1000;
            string str = "" + Guid;
            TransformationPlane tp = new TransformationPlane(tsPointStart, new Tekla.Structures.Geometry3d.Vector(axisX.X, axisX.Y, axisX.Z), new Tekla.Structures.Geometry3d.Vector(axisY.X, axisY.Y, axisY.Z));
            // The global plane is set before the local one; failures are only reported, and
            // creation continues.
            if (!options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane()))
                valleBex.printMessage("Failed to reset transform plane");
            if (!options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(tp))
                valleBex.printMessage("Failed to set transform plane to " + tsPointStart.ToString() + " with x axis: " + axisX.ToString() + " and yaxis: " + axisY.ToString());
            Beam beam = null;
            bool preExisting = false;
            // Existing beams are looked up by this object's Guid as text; one of a different type
            // is deleted and created again as a new beam.
            if (options.TeklaParts.Beams.TryGetValue(str, out beam))
            {
                preExisting = true;
                if (beam.Type != (Beam.BeamTypeEnum)teklaType)
                {
                    beam.Delete();
                    preExisting = false;
                    beam = new Beam((Beam.BeamTypeEnum)teklaType);
                }
                beam.Select();
            }
            else
                beam = new Beam((Beam.BeamTypeEnum)teklaType);
            bool modified = false;
            // In the local plane the start must be the origin and the end must lie at the
            // CAD-scaled length on X. For example, start (0,0,0) and end (3000,4000,0) give length
            // 5000 and end (5000,0,0). For arcs this is the chord.
            Point3d ptStart = new Point3d(beam.StartPoint.X, beam.StartPoint.Y, beam.StartPoint.Z);
            if (ptStart.DistanceTo(Point3d.Origin) > 0.0001)
            {
                beam.StartPoint = new Point(0, 0, 0);
                modified = true;
            }
            Point3d ptEnd = new Point3d(beam.EndPoint.X, beam.EndPoint.Y, beam.EndPoint.Z);
            double len = end.DistanceTo(start);
            if (ptEnd.DistanceTo(new Point3d(len, 0, 0)) > 0.0001)
            {
                beam.EndPoint = new Point(len, 0, 0);
                modified = true;
            }
            if (getPosition() != beam.Position)
            {
                beam.Position = getPosition();
                modified = true;
            }
            // An existing beam is modified only if geometry or position changed; a new beam is
            // inserted below instead.
            if (preExisting && modified)
                beam.Modify();
            setPartAttributes(beam);
            beam.DeformingData = deformingData != null ? deformingData : new DeformingData();
            if (!preExisting)
            {
                if (!beam.Insert())
                {
                    StructureModel.SkippedCount++;
                    // Nothing is cached on failure, so a later call tries again.
                    valleBex.printMessage("Failed to generate Tekla Model Object of type: Beam. Input Guid: " + Name);
                    // Back to the global plane, so later parts are not placed in this beam's plane.
                    options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
                    return null;
                }
                // Only new beams get TS_UNIQUE_ID, and only when the Guid is set.
                if (Guid != Guid.Empty)
                    beam.SetUserProperty("TS_UNIQUE_ID", Guid.ToString());
            }
            // ModelPart is cached before booleans and the macro run, so a failure there does not
            // cause a second insert.
            ModelPart = beam;
            ApplyPhaseAndProperties(beam, options);
            InsertBooleans(beam, options);
            // Curvature is applied by a UI macro acting on the current selection, so the beam is
            // selected first, and the macro runs only if the selection is not empty.
            ArcCurve arc = mAxisCurve as ArcCurve;
            if (arc != null)
            {
                Tekla.Structures.Model.UI.ModelObjectSelector selector = new Tekla.Structures.Model.UI.ModelObjectSelector();
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                list.Add(beam);
                selector.Select(list);
                if (selector.GetSelectedObjects().GetSize() > 0)
                {
                    // This holds the radius multiplied by 1000, back in Tekla units.
                    double deg = arc.Radius * 1000;
                    // "Up" is chosen when the arc plane's normal is not within one degree of
                    // parallel to the placement plane's Y axis; otherwise "Cover".
                    string side = arc.Arc.Plane.Normal.IsParallelTo(pl.YAxis, Math.PI / 180) == 0 ? "Up" : "Cover";
                    new TeklaMacroBuilder.MacroBuilder()
                    .Callback("acmdEditCutBoundaryLocation", "", "main_frame")
                    .TabChange("3_Normal_Tabpage_4", "4_Cut_Boundary_location_tabpage", "Cut_Boundary_location_tabpage")
                    .ValueChange("3_Normal_Tabpage_4", "Rad_txt", deg.ToString())
                    .ValueChange("3_Normal_Tabpage_4", "Normalcomp_cb", side)
                    .ValueChange("3_Normal_Tabpage_4", "Significantpoints_txt", arcSegments.ToString())
                    .PushButton("SelectATransformationPoint_but", "3_Normal_Tabpage_4")
                    .PushButton("ok_button", "3_Normal_Tabpage_4")
                    .Run();
                }
            }
            // The global plane is restored before offsets, so they are set with no local plane
            // active.
            if (!options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane()))
                valleBex.printMessage("Failed to reset transform plane");
            // Offsets are applied only if at least one is valid and nonzero. For columns the Z
            // component becomes the axial Dx, X becomes DepthOffset and Y becomes PlaneOffset, so
            // (0.1, 0, 0.05) gives Dx 50 and DepthOffset 100. Beams take the full vector times
            // 1000.
            if (localAxes != null && ((localAxes[0].IsValid && !localAxes[0].IsZero) || (localAxes[1].IsValid && !localAxes[1].IsZero)))
            {
                beam.Select();
                Vector3d os = localAxes[0];
                if (os.IsValid)
                {
                    if (beam.Type == Beam.BeamTypeEnum.COLUMN)
                    {
                        beam.StartPointOffset = new Offset() { Dx = 1000 * os.Z };
                        beam.Position.DepthOffset = 1000 * os.X;
                        beam.Position.PlaneOffset = 1000 * os.Y;
                    }
                    else
                        beam.StartPointOffset = new Offset() { Dx = 1000 * os.X, Dy = 1000 * os.Y, Dz = 1000 * os.Z };
                }
                os = localAxes[1];
                if (os.IsValid)
                {
                    if (beam.Type == Beam.BeamTypeEnum.COLUMN)
                    {
                        beam.EndPointOffset = new Offset() { Dx = 1000 * os.Z };
                        beam.Position.DepthOffset = 1000 * os.X;
                        beam.Position.PlaneOffset = 1000 * os.Y;
                    }
                    else
                        beam.EndPointOffset = new Offset() { Dx = 1000 * os.X, Dy = 1000 * os.Y, Dz = 1000 * os.Z };
                }
                if(!beam.Modify())
                    valleBex.printMessage("Failed to modify beam");
            }
            else
            {
                // Without offsets both are cleared, but only an existing beam is sent back through
                // Modify.
                beam.Select();
                beam.StartPointOffset = new Offset();
                beam.EndPointOffset = new Offset();
                if (preExisting && !beam.Modify())
                    valleBex.printMessage("Failed to modify beam");
            }
            StructureModel.BeamsCreated++;
            return beam;
        }
        /// <summary>
        /// Builds the IFC beam once and caches it in BuiltElement. With propId 0, it reuses a
        /// section matching name and material ignoring case, plus class, finish and insert point,
        /// or registers a new TeklaProfile. Arcs become standard-case beams, straight axes become
        /// standard-case beams with the offsets added, and other curves become general beams with
        /// converted geometry.
        /// </summary>
        internal IfcBeam ToIfcBeam(IfcProduct host, FactoryIfc factory)
        {
            if (BuiltElement != null)
                return BuiltElement as IfcBeam;
            StructPropSec ps = null;
            DatabaseIfc db = host.Database;
            if (propId == 0)
            {
                foreach (StructPropSec p in db.mSections)
                    if (string.Compare(p.Name, ProfileString, true) == 0 && string.Compare(MaterialString, p.mMaterial, true) == 0 && p.mClass == ClassName && p.mFinish == Finish && p.insertPoint == cardinalRef)
                    {
                        ps = p;
                        break;
                    }
                if (ps == null)
                {
                    ps = new TeklaProfile(ProfileString, MaterialString, ClassName, Finish, teklaType,  CastUnitTypeEnum.CAST_IN_PLACE, cardinalRef);
                    int id = m_owner.Data.Sections.NextFreeId(1);
                    ps.ID = id;
                    m_owner.Data.Sections.Add(ps);
                }
            }
            else
                ps = db.mSections[propId];
            IfcBeamType ifcType = factory.GetOrCreateBeamType(ps);
            if (ps != null)
            {
                IfcProduct owner = AssemblyLink != null ? AssemblyLink.IfcAssembly : host;
                double tol = db.Tolerance;
                Rhino.Geometry.Arc a = new Rhino.Geometry.Arc();
                IfcBeam ifcBeam = null;
                IfcCardinalPointReference refLevel = cardinalRef;
                Curve axis = mAxisCurve.DuplicateCurve();
                // Channel sections get a reversed axis; only the copy is reversed, so mAxisCurve
                // keeps its direction.
                if (ps.baseProperties is StructChannelProperties)
                    axis.Reverse();
                // Arcs are tested before lines, so a curve that passes as an arc within tolerance
                // is exported as an arc.
                if (axis.TryGetArc(out a, tol))
                    ifcBeam = new IfcBeamStandardCase(owner, ifcType, a, startOffset, refLevel, CutPlanes, new List<int>());
                else if (axis.IsLinear(tol))
                {
                    Vector3d os = Vector3d.Zero, oe = Vector3d.Zero;
                    if (localAxes != null)
                    {
                        if (localAxes[0].IsValid)
                            os = localAxes[0];
                        if (localAxes[1].IsValid)
                            oe = localAxes[1];
                    }
                    ifcBeam = new IfcBeamStandardCase(owner, ifcType, new Line(axis.PointAtStart + os, axis.PointAtEnd + oe), startOffset, refLevel, CutPlanes, new List<int>());
                }
                else
                {
                    IfcRepresentationItem.ConvertCurveOptions cco = new IfcRepresentationItem.ConvertCurveOptions(owner.Database);
                    ifcBeam = new IfcBeam(owner, ifcType, axis, startOffset, refLevel, CutPlanes, cco, new List<int>());
                }
                if(ifcBeam != null)
                    AddIfcOpenings(host, ifcBeam, factory);
                // An unset Guid leaves the IFC element's own Guid in place.
                if (Guid != Guid.Empty)
                    ifcBeam.Guid = Guid;
                ifcBeam.Name = Name;
                BuiltElement = ifcBeam;
                return ifcBeam;
            }
            return null;
        }
        /// <summary>
        /// Maps the cardinal point to a Tekla Position: bottom points give FRONT depth, top points
        /// give BEHIND, and left or right set the plane. Centre and any unlisted value keep
        /// MIDDLE/MIDDLE, and rotation is always TOP.
        /// </summary>
        protected Tekla.Structures.Model.Position getPosition()
        {
            Tekla.Structures.Model.Position pos = new Tekla.Structures.Model.Position();
            pos.Depth = Tekla.Structures.Model.Position.DepthEnum.MIDDLE;
            pos.Plane = Tekla.Structures.Model.Position.PlaneEnum.MIDDLE;
            switch (cardinalRef)
            {
                case IfcCardinalPointReference.BOTLEFT:
                    pos.Depth = Tekla.Structures.Model.Position.DepthEnum.FRONT;
                    pos.Plane = Tekla.Structures.Model.Position.PlaneEnum.LEFT;
                    break;
                case IfcCardinalPointReference.BOTMID:
                    pos.Depth = Tekla.Structures.Model.Position.DepthEnum.FRONT;
                    break;
                case IfcCardinalPointReference.BOTRIGHT:
                    pos.Depth = Tekla.Structures.Model.Position.DepthEnum.FRONT;
                    pos.Plane = Tekla.Structures.Model.Position.PlaneEnum.RIGHT;
                    break;
                case IfcCardinalPointReference.MIDLEFT:
                    pos.Plane = Tekla.Structures.Model.Position.PlaneEnum.LEFT;
                    break;
                case IfcCardinalPointReference.MIDRIGHT:
                    pos.Plane = Tekla.Structures.Model.Position.PlaneEnum.RIGHT;
                    break;
                case IfcCardinalPointReference.TOPLEFT:
                    pos.Depth = Tekla.Structures.Model.Position.DepthEnum.BEHIND;
                    pos.Plane = Tekla.Structures.Model.Position.PlaneEnum.LEFT;
                    break;
                case IfcCardinalPointReference.TOPMID:
                    pos.Depth = Tekla.Structures.Model.Position.DepthEnum.BEHIND;
                    break;
                case IfcCardinalPointReference.TOPRIGHT:
                    pos.Depth = Tekla.Structures.Model.Position.DepthEnum.BEHIND;
                    pos.Plane = Tekla.Structures.Model.Position.PlaneEnum.RIGHT;
                    break;
            }
            pos.Rotation = Tekla.Structures.Model.Position.RotationEnum.TOP;

            return pos;
        }
        public override string ToString()
        {
            return "Beam: " + Name + ", start=" + mAxisCurve.PointAtStart.ToString() + ", end=" + mAxisCurve.PointAtEnd.ToString() + ", name=" + ProfileString + ", mat=" + ClassName;
        }
        protected override string GetTypeName()
        {
            return "BEAM";
        }
        /// <summary>
        /// Cast directly to Beam.BeamTypeEnum in GetModelPart, so its numeric value decides the
        /// Tekla beam type.
        /// </summary>
        internal TeklaType teklaType;
        internal double extraDistance;
        /// <summary>
        /// Zero for straight beams; the arc constructor sets it to 3 or more.
        /// </summary>
        private int arcSegments = 0;
        /// <summary>
        /// Null falls back to a fresh DeformingData when the beam is generated.
        /// </summary>
        internal DeformingData deformingData = null;
        internal bool isEnabled2 = true;
        internal Vector3d orientationHint = Vector3d.Unset;
        /// <summary>
        /// GetModelPart casts these members to Beam.BeamTypeEnum by number, so their order has to
        /// line up with that enum.
        /// </summary>
        public enum TeklaType { BEAM, PANEL, STRIP_FOOTING, PAD_FOOTING, COLUMN };
    }
}
