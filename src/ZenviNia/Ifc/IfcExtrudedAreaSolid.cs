/*
 * Represents an IFC solid made by sweeping a profile along a direction for a given depth, and
 * converts it to and from other forms. The instance members read and write the direction and depth
 * after the base class's fields, in JSON, STEP and XML. They also derive lines, planes and
 * bounding boxes from the placement transform, the direction and the depth, and turn the solid
 * into a model plate whose voids become boolean cuts. The static builders work the other way: they
 * fit a closed planar curve, a set of curves or an Extrusion to a profile, a placement and a
 * direction. Each builder appends the StepId of every entity it creates to a list supplied by the
 * caller.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml;

using System.Xml.Linq;
using Rhino.Geometry;
using ZenviNia.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    [Serializable]
    public class IfcExtrudedAreaSolid : IfcSweptAreaSolid
    {
        #region Fields
        /// <summary>
        /// Direction of the sweep. Geometry code multiplies it by mDepth to get the extrusion
        /// vector, so its length scales every derived line and box.
        /// </summary>
        private IfcDirection mExtrudedDirection;
        private double mDepth = 0;
        #endregion

        #region Properties
        /// <summary>
        /// Assigning through the property adds this solid to the direction's mUsers; DisposeWorker
        /// removes it again. A null value is stored without any registration.
        /// </summary>
        public IfcDirection ExtrudedDirection { get { return mExtrudedDirection; } set { mExtrudedDirection = value; if (mExtrudedDirection != null) mExtrudedDirection.mUsers.Add(this); } }
        public double Depth { get { return mDepth; } set { mDepth = value; } }
        #endregion

        #region Constructors
        internal IfcExtrudedAreaSolid() : base() { }
        /// <summary>
        /// Duplicating constructor: the direction is copied into the target database through its
        /// factory, and the depth is copied as a plain value.
        /// </summary>
        internal IfcExtrudedAreaSolid(DatabaseIfc db, IfcExtrudedAreaSolid s, DuplicateOptions options) : base(db, s, options) { ExtrudedDirection = db.Factory.Duplicate(s.ExtrudedDirection, options) as IfcDirection; mDepth = s.mDepth; }
        /// <summary>
        /// With no direction given, the sweep runs along the factory's shared Z axis direction.
        /// </summary>
        public IfcExtrudedAreaSolid(IfcProfileDef prof, double depth) : base(prof) { ExtrudedDirection = Database.Factory.ZAxis; mDepth = depth; }
        public IfcExtrudedAreaSolid(IfcProfileDef prof, IfcDirection dir, double depth) : base(prof) { mExtrudedDirection = dir; mDepth = depth; }
        public IfcExtrudedAreaSolid(IfcProfileDef prof, IfcAxis2Placement3D position, double depth) : base(prof, position) { ExtrudedDirection = Database.Factory.ZAxis; mDepth = depth; }
        /// <summary>
        /// A null dir leaves the direction field at its default of null.
        /// </summary>
        public IfcExtrudedAreaSolid(IfcProfileDef prof, IfcAxis2Placement3D position, IfcDirection dir, double depth) : base(prof, position) { if (dir != null) mExtrudedDirection = dir; mDepth = depth; }
        internal override void ReadJsonFields(JObject obj)
        {
            base.ReadJsonFields(obj);
            // The direction is replaced only when the key holds a JSON object. The depth is read
            // whether or not its key is present.
            if (obj[StringResources.LookupString(92520)] is JObject jExtrudedDirection)
                ExtrudedDirection = Database.ParseJsonObject<IfcDirection>(jExtrudedDirection);
            mDepth = extractDouble(obj[StringResources.LookupString(92446)]);
        }
        protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            // The direction is written as nested JSON through its own getJson, with this solid
            // passed as the host.
            obj[StringResources.LookupString(92418)] = ExtrudedDirection.getJson(this, options);
            obj[StringResources.LookupString(92449)] = mDepth;
        }
        /// <summary>
        /// The direction reference and the depth are appended after the base attributes. ParseSTEP
        /// reads them back in the same order, so the two methods must change together.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        { return base.BuildStringSTEP(release) + StringResources.LookupString(92884) + mExtrudedDirection.StepId + StringResources.LookupString(92873) + formatDouble(mDepth); }
        internal override void ParseSTEP(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.ParseSTEP(str, ref pos, release, len, dictionary);
            // The link must name an entity already in the dictionary. An entity of another type
            // becomes null through the as cast.
            ExtrudedDirection = dictionary[ParserSTEP.StripLink(str,ref pos,len)] as IfcDirection;
            mDepth = ParserSTEP.StripDouble(str, ref pos, len);
        }
        internal override void ReadXmlFields(XmlElement node)
        {
            base.ReadXmlFields(node);
            // Child element names are matched case-insensitively. A depth given as an attribute is
            // checked after the loop, so it overrides a depth given as a child element.
            foreach (XmlNode xmlNode in node.ChildNodes)
            {
                string str = xmlNode.Name;
                if (string.Compare(str, StringResources.LookupString(93088),true) == 0)
                    ExtrudedDirection = Database.ParseXml<IfcDirection>(xmlNode as XmlElement);
                else if (string.Compare(str, StringResources.LookupString(91577), true) == 0)
                    mDepth = Double.Parse(xmlNode.InnerText);
            }
            if (node.HasAttribute(StringResources.LookupString(91577)))
                mDepth = Double.Parse(node.Attributes[StringResources.LookupString(91577)].Value);
        }
        internal override void WriteXmlFields(XmlElement node, BaseClassIfc host, Dictionary<string, XmlElement> dict)
        {
            base.WriteXmlFields(node, host, dict);
            node.AppendChild(ExtrudedDirection.GetXml(node.OwnerDocument, StringResources.LookupString(91468), this, dict));
            // The depth is written with ToString using the current culture. ReadXmlFields parses
            // it with Double.Parse, which also uses the current culture.
            node.SetAttribute(StringResources.LookupString(91506), mDepth.ToString());
        }
        #endregion

        #region Methods
        /// <summary>
        /// Tapered solids are handed to their own conversion. Otherwise the profile curve is placed
        /// and then shifted to mid-depth, because the plate is built with DepthEnum.MIDDLE. Each
        /// void of a profile with voids becomes a second plate, which is attached to the main part
        /// as a boolean cut. Returns null when the outer curve cannot be turned into a plate.
        /// </summary>
        internal Tekla.Structures.Model.Part ToTeklaPart(Guid guid, string guidstr, Structure.Props.Struct2DProp prop2d, List<Plane> alignments, Transform t, Structure.TEKLA.TEKLAPart.GenerateOptions options)
        {
            if (this is IfcExtrudedAreaSolidTapered)
                return (this as IfcExtrudedAreaSolidTapered).ToTeklaTaperedPart(guid, guidstr, t, options);

            IfcProfileDef prof = SweptArea;
            // The database tolerance is used when a database is present, and the options tolerance
            // otherwise.
            double tol = Database == null ? options.Tolerance : Database.Tolerance;
            // The plate thickness passed to FindOrAddProp2D is the depth in millimetres, truncated
            // to an int. For example, a depth of 0.25 with ScaleSI 1 gives 250.
            Structure.Props.Struct2DProp prop = prop2d ?? options.AnalysisModel.Data.FindOrAddProp2D((int)(Depth * Database.ScaleSI * 1000), StringResources.LookupString(91403), StringResources.LookupString(92048), "", false);
            Curve crv = prof.ProfileCurve(true, tol);
            // t is applied after the placement, so the profile is first put into the solid's
            // position and then moved by the caller's transform.
            Transform tran = t * PlacementTransform();
            crv.Transform(tran);
            LineCurve axis = GetCurve(t, tol) as LineCurve;
            // Half of the placed extrusion axis. For example, an axis from (0,0,0) to (0,0,0.3)
            // gives a move of (0,0,0.15), which puts the profile in the middle of the solid.
            Vector3d move = 0.5 * (axis.PointAtEnd - axis.PointAtStart);
            crv.Transform(Transform.Translation(move));
            ContourPlatePart bp = CreateContourPlatePart(guid, guidstr, crv, prop, alignments, options.Tolerance);
            if (bp != null)
            {
                bp.Guid = guid;
                Tekla.Structures.Model.Part fPart = bp.GetModelPart(options);
                // Void curves get exactly the same placement and half-depth shift as the outer
                // curve, so the cuts line up with the plate.
                if (prof is IfcArbitraryProfileDefWithVoids wv)
                {
                    Structure.Props.Struct2DProp prop2Voids = options.AnalysisModel.Data.FindOrAddProp2D((int)(Depth * Database.ScaleSI * 1000), StringResources.LookupString(90335), StringResources.LookupString(90335), "", false);
                    foreach (var a in wv.InnerCurves)
                    {
                        crv = a.Curve();
                        crv.Transform(tran);
                        crv.Transform(Transform.Translation(move));
                        bp = CreateContourPlatePart(Guid.NewGuid(), guidstr, crv, prop2Voids, new List<Plane>(), options.Tolerance);
                        // A void curve that cannot be fitted to a plate is skipped, and the
                        // remaining voids are still processed.
                        if (bp == null)
                            continue;
                        Tekla.Structures.Model.BooleanPart bpVoid = new Tekla.Structures.Model.BooleanPart();
                        bpVoid.Father = fPart;
                        Tekla.Structures.Model.Part vPart = bp.GetModelPart(options);
                        bpVoid.SetOperativePart(vPart);
                        bpVoid.Type = Tekla.Structures.Model.BooleanPart.BooleanTypeEnum.BOOLEAN_CUT;
                        // After a successful Insert, the operative void part is deleted and only
                        // the cut remains. After a failed Insert, the void part is kept and a
                        // message is printed.
                        if(!bpVoid.Insert())
                            valleBex.printMessage(StringResources.LookupString(90304) + ToString());
                        else
                            vPart.Delete();
                    }
                }
                return fPart;
            }
            return null;
        }
        /// <summary>
        /// Tries the curve shapes in a fixed order: a PolyCurve directly, then a circle within tol,
        /// then a polyline. Any other curve yields null.
        /// </summary>
        private ContourPlatePart CreateContourPlatePart(Guid guid, string guidstr, Curve crv, Structure.Props.Struct2DProp prop, List<Plane> alignments, double tol)
        {
            ContourPlatePart bp = null;
            if (crv is PolyCurve pc)
                bp = new ContourPlatePart(guid, guidstr, prop, pc, Structure.TEKLA.DepthEnum.MIDDLE, alignments);
            else
            {
                Circle cc = new Circle();
                if (crv.TryGetCircle(out cc, tol))
                    bp = new ContourPlatePart(guid, guidstr, prop, cc, Structure.TEKLA.DepthEnum.MIDDLE, alignments);
                else
                {
                    Polyline c = new Polyline();
                    if (crv.TryGetPolyline(out c))
                        bp = new ContourPlatePart(guid, guidstr, prop, new PolylineCurve(c), Structure.TEKLA.DepthEnum.MIDDLE, alignments);
                }
            }
            return bp;
        }
        /// <summary>
        /// Returns false for null or for any other type. The depths must agree within the database
        /// tolerance, and the directions within the given tolerance, before the base comparison
        /// runs.
        /// </summary>
        internal override bool IsEquivalent(BaseClassIfc item, double tolerance)
        {
            IfcExtrudedAreaSolid solid = item as IfcExtrudedAreaSolid;
            if (solid == null)
                return false;
            if (Math.Abs(mDepth - solid.mDepth) > Database.Tolerance)
                return false;
            if (ExtrudedDirection.IsEquivalent(solid.ExtrudedDirection, tolerance))
                return base.IsEquivalent(item, tolerance);
            return false;
        }
        /// <summary>
        /// Returns null for a non-extrusion, a tapered one or, with a positive length as the angle
        /// tolerance, one that is not vertical; otherwise the same instance, not a
        /// copy.
        /// </summary>
        internal static IfcExtrudedAreaSolid AsVerticalExtrusion(IfcBooleanOperand opA, double length)
        {
            IfcExtrudedAreaSolid eas = opA as IfcExtrudedAreaSolid;
            if (eas == null || eas is IfcExtrudedAreaSolidTapered)
                return null;
            // length is used as the angle tolerance of IsParallelTo. Only a result of 0 (not
            // parallel) rejects the solid, so a direction pointing straight down is accepted. A
            // length of zero or less skips the test.
            if (length > 0 && eas.ExtrudedDirection.Vector3d.IsParallelTo(Vector3d.ZAxis, length) == 0)
                return null;
            return eas;
        }
        /// <summary>
        /// Records this solid's StepId in setDirectioIds and then uses the factory's Z axis
        /// direction.
        /// </summary>
        internal IfcExtrudedAreaSolid(IfcProfileDef profile, IfcAxis2Placement3D position, double depth, List<int> setDirectioIds) : base(profile, position) { setDirectioIds.Add(this.StepId); ExtrudedDirection = Database.Factory.ZAxis; mDepth = depth; }
        protected override bool DisposeWorker(bool children)
        {
            // The solid is always removed from the direction's users. The direction itself is
            // disposed only when children are disposed as well.
            if (ExtrudedDirection is IfcDirection id)
            {
                id.mUsers.Remove(this);
                if(children)
                    id.Dispose(true);
            }
            return base.DisposeWorker(children);
        }
        public override void roundDimensions(int digits)
        {
            base.roundDimensions(digits);
            mDepth = Math.Round(mDepth, digits);
            IfcAxis2Placement3D a3 = Position;
            
            if (a3 != null)
            {
                // The nudge applied to the placement directions is ten to the power -(digits+1),
                // divided by the depth. For example, digits 3 and depth 2 give 0.0001 / 2 =
                // 0.00005.
                double powerLarge = Math.Pow(10, -(digits + 1)) / mDepth;
                if (a3.RefDirection != null)
                    a3.RefDirection.move(powerLarge);
                IfcDirection id = a3.Axis;
                if (id != null)
                    id.move(powerLarge);
            }
        }
        internal override int IdDirection()
        {
            // Uses the extrusion direction's StepId when one is set, and otherwise falls back to
            // the base result.
            IfcRepresentationItem ri = mExtrudedDirection;
            if (ri != null)
                return ri.StepId;
            return base.IdDirection();
        }
        /// <summary>
        /// The local extrusion runs from the origin to the extrusion vector and is then placed. For
        /// example, direction (0,0,1) with depth 3 gives the line (0,0,0)–(0,0,3) before the
        /// placement transform.
        /// </summary>
        internal Line ExtrusionLine
        {
            get
            {
                Point3d start = Point3d.Origin;
                Vector3d v = ExtrusionVector;
                Point3d end = new Point3d(v.X, v.Y, v.Z);
                Transform tran = PlacementTransform();
                start.Transform(tran);
                end.Transform(tran);
                return new Line(start, end);
            }
        }
        /// <summary>
        /// The direction's vector scaled by the depth. It needs a non-null direction.
        /// </summary>
        internal Vector3d ExtrusionVector { get { return ExtrudedDirection.Vector3d * mDepth; } }
        internal override Plane GetPlane(Transform t, double tol)
        {
            // World XY is moved by the placement first and by t second, matching the order used in
            // GetCurve and ToTeklaPart.
            Plane plane = Plane.WorldXY;
            plane.Transform(PlacementTransform());
            plane.Transform(t);
            return plane;
        }
        /// <summary>
        /// The profile's box is taken in placed coordinates. A copy of each corner, shifted by the
        /// placed extrusion vector, is then added to it. Because the vector is the difference of
        /// two transformed points, the placement's translation cancels and only its rotation acts
        /// on it. An invalid profile box gives BoundingBox.Empty.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate, double tol)
        {
            Transform tran = PlacementTransform();
            BoundingBox bb = SweptArea.GetBoundingBox(accurate, tran, tol);
            if (!bb.IsValid)
                return BoundingBox.Empty;
            Line line = new Line(Point3d.Origin, Point3d.Origin + ExtrudedDirection.Vector3d * mDepth);
            line.Transform(tran);
            Vector3d v = line.To - line.From;
            Point3d[] corners = bb.GetCorners();
            foreach (Point3d corner in corners)
                bb.Union(corner + v);
            return bb;
        }
        /// <summary>
        /// The profile box is measured in plane coordinates. Only the placed end point of the
        /// extrusion axis is added to it, and only when it can be remapped to plane space.
        /// </summary>
        public override BoundingBox GetBoundingBox(Plane plane, bool accurate, double tol)
        {
            Transform tran = PlacementTransform();
            BoundingBox bb = SweptArea.GetBoundingBox(plane, tran, tol);
            Point3d end = Point3d.Origin + ExtrudedDirection.Vector3d * mDepth;
            Point3d local = Point3d.Unset;
            end.Transform(tran);
            if (plane.RemapToPlaneSpace(end, out local))
                bb.Union(local);
            return bb;
        }
        /// <summary>
        /// The profile box is extended by the placed axis end, and the whole box is then
        /// transformed by t.
        /// </summary>
        internal override BoundingBox GetTransformedBoundingBox(Transform t, double tol)
        {
            Transform tran = PlacementTransform();
            BoundingBox bb = SweptArea.GetBoundingBox(false, tran, tol);
            Point3d end = Point3d.Origin + mDepth * ExtrudedDirection.Vector3d;
            end.Transform(tran);
            bb.Union(end);
            bb.Transform(t);
            return bb;
        }
        internal override Curve GetCurve(Transform t, double tol)
        {
            // ExtrusionLine is a copy, so transforming it leaves the solid unchanged.
            Line line = ExtrusionLine;
            line.Transform(t);
            return new LineCurve(line.From, line.To);
        }
        #endregion

        #region Static
        /// <summary>
        /// The Z direction is found or created in the profile's own database, and its id goes into
        /// ints.
        /// </summary>
        internal IfcExtrudedAreaSolid(IfcProfileDef profile, Plane position, double depth, List<int> ints) : this(profile, position, IfcDirection.FindOrCreate(profile.Database, Vector3d.ZAxis, ints), depth, ints) { }
        internal IfcExtrudedAreaSolid(IfcProfileDef profile, Rhino.Geometry.Plane position, IfcDirection dir, double depth, List<int> setDirectioIds)
            : base(profile, position, setDirectioIds) { mExtrudedDirection = dir; mDepth = depth; }
        /// <summary>
        /// The solid is centred on the curve's plane. The copied curve is moved back by half the
        /// size along the unit normal and then extruded by the full size. For example, extrSize 0.2
        /// spans from -0.1 to +0.1 about the plane. A curve without a valid plane prints a message
        /// and returns null.
        /// </summary>
        internal static IfcExtrudedAreaSolid CreateFromCurve(DatabaseIfc m, Rhino.Geometry.Curve c,  double extrSize, List<int> list, double tol)
        {
            Plane p = CurveConverter.GetCurvePlane(c, tol);
            if (p.IsValid)
            {
                Curve co = c.DuplicateCurve();
                Vector3d v = p.ZAxis;
                v.Unitize();
                co.Translate(-v * extrSize / 2);
                return CreateFromProfileCurve(m, co, v * extrSize, "", list, tol);
            }
            else
                valleBex.printMessage(StringResources.LookupString(90246));
            return null;
        }
        /// <summary>
        /// Closes the curve and finds its plane. A planar quadrilateral with right-angled corners
        /// becomes a rectangle profile. Other curves become a circle profile or an arbitrary closed
        /// profile, once they are expressed in a local frame. The direction is rewritten in that
        /// frame, and its original length becomes the depth.
        /// </summary>
        internal static IfcExtrudedAreaSolid CreateFromProfileCurve(DatabaseIfc db, Rhino.Geometry.Curve crv,  Vector3d dir, string name, List<int> list, double tol)
        {
            Curve cCrv = crv.DuplicateCurve();
            // A curve whose ends meet within tol is closed. Any other open curve gives null.
            if (!cCrv.IsClosed)
            {
                if (cCrv.IsClosable(tol))
                    cCrv.MakeClosed(tol);
                else
                    return null;
            }

            Plane plnPrfl = CurveConverter.GetCurvePlane(cCrv, tol);
            if (!plnPrfl.IsValid)
            {
                // When no plane can be found, a 4-point closed polyline (a triangle) still gives a
                // plane through its first three points. Any other shape gives null.
                Polyline poly = new Polyline();
                if (cCrv.TryGetPolyline(out poly))
                {
                    if (poly.Count == 4)
                        plnPrfl = new Plane(poly[0], poly[1], poly[2]);
                    else
                        return null;
                }
                else
                    return null;
            }
            // Negating Y reverses the plane normal. This keeps the normal within 90 degrees of
            // dir, so the extrusion leaves the profile on its positive side.
            if (BasicOpenNurbs.calcAngleBetweenVectors(plnPrfl.ZAxis, dir) > 0.5 * Math.PI)
                plnPrfl = new Plane(plnPrfl.Origin, plnPrfl.XAxis, -plnPrfl.YAxis);
            Polyline polyline = new Polyline();
            IfcProfileDef profile = null;
            IfcAxis2Placement3D axis2PLcmnt3D = null;
            // Five points in a closed polyline mean four corners. The centre is their average. The
            // plane's X axis follows the first edge and its Y axis follows the last edge.
            if (cCrv.TryGetPolyline(out polyline) && polyline.Count == 5)
            {
                Point3d ccord1 = polyline[0];
                Point3d ccord2 = polyline[1];
                Point3d ccord3 = polyline[2];
                Point3d ccord4 = polyline[3];

                Point3d cen = new Point3d((ccord1.X + ccord2.X + ccord3.X + ccord4.X) * 0.25, (ccord1.Y + ccord2.Y + ccord3.Y + ccord4.Y) * 0.25, (ccord1.Z + ccord2.Z + ccord3.Z + ccord4.Z) * 0.25);
                Plane crvPlane = new Plane(cen, ccord2 - ccord1, ccord4 - ccord1);

                if (BasicOpenNurbs.calcAngleBetweenVectors(crvPlane.ZAxis, dir) > 0.5 * Math.PI)
                    plnPrfl = new Plane(crvPlane.Origin, crvPlane.XAxis, -crvPlane.YAxis);
                else
                    plnPrfl = crvPlane;
                Point3d projected = plnPrfl.ClosestPoint(ccord3);

                // The third corner must lie on the plane built from the other three, within tol;
                // otherwise no rectangle is tried.
                if (projected.DistanceTo(ccord3) < tol)
                {
                    Transform lcsRotation = Transform.ChangeBasis(Plane.WorldXY, plnPrfl);
                    ccord1.Transform(lcsRotation);
                    ccord2.Transform(lcsRotation);
                    ccord3.Transform(lcsRotation);
                    ccord4.Transform(lcsRotation);

                    // In local coordinates, a rectangle has corners 1 and 4 at the same X, 2 and 3
                    // at the same X, 1 and 2 at the same Y, and 3 and 4 at the same Y. For
                    // example, corners (-2,-1), (2,-1), (2,1), (-2,1) give a width of 4 and a
                    // height of 2.
                    if (Math.Abs(ccord1.X - ccord4.X) < tol && Math.Abs(ccord1.Y - ccord2.Y) < tol
                        && Math.Abs(ccord2.X - ccord3.X) < tol && Math.Abs(ccord3.Y - ccord4.Y) < tol)
                    {
                        profile = new IfcRectangleProfileDef(db, name, Math.Abs(ccord2.X - ccord1.X), Math.Abs(ccord4.Y - ccord1.Y), list);
                        axis2PLcmnt3D = new IfcAxis2Placement3D(db, plnPrfl, list);
                    }
                }
            }
            // Starts as dir in world terms. The branches below rewrite it in whichever local frame
            // they choose.
            Vector3d directrixDirection = dir;
            if (profile == null)
            {
                // signAxis is 1 when the normal points up, -1 when it points down, and 0
                // otherwise. A plane through world z = 0 that is parallel in either sense becomes
                // world XY with no placement. A raised plane whose normal points down becomes an
                // upward XY plane at that height, and the curve is moved down to z = 0. Every
                // other plane gets a full local frame.
                int signAxis = plnPrfl.ZAxis.IsParallelTo(Vector3d.ZAxis);
                if (Math.Abs(plnPrfl.Origin.Z) < tol && signAxis != 0)
                    plnPrfl = Plane.WorldXY;
                else if (Math.Abs(plnPrfl.Origin.Z) > tol && signAxis == -1)
                {
                    plnPrfl = new Plane(new Point3d(0, 0, plnPrfl.Origin.Z), Vector3d.XAxis, Vector3d.YAxis);
                    Transform lcsTranslation = Transform.Translation(new Vector3d(0, 0, (-plnPrfl.Origin.Z)));
                    cCrv.Transform(lcsTranslation);
                    axis2PLcmnt3D = new IfcAxis2Placement3D(db, plnPrfl, list);
                }
                else if (Math.Abs(plnPrfl.Origin.Z) > tol || signAxis != 1)
                {
                    Transform lcsRotation = Transform.ChangeBasis(Plane.WorldXY, plnPrfl);
                    cCrv.Transform(lcsRotation);
                    // The direction is converted by transforming the point origin + dir rather
                    // than the vector itself. The change of basis moves the origin to zero, which
                    // leaves just the rotated direction.
                    Point3d tmp = plnPrfl.Origin + directrixDirection;
                    tmp.Transform(lcsRotation);
                    directrixDirection = new Vector3d(tmp.X, tmp.Y, tmp.Z);
                    axis2PLcmnt3D = new IfcAxis2Placement3D(db, plnPrfl, list);
                }
                Circle cir = Circle.Unset;

                if (cCrv.TryGetCircle(out cir, tol))
                {
                    // A circle centred farther than the database tolerance from the origin gets a
                    // 2D placement at its centre. Otherwise the position is left null.
                    profile = new IfcCircleProfileDef (db, StringResources.LookupString(90117),  cir.Radius, list) { Position = cir.Center.DistanceTo(Point3d.Origin) > db.Tolerance ? new IfcAxis2Placement2D(db, new Point2d(cir.Center.X, cir.Center.Y), list) : null };
                }
                else
                {
                    // Any other curve is converted with arcs preferred and a one-degree angle
                    // tolerance. If conversion fails, the method returns null.
                    IfcBoundedCurve bc = IfcBoundedCurve.convertBoundedCurve(db, cCrv, new ConvertCurveOptions(tol, tol, Math.PI / 180) { favourArcs = true, allowNonCircularArcs = true }, list);
                    if (bc == null)
                        return null;
                    profile = new IfcArbitraryClosedProfileDef(name, bc);
                    list.Add(profile.StepId);
                }
            }
            else
            {
                //curve is translated and rotated for var axis2PLcmnt3D. Fix this direction var according to the the rotation and translation
                Point3d point = plnPrfl.Origin + dir;
                // The rectangle branch has already chosen plnPrfl, so only the direction is moved
                // into that frame here.
                Transform lcsRotation = Transform.ChangeBasis(Plane.WorldXY, plnPrfl);
                point.Transform(lcsRotation);
                directrixDirection = new Vector3d(point.X, point.Y, point.Z);

            }

            if (profile == null)
                return null;
            list.Add(profile.StepId);
            // The direction is stored unitised, and the depth comes from dir.Length. For example,
            // dir (0,0,0.5) becomes direction (0,0,1) with depth 0.5.
            directrixDirection.Unitize();
            IfcDirection eae = IfcDirection.Create(db, directrixDirection, list);

            // With an explicit placement, the solid is built from it and its id is added here.
            // Otherwise the plane constructor passes the list on to the base, which creates the
            // placement.
            if (axis2PLcmnt3D != null)
            {
                IfcExtrudedAreaSolid eas = new IfcExtrudedAreaSolid(profile, axis2PLcmnt3D, eae, dir.Length);
                list.Add(eas.StepId);
                return eas;
            }
            else
                return new IfcExtrudedAreaSolid(profile, plnPrfl, eae, dir.Length, list);
        }
        /// <summary>
        /// No curves gives null. One curve is extruded along align's normal by depth. With several
        /// curves, the one with the largest bounding-box diagonal becomes the outer boundary and
        /// the rest become voids. All of them are mapped into coordinates relative to align.
        /// </summary>
        internal static IfcExtrudedAreaSolid CreateFromCurves(DatabaseIfc m, Plane align, Curve[] perim, double depth, string name, List<int> items, double tol)
        {
            switch (perim.Length)
            {
                case 1:
                    Vector3d dir = align.ZAxis;
                    dir.Unitize();
                    return CreateFromProfileCurve(m, perim[0], depth * dir, name, items, tol);
                case 0:
                    return null;
                default:
                    int index = 0;
                    double max = perim[0].GetBoundingBox(true).Diagonal.Length;
                    for (int i = 1; i < perim.Length; i++)
                    {
                        double test = perim[i].GetBoundingBox(true).Diagonal.Length;
                        if (test > max)
                        {
                            index = i;
                            max = test;
                        }
                    }
                    // The same change of basis is used as toLocal in GetExtrusionProfiles, so the
                    // curves end up in align's own coordinates.
                    Transform toWorld = Transform.ChangeBasis(Plane.WorldXY, align);
                    Curve c = perim[index].DuplicateCurve();
                    c.Transform(toWorld);
                    ConvertCurveOptions options = new ConvertCurveOptions(tol, tol, Math.PI / 180) { favourArcs = true, allowNonCircularArcs = true };
                    IfcBoundedCurve perimeter = IfcBoundedCurve.convertBoundedCurve(m, c, options, items);
                    List<IfcCurve> innerCurves = new List<IfcCurve>(perim.Length - 1);
                    for (int i = 0; i < perim.Length; i++)
                    {
                        if (i != index)
                        {
                            c = perim[i].DuplicateCurve();
                            c.Transform(toWorld);
                            innerCurves.Add(IfcBoundedCurve.convertBoundedCurve(m, c, options, items));
                        }
                    }
                    // An empty or null name is replaced by a looked-up default name.
                    IfcArbitraryProfileDefWithVoids profile = new IfcArbitraryProfileDefWithVoids(String.IsNullOrEmpty(name) ? StringResources.LookupString(91100) : name, perimeter, innerCurves);
                    items.Add(profile.StepId);
                    // The profile is in align's coordinates, so the solid is placed on align and
                    // extruded along local Z.
                    return new IfcExtrudedAreaSolid(profile, align, depth, items);
            }
        }
        /// <summary>
        /// Rejects extrusions that are flat in any bounding-box direction. It then takes the
        /// profiles in a local frame and reads the planes of the start and end caps. A nominated
        /// profile is used when it fits. Mitered ends lengthen the path and are cut with half-space
        /// clippings inside an IfcCsgSolid. Returns null, usually after a message, whenever a step
        /// cannot be satisfied.
        /// </summary>
        internal static IfcGeometricRepresentationItem CreateFromExtrusion(DatabaseIfc db, Extrusion extrusion, GeometryOptions options, Guid guid, List<int> setPointIDs, List<BaseClassIfc> items)
        {
            double tol = options.Tolerance;
            double angTol = Math.PI / 1800;
            IfcProfileDef profile = null;
            Vector3d diagonal = extrusion.GetBoundingBox(true).Diagonal;
            if (Math.Abs(diagonal.X) < tol || Math.Abs(diagonal.Y) < tol || Math.Abs(diagonal.Z) < tol)
            {
                valleBex.printMessage(StringResources.LookupString(91132) + (guid == Guid.Empty ? "" : StringResources.LookupString(91045) + guid.ToString()));
                return null;
            }
            Plane plane = Plane.Unset;
            Line path = Line.Unset;
            // The profiles come back in local plane coordinates, largest first, with path and
            // plane recentred on the profile's box.
            List<Curve> profiles = GetExtrusionProfiles(extrusion, out path, out plane, db.Tolerance, angTol);
            if (profiles == null || profiles.Count == 0)
                return null;
            diagonal = profiles.First().GetBoundingBox(true).Diagonal;
            // The outer profile must have extent in both local X and local Y.
            if (Math.Abs(diagonal.X) < tol || Math.Abs(diagonal.Y) < tol)
            {
                valleBex.printMessage(StringResources.LookupString(91132) + (guid == Guid.Empty ? "" : StringResources.LookupString(91045) + guid.ToString()));
                return null;
            }
            Vector3d pathVector = path.To - path.From;
            Curve startProfile = extrusion.Profile3d(0, 0);
            Curve endProfile = extrusion.Profile3d(0, 1);
            Plane startPlane = Plane.WorldXY;
            Plane endPlane = Plane.WorldXY;
            // Both cap curves must be planar, because their planes become the clipping
            // half-spaces.
            if (!startProfile.TryGetPlane(out startPlane, tol))
            {
                valleBex.printMessage(StringResources.LookupString(90969));
                return null;
            }
            if (!endProfile.TryGetPlane(out endPlane, tol))
            {
                valleBex.printMessage(StringResources.LookupString(91005));
                return null;
            }
            // The normals are oriented so that the start plane's normal points along the path and
            // the end plane's normal points against it.
            if (BasicOpenNurbs.calcAngleBetweenVectors(pathVector, startPlane.ZAxis) > 0.5 * Math.PI)
                startPlane = new Plane(startPlane.Origin, startPlane.XAxis, -startPlane.YAxis);
            if (BasicOpenNurbs.calcAngleBetweenVectors(pathVector, endPlane.ZAxis) < 0.5 * Math.PI)
                endPlane = new Plane(endPlane.Origin, endPlane.XAxis, -endPlane.YAxis);
            if (options.NominatedProfile != null)
            {
                Plane placement = options.NominatedProfile.FindPlacement(new List<Curve>() { profiles[0] });
                if (placement.IsValid)
                {
                    profile = options.NominatedProfile;
                    // A placement that is not at the origin, or whose X axis is not aligned with
                    // world X, moves the path by the negated origin. It also rotates the frame by
                    // the placement's X axis, so that the nominated profile lands on the curve.
                    if (placement.Origin.DistanceTo(Point3d.Origin) > tol || placement.XAxis.IsParallelTo(Vector3d.XAxis, angTol) != 1)
                    {
                        Vector3d offset = plane.PointAt(-placement.Origin.X, -placement.Origin.Y) - plane.Origin;
                        path.Transform(Transform.Translation(offset));
                        Vector3d xAxis = placement.XAxis;
                        Vector3d yAxis = Vector3d.CrossProduct(Vector3d.ZAxis, xAxis);
                        Vector3d planeX = plane.PointAt(xAxis.X, xAxis.Y) - plane.Origin;
                        Vector3d planeY = plane.PointAt(yAxis.X, yAxis.Y) - plane.Origin;
                        plane = new Plane(plane.Origin + offset, planeX, planeY);
                    }
                }
            }
            // For mitered ends, the path is stretched to the extrusion's full extent along the
            // plane normal, plus path.Length/200 at each side, so the clipping planes cut through
            // solid material. For example, a path of length 2 gains 0.01 at each side. Which end
            // takes the bottom and which the top depends on which is nearer path.From.
            if (extrusion.IsMiteredAtStart || extrusion.IsMiteredAtEnd)
            {
                BoundingBox bb = extrusion.GetBoundingBox(plane);
                bb.Inflate(0, 0, path.Length / 200);
                Point3d bottom = plane.PointAt(0, 0, bb.Min.Z);
                Point3d top = plane.PointAt(0, 0, bb.Max.Z);
                if (extrusion.IsMiteredAtStart)
                {
                    if (extrusion.IsMiteredAtEnd)
                    {
                        if (bottom.DistanceTo(path.From) < bottom.DistanceTo(path.To))
                            path = new Line(path.ClosestPoint(bottom, false), path.ClosestPoint(top, false));
                        else
                            path = new Line(path.ClosestPoint(top, false), path.ClosestPoint(bottom, false));
                    }
                    else if (bottom.DistanceTo(path.From) < bottom.DistanceTo(path.To))
                        path = new Line(path.ClosestPoint(bottom, false), path.To);
                    else
                        path = new Line(path.ClosestPoint(top, false), path.To);
                }
                else if (bottom.DistanceTo(path.From) < bottom.DistanceTo(path.To))
                    path = new Line(path.From, path.ClosestPoint(top, false));
                else
                    path = new Line(path.From, path.ClosestPoint(bottom, false));
            }
            if (profile == null)
            {
                ConvertCurveOptions curveOptions = new ConvertCurveOptions(options) { favourArcs = true, allowNonCircularArcs = true };
                if (extrusion.ProfileCount == 1)
                {
                    Curve outerCurve = profiles[0];
                    // An open polyline is closed by dropping its last vertex, adding that vertex
                    // back only if it lies farther than DeviationTolerance from the first, and
                    // then repeating the first vertex. For example, a last vertex 0.0005 from the
                    // first with a tolerance of 0.001 is dropped.
                    if (outerCurve.PointAtStart.DistanceTo(outerCurve.PointAtEnd) > tol && outerCurve.TryGetPolyline(out Polyline polyline))
                    {
                        Polyline closed = new Polyline(polyline.Take(polyline.Count - 1));
                        Point3d last = polyline.Last;
                        if (last.DistanceTo(polyline[0]) > options.DeviationTolerance)
                            closed.Add(last);
                        closed.Add(closed[0]);
                        outerCurve = new PolylineCurve(closed);
                    }
                    profile = IfcProfileDef.CreateFromCurve(db, "", outerCurve, curveOptions, setPointIDs);
                }
                else
                {
                    // Two arcs both centred at the local origin make a hollow circle. The wall
                    // thickness is the outer radius minus the inner radius; for example, 0.1 and
                    // 0.09 give 0.01. The Ifc4Reference view uses two IfcCircle boundaries
                    // instead.
                    if (profiles.Count == 2)
                    {
                        Arc outerArc = Arc.Unset;
                        Arc innerArc = Arc.Unset;
                        if (CurveConverter.TryGetArc(profiles[0], tol, out outerArc) && CurveConverter.TryGetArc(profiles[1], tol, out innerArc))
                        {
                            if (innerArc.Center.DistanceTo(Point3d.Origin) < tol && outerArc.Center.DistanceTo(Point3d.Origin) < tol)
                            {
                                if (db.ModelView == ModelView.Ifc4Reference)
                                    profile = new IfcArbitraryProfileDefWithVoids("", new IfcCircle(db, outerArc.Radius), new IfcCircle(db, innerArc.Radius));
                                else
                                    profile = new IfcCircleHollowProfileDef(db, "", outerArc.Radius, outerArc.Radius - innerArc.Radius);
                            }
                        }
                    }
                    if (profile == null)
                    {
                        // In the general case, the largest curve is the outer boundary and every
                        // other curve is converted as a void.
                        IfcBoundedCurve perimeter = IfcBoundedCurve.convertBoundedCurve(db, profiles[0], curveOptions, setPointIDs);
                        if (perimeter == null)
                            return null;
                        List<IfcCurve> innerCurves = new List<IfcCurve>();
                        for (int i = 1; i < extrusion.ProfileCount; i++)
                            innerCurves.Add(IfcCurve.ConvertCurve(db, profiles[i], curveOptions, setPointIDs));
                        profile = new IfcArbitraryProfileDefWithVoids("", perimeter, innerCurves, setPointIDs);
                    }
                }
            }
            if (profile == null)
                return null;
            if (setPointIDs != null)
                setPointIDs.Add(profile.StepId);
            // The profile is placed at the start of the path, possibly lengthened, using the
            // plane's axes.
            Plane position = new Plane(path.From, plane.XAxis, plane.YAxis);
            if (extrusion.IsMiteredAtStart)
            {
                // A start miter clips the extruded solid with the start half-space. A second
                // clipping is nested when the end is also mitered. Ids are appended in creation
                // order.
                IfcBooleanClippingResult clipping = new IfcBooleanClippingResult(new IfcExtrudedAreaSolid(profile, position, path.Length, setPointIDs), new IfcHalfSpaceSolid(db, startPlane, true, setPointIDs));
                if (setPointIDs != null)
                    setPointIDs.Add(clipping.StepId);
                if (extrusion.IsMiteredAtEnd)
                {
                    clipping = new IfcBooleanClippingResult(clipping, new IfcHalfSpaceSolid(db, endPlane, true, setPointIDs));
                    if (setPointIDs != null)
                        setPointIDs.Add(clipping.StepId);
                }
                IfcCsgSolid csg = new IfcCsgSolid(clipping);
                if (setPointIDs != null)
                    setPointIDs.Add(csg.StepId);
                return csg;
            }
            if (extrusion.IsMiteredAtEnd)
            {
                IfcBooleanClippingResult clipping = new IfcBooleanClippingResult(new IfcExtrudedAreaSolid(profile, position, path.Length, setPointIDs), new IfcHalfSpaceSolid(db, endPlane, true, setPointIDs));
                IfcCsgSolid csg = new IfcCsgSolid(clipping);
                if (setPointIDs != null)
                {
                    setPointIDs.Add(clipping.StepId);
                    setPointIDs.Add(csg.StepId);
                }
                return csg;
            }
            return new IfcExtrudedAreaSolid(profile, position, path.Length, setPointIDs);
        }
        /// <summary>
        /// The profile is sampled at mid-path. For vertical paths, the frame snaps to world X and Y
        /// when any segment is axis-aligned. The profile is projected when it is not normal to the
        /// path. The frame is then recentred on the profile's box, and the path is shifted by the
        /// same amount. The result is in local coordinates and sorted by bounding-box diagonal,
        /// largest first.
        /// </summary>
        internal static List<Curve> GetExtrusionProfiles(Extrusion extrusion, out Line path, out Plane plane, double tol, double angTol)
        {
            Vector3d direction = extrusion.PathEnd - extrusion.PathStart;
            Curve profile = extrusion.Profile3d(0, 0.5);
            plane = Plane.Unset;
            path = new Line(extrusion.PathStart, extrusion.PathEnd);
            if (profile == null)
                return null;
            plane = extrusion.GetPathPlane(0.5);
            Plane profilePlane = Plane.Unset;
            profile = profile.DuplicateCurve();
            profile.TryGetPlane(out profilePlane, tol);
            Polyline polyline = new Polyline();
            // vertical is 1 for an upward path and -1 for a downward one. Multiplying Y by it
            // keeps the snapped plane's normal pointing along the path.
            int vertical = direction.IsParallelTo(Vector3d.ZAxis, angTol);
            if (vertical != 0)
            {
                if (profile.TryGetPolyline(out polyline))
                {
                    for (int i = 0; i < polyline.SegmentCount; i++)
                    {
                        Vector3d segment = polyline.SegmentAt(i).Direction;
                        if (segment.IsParallelTo(Vector3d.XAxis, angTol) != 0 || segment.IsParallelTo(Vector3d.YAxis, angTol) != 0)
                        {
                            plane = new Plane(plane.Origin, Vector3d.XAxis, vertical * Vector3d.YAxis);
                            break;
                        }
                    }
                }
                else if (profile is PolyCurve polyCurve)
                {
                    for (int i = 0; i < polyCurve.SegmentCount; i++)
                    {
                        Vector3d tangent = polyCurve.SegmentCurve(i).TangentAtStart;
                        if (tangent.IsParallelTo(Vector3d.XAxis, angTol) != 0 || tangent.IsParallelTo(Vector3d.YAxis, angTol) != 0)
                        {
                            plane = new Plane(plane.Origin, Vector3d.XAxis, vertical * Vector3d.YAxis);
                            break;
                        }
                    }
                }
            }
            // When the profile plane is not perpendicular to the path, the frame is rebuilt normal
            // to the path and the profile is flattened onto it.
            if (profilePlane.ZAxis.IsParallelTo(direction, angTol) == 0)
            {
                plane = new Plane(plane.Origin, direction);
                profile.Transform(Transform.PlanarProjection(plane));
            }
            BoundingBox bb = profile.GetBoundingBox(plane);
            Point3d center = plane.PointAt(bb.Center.X, bb.Center.Y);
            // The path is moved by the same offset as the frame's origin, so the two stay
            // consistent.
            path.Transform(Transform.Translation(center - plane.Origin));
            plane = new Plane(center, plane.XAxis, plane.YAxis);
            profile.Transform(Transform.ChangeBasis(Plane.WorldXY, plane));
            List<Curve> profiles = new List<Curve>() { profile };
            Transform projection = Transform.PlanarProjection(plane);
            Transform toLocal = Transform.ChangeBasis(Plane.WorldXY, plane);
            // Inner profiles are projected and mapped with the same frame as the outer one, so all
            // the curves share coordinates.
            for (int i = 1; i < extrusion.ProfileCount; i++)
            {
                Curve inner = extrusion.Profile3d(i, 0.5);
                inner.Transform(projection);
                inner.Transform(toLocal);
                profiles.Add(inner);
            }
            return profiles.OrderByDescending(x => x.GetBoundingBox(true).Diagonal.Length).ToList();
        }
        internal static Extrusion CreateExtrusionFromBrep(Rhino.Geometry.Brep b, double mergeTol, bool mergeCoplanarFaces, double tol)
        {
            // A failed duplication, or a brep with 150 or more faces, gives null before any work
            // is done on the copy.
            Brep bb = b.DuplicateBrep();
            if (bb == null || bb.Faces.Count >= 150)
                return null;
            if (mergeCoplanarFaces)
                bb.MergeCoplanarFaces(mergeTol);
            bb.Faces.SplitKinkyFaces();
            return ExtrusionBuilder.createExtrusionFromBRep(bb, new ExtrusionBuilder.ExtrusionOptions(mergeTol) { Simplify = true }, tol);
        }
        internal static IfcExtrudedAreaSolid CreateFromMesh(DatabaseIfc m, Mesh mesh, double extrudeX, double tol)
        {
            BoundingBox bbMesh = mesh.GetBoundingBox(true);
            return null;
        }
        #endregion
    }
}
