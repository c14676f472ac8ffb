/*
 * Holds the IFC geometry entities: points, directions, placements, curves, solids and shape
 * representations. Each one writes itself as a STEP record and reads itself back, and some turn to
 * and from Rhino geometry. BuildStringSTEP adds each entity's attributes after the base class's in
 * STEP order, and parseFields reads them in that same order, moving pos forward and resolving
 * references through the dictionary. Rhino curves come in through
 * IfcBoundedCurve.convertBoundedCurve, which picks a polyline, composite curve or trimmed circle.
 * Constructors that take an ids list add the StepIds of the entities they create, with the new
 * entity's own id last. Placements become Rhino planes through Plane(), and CreateCurve rebuilds
 * Rhino curves from the entities.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    // Selects: an entity of any of the listed kinds may stand in these places.
    public interface IfcGeometricSetSelect { }
    public interface IfcLinearAxisSelect { }
    /// <summary>
    /// Both the 2D and 3D axis placements implement this, so a conic's Position or a context's
    /// WorldCoordinateSystem can hold either kind.
    /// </summary>
    public interface IfcAxis2Placement { }
    /// <summary>
    /// Solids, boolean results and half spaces implement this, so a boolean result can take any of
    /// them, nested results included, as an operand.
    /// </summary>
    public interface IfcBooleanOperand { }

    [Serializable]
    public abstract class IfcRepresentationItem : BaseClassIfc
    {
        protected IfcRepresentationItem() : base() { }
        protected IfcRepresentationItem(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// Passes only the database and the source item on to BaseClassIfc; options matter only to
        /// subclasses that duplicate child entities, as IfcSweptAreaSolid does.
        /// </summary>
        protected IfcRepresentationItem(DatabaseIfc db, IfcRepresentationItem item, DuplicateOptions options) : base(db, item) { }

        /// <summary>
        /// How Rhino curves become IFC curves: Tolerance for lines and arcs, DeviationTolerance for
        /// circles, angles in radians. favourArcs lets any arc-shaped curve become an arc (only arc
        /// curves otherwise); ForceTo2D writes arcs in the XY plane. pmp and allowNonCircularArcs
        /// are kept for the callers and change nothing here.
        /// </summary>
        public class ConvertCurveOptions
        {
            /// <summary>
            /// Only Tolerance is read in this file, by convertBoundedCurve for polyline and arc
            /// detection; the other two go unchanged to the code that uses these options.
            /// </summary>
            public double Tolerance, DeviationTolerance, AngleTolerance;
            public bool ForceTo2D = false, pmp = false, favourArcs = false, allowNonCircularArcs = false;
            /// <summary>
            /// Both length tolerances come from the database. For example, db.Tolerance 0.001 gives
            /// Tolerance and DeviationTolerance 0.001, and AngleTolerance π/180 ≈ 0.01745, which is
            /// one degree.
            /// </summary>
            public ConvertCurveOptions(DatabaseIfc db) : this(db.Tolerance, db.Tolerance, Math.PI / 180) { }
            public ConvertCurveOptions(double tolerance, double deviationTolerance, double angleTolerance)
            {
                Tolerance = tolerance;
                DeviationTolerance = deviationTolerance;
                AngleTolerance = angleTolerance;
            }
            /// <summary>
            /// Takes the two length tolerances from the generation options; the angle tolerance is
            /// again fixed at one degree.
            /// </summary>
            public ConvertCurveOptions(GeometryOptions options) : this(options.Tolerance, options.DeviationTolerance, Math.PI / 180) { }
        }
    }

    [Serializable]
    public abstract class IfcGeometricRepresentationItem : IfcRepresentationItem
    {
        protected IfcGeometricRepresentationItem() : base() { }
        protected IfcGeometricRepresentationItem(DatabaseIfc db) : base(db) { }
        protected IfcGeometricRepresentationItem(DatabaseIfc db, IfcGeometricRepresentationItem item, DuplicateOptions options) : base(db, item, options) { }

        /// <summary>
        /// The Rhino geometry of the item, or null where none is made.
        /// </summary>
        internal virtual GeometryBase GenerateGeometry(GeometryGenerateOptions options) { return null; }
        /// <summary>
        /// Both base versions return "no result": Plane.Unset and null. Callers must check IsValid
        /// or null before using the value.
        /// </summary>
        internal virtual Plane GetPlane(Transform t, double tol) { return Plane.Unset; }
        internal virtual Curve GetCurve(Transform t, double tol) { return null; }
        /// <summary>
        /// Builds the geometry with tol as both the tolerance and the deviation tolerance, then
        /// boxes it. An item with no geometry gives BoundingBox.Empty, which is not valid.
        /// </summary>
        public virtual BoundingBox GetBoundingBox(bool accurate, double tol)
        {
            GeometryBase geometry = GenerateGeometry(new GeometryGenerateOptions() { Tolerance = tol, DeviationTolerance = tol });
            return geometry == null ? BoundingBox.Empty : geometry.GetBoundingBox(accurate);
        }
        /// <summary>
        /// Builds the same geometry as the overload above, but the box is aligned with the given
        /// plane rather than the world axes.
        /// </summary>
        public virtual BoundingBox GetBoundingBox(Plane plane, bool accurate, double tol)
        {
            GeometryBase geometry = GenerateGeometry(new GeometryGenerateOptions() { Tolerance = tol, DeviationTolerance = tol });
            return geometry == null ? BoundingBox.Empty : geometry.GetBoundingBox(plane);
        }
        /// <summary>
        /// Boxes the item in its own coordinates and then transforms the box. BoundingBox.Transform
        /// encloses the eight moved corners, so after a rotation the box can be larger than the
        /// moved geometry's own box. An invalid box is returned as it is.
        /// </summary>
        internal virtual BoundingBox GetTransformedBoundingBox(Transform t, double tol)
        {
            BoundingBox bb = GetBoundingBox(true, tol);
            if (bb.IsValid)
                bb.Transform(t);
            return bb;
        }
    }

    /// <summary>
    /// A unit direction. mUsers holds the entities that refer to it.
    /// </summary>
    [Serializable]
    public class IfcDirection : IfcGeometricRepresentationItem
    {
        /// <summary>
        /// Unit length when built from a vector or by move; ratios read from a file are kept
        /// exactly as written, without unitizing.
        /// </summary>
        internal double mX, mY, mZ;
        internal SET<BaseClassIfc> mUsers = new SET<BaseClassIfc>();

        /// <summary>
        /// A new vector on each read, so changing the result does not change the direction.
        /// </summary>
        public Rhino.Geometry.Vector3d Vector3d { get { return new Rhino.Geometry.Vector3d(mX, mY, mZ); } }

        internal IfcDirection() : base() { }
        internal IfcDirection(DatabaseIfc db, Rhino.Geometry.Vector3d v) : base(db)
        {
            // Only the unitized components are stored; for example (3,4,0) becomes (0.6,0.8,0).
            v.Unitize();
            mX = v.X; mY = v.Y; mZ = v.Z;
        }
        /// <summary>
        /// Copies the components; the duplicate has its own empty mUsers set.
        /// </summary>
        internal IfcDirection(DatabaseIfc db, IfcDirection d, DuplicateOptions options) : base(db, d, options) { mX = d.mX; mY = d.mY; mZ = d.mZ; }
        /// <summary>
        /// DirectionRatios: the three components.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListDoubleToString(new double[] { mX, mY, mZ }); }
        /// <summary>
        /// DirectionRatios as written; a 2D direction has Z 0.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // StripListDouble reads the whole bracketed list and moves pos past it. A list with
            // fewer than two ratios throws on ratios[1].
            List<double> ratios = ParserSTEP.StripListDouble(str, ref pos, len);
            mX = ratios[0];
            mY = ratios[1];
            mZ = ratios.Count > 2 ? ratios[2] : 0;
        }

        /// <summary>
        /// Always makes a new direction, even when an equal one exists; FindOrCreate is the version
        /// that reuses one. ids gets the new id only when it is not null.
        /// </summary>
        internal static IfcDirection Create(DatabaseIfc db, Rhino.Geometry.Vector3d v, List<int> ids)
        {
            IfcDirection direction = new IfcDirection(db, v);
            if (ids != null)
                ids.Add(direction.StepId);
            return direction;
        }
        /// <summary>
        /// The database's shared Z axis or another direction of the database along v (within
        /// 1e-9); a new one otherwise.
        /// </summary>
        internal static IfcDirection FindOrCreate(DatabaseIfc db, Rhino.Geometry.Vector3d v, List<int> ids)
        {
            // Compares unit vectors, so v (0,0,5) matches the shared Z axis: (0,0,1) minus ZAxis
            // has length 0, which is below 1e-9. Stored directions are compared as they are, so a
            // parsed direction that is not unit length, such as (0,0,2), never matches.
            Rhino.Geometry.Vector3d unit = v;
            unit.Unitize();
            IfcDirection z = db.Factory.ZAxis;
            if ((z.Vector3d - unit).Length < 1e-9)
                return z;
            // A linear scan of every entity in the database, and the first match wins. A reused
            // direction adds nothing to ids.
            foreach (IfcDirection d in db.Entities.OfType<IfcDirection>())
                if ((d.Vector3d - unit).Length < 1e-9)
                    return d;
            // Passes v rather than unit; the constructor unitizes it anyway.
            return Create(db, v, ids);
        }
        /// <summary>
        /// Compares the component difference vector, not the angle. For example, (1,0,0) and
        /// (0.9999,0.01,0) differ by about 0.01, so they are equivalent at tolerance 0.02 but not
        /// at 0.005. base.IsEquivalent is not consulted here.
        /// </summary>
        internal override bool IsEquivalent(BaseClassIfc item, double tolerance)
        {
            IfcDirection d = item as IfcDirection;
            return d != null && (d.Vector3d - Vector3d).Length <= tolerance;
        }
        /// <summary>
        /// Components smaller than delta become zero and the direction is made unit length again.
        /// </summary>
        internal void move(double delta)
        {
            // For example, delta 1e-6 turns (1e-8, 0.6, 0.8) into (0, 0.6, 0.8), which is already
            // unit. If every component is below delta, the direction is left unchanged rather than
            // set to zero.
            Rhino.Geometry.Vector3d v = new Rhino.Geometry.Vector3d(Math.Abs(mX) < delta ? 0 : mX, Math.Abs(mY) < delta ? 0 : mY, Math.Abs(mZ) < delta ? 0 : mZ);
            if (v.IsZero)
                return;
            v.Unitize();
            mX = v.X; mY = v.Y; mZ = v.Z;
        }
    }

    [Serializable]
    public class IfcCartesianPoint : IfcGeometricRepresentationItem
    {
        /// <summary>
        /// Two values for a 2D point and three for a 3D one; parsing keeps however many the file
        /// lists.
        /// </summary>
        internal double[] mCoordinates;
        /// <summary>
        /// A 2D point reads as Z 0. An array of fewer than two coordinates throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal Point3d Location { get { return new Point3d(mCoordinates[0], mCoordinates[1], mCoordinates.Length > 2 ? mCoordinates[2] : 0); } }

        internal IfcCartesianPoint() : base() { }
        public IfcCartesianPoint(DatabaseIfc db, Point3d point, List<int> ids) : base(db)
        {
            // Always three coordinates, so a point made from a Point3d is written as 3D even when
            // its Z is 0.
            mCoordinates = new double[] { point.X, point.Y, point.Z };
            if (ids != null)
                ids.Add(StepId);
        }
        public IfcCartesianPoint(DatabaseIfc db, Point2d point, List<int> ids) : base(db)
        {
            mCoordinates = new double[] { point.X, point.Y };
            if (ids != null)
                ids.Add(StepId);
        }
        /// <summary>
        /// Clones the array so that the copy and the source never share coordinates.
        /// </summary>
        internal IfcCartesianPoint(DatabaseIfc db, IfcCartesianPoint p, DuplicateOptions options) : base(db, p, options) { mCoordinates = (double[])p.mCoordinates.Clone(); }
        /// <summary>
        /// Coordinates: two or three, as the point was made.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListDoubleToString(mCoordinates); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            mCoordinates = ParserSTEP.StripListDouble(str, ref pos, len).ToArray();
        }
    }

    /// <summary>
    /// Points referred to by index (IFC4 and later).
    /// </summary>
    [Serializable]
    public abstract class IfcCartesianPointList : IfcGeometricRepresentationItem
    {
        /// <summary>
        /// Both list kinds hold Point3d. The 2D list keeps Z at 0 and leaves Z out when it writes.
        /// </summary>
        internal List<Point3d> mPoints = new List<Point3d>();
        protected IfcCartesianPointList() : base() { }
        protected IfcCartesianPointList(DatabaseIfc db) : base(db) { }
    }
    [Serializable]
    public class IfcCartesianPointList2D : IfcCartesianPointList
    {
        internal IfcCartesianPointList2D() : base() { }
        /// <summary>
        /// Each Point2d becomes a Point3d with Z 0. This constructor does not record ids.
        /// </summary>
        public IfcCartesianPointList2D(DatabaseIfc db, IEnumerable<Point2d> points) : base(db) { mPoints.AddRange(points.Select(x => new Point3d(x.X, x.Y, 0))); }
        /// <summary>
        /// CoordList: ((x,y),...).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",(" + string.Join(",", mPoints.Select(x => ParserSTEP.ListDoubleToString(new double[] { x.X, x.Y }))) + ")"; }
        /// <summary>
        /// CoordList; any later attributes (TagList) are not held.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            string coordList = ParserSTEP.StripField(str, ref pos, len);
            // coordList is the whole bracketed field, such as ((0.,0.),(1.,2.)). Starting at 1
            // skips the outer "(" and innerLen stops before the outer ")", so each call reads one
            // inner pair and moves inner past it. An empty "()" has length 2, so the loop never
            // runs.
            int inner = 1, innerLen = coordList.Length - 1;
            while (inner < innerLen)
            {
                List<double> xy = ParserSTEP.StripListDouble(coordList, ref inner, innerLen);
                // Only the first two values of each inner list are used; a list with fewer than
                // two throws.
                mPoints.Add(new Point3d(xy[0], xy[1], 0));
            }
        }
    }
    [Serializable]
    public class IfcCartesianPointList3D : IfcCartesianPointList
    {
        internal IfcCartesianPointList3D() : base() { }
        public IfcCartesianPointList3D(DatabaseIfc db, IEnumerable<Point3d> points) : base(db) { mPoints.AddRange(points); }
        /// <summary>
        /// CoordList: ((x,y,z),...).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",(" + string.Join(",", mPoints.Select(x => ParserSTEP.ListDoubleToString(new double[] { x.X, x.Y, x.Z }))) + ")"; }
        /// <summary>
        /// CoordList; any later attributes (TagList) are not held.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            string coordList = ParserSTEP.StripField(str, ref pos, len);
            // Same walk as the 2D list, but each inner list needs three values or xyz[2] throws.
            int inner = 1, innerLen = coordList.Length - 1;
            while (inner < innerLen)
            {
                List<double> xyz = ParserSTEP.StripListDouble(coordList, ref inner, innerLen);
                mPoints.Add(new Point3d(xyz[0], xyz[1], xyz[2]));
            }
        }
    }

    /// <summary>
    /// A location with axes; Plane() gives it as a Rhino plane.
    /// </summary>
    [Serializable]
    public abstract class IfcPlacement : IfcGeometricRepresentationItem
    {
        internal IfcCartesianPoint mLocation;
        public IfcCartesianPoint Location { get { return mLocation; } set { mLocation = value; } }

        protected IfcPlacement() : base() { }
        /// <summary>
        /// Makes a new point for the location. Its id goes into ids before the subclass adds its
        /// own, as the 3D and 2D placements do.
        /// </summary>
        protected IfcPlacement(DatabaseIfc db, Point3d location, List<int> ids) : base(db) { mLocation = new IfcCartesianPoint(db, location, ids); }
        protected IfcPlacement(DatabaseIfc db, Point2d location, List<int> ids) : base(db) { mLocation = new IfcCartesianPoint(db, location, ids); }
        /// <summary>
        /// The location is duplicated into db through the factory and cast back to a point.
        /// </summary>
        protected IfcPlacement(DatabaseIfc db, IfcPlacement p, DuplicateOptions options) : base(db, p, options) { mLocation = db.Factory.Duplicate(p.mLocation, options) as IfcCartesianPoint; }

        /// <summary>
        /// Each subclass builds its frame from the location and its directions; IsEquivalent and
        /// IfcConic rely on it.
        /// </summary>
        internal abstract Rhino.Geometry.Plane Plane();
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(mLocation); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Reads a reference and resolves it through the dictionary of parsed entities.
            mLocation = extractObject<IfcCartesianPoint>(str, ref pos, len, dictionary);
        }
        internal override bool IsEquivalent(BaseClassIfc item, double tolerance)
        {
            IfcPlacement p = item as IfcPlacement;
            if (p == null || !base.IsEquivalent(item, tolerance))
                return false;
            // Compares the resolved frames, not the stored directions. So a placement with Axis
            // left out and one with an explicit (0,0,1) axis can be equivalent. Z is not compared,
            // since it follows from X and Y.
            Rhino.Geometry.Plane a = Plane(), b = p.Plane();
            return a.Origin.DistanceTo(b.Origin) <= tolerance && (a.XAxis - b.XAxis).Length <= tolerance && (a.YAxis - b.YAxis).Length <= tolerance;
        }
    }

    /// <summary>
    /// Axis (Z) and RefDirection (X) are left out when they are the world axes.
    /// </summary>
    [Serializable]
    public class IfcAxis2Placement3D : IfcPlacement, IfcAxis2Placement
    {
        /// <summary>
        /// Null stands for the world axis. The constructor leaves a direction null when it is
        /// within 1e-9 of Z or X, and Plane() then uses the world axis.
        /// </summary>
        internal IfcDirection mAxis, mRefDirection;
        public IfcDirection Axis { get { return mAxis; } set { mAxis = value; } }
        public IfcDirection RefDirection { get { return mRefDirection; } set { mRefDirection = value; } }

        internal IfcAxis2Placement3D() : base() { }
        public IfcAxis2Placement3D(DatabaseIfc db, Rhino.Geometry.Plane plane) : this(db, plane, null) { }
        public IfcAxis2Placement3D(DatabaseIfc db, Rhino.Geometry.Plane plane, List<int> ids) : base(db, plane.Origin, ids)
        {
            // Unitizes copies of the plane's axes before comparing, so a plane X of (2,0,0) counts
            // as world X and is left out. The plane's Y is not stored; Plane() rebuilds it as Z ×
            // X.
            Vector3d z = plane.ZAxis, x = plane.XAxis;
            z.Unitize();
            x.Unitize();
            if ((z - Vector3d.ZAxis).Length > 1e-9)
                mAxis = IfcDirection.Create(db, z, ids);
            if ((x - Vector3d.XAxis).Length > 1e-9)
                mRefDirection = IfcDirection.Create(db, x, ids);
            // The own id comes after the location point's and the directions' ids.
            if (ids != null)
                ids.Add(StepId);
        }
        internal IfcAxis2Placement3D(DatabaseIfc db, IfcAxis2Placement3D p, DuplicateOptions options) : base(db, p, options)
        {
            // Both directions go through the factory so they land in db; the duplicate keeps the
            // same axes as the source.
            mAxis = db.Factory.Duplicate(p.mAxis, options) as IfcDirection;
            mRefDirection = db.Factory.Duplicate(p.mRefDirection, options) as IfcDirection;
        }
        /// <summary>
        /// Location, Axis, RefDirection ("$" for a world axis left out).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(mAxis) + "," + ParserSTEP.LinkToString(mRefDirection); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Axis comes before RefDirection, in STEP attribute order; "$" for either resolves to
            // null and means the world axis.
            mAxis = extractObject<IfcDirection>(str, ref pos, len, dictionary);
            mRefDirection = extractObject<IfcDirection>(str, ref pos, len, dictionary);
        }

        internal override Rhino.Geometry.Plane Plane()
        {
            // A stored axis that is not unit length is unitized here, so parsed ratios like
            // (0,0,2) still give a unit normal.
            Vector3d z = mAxis == null ? Vector3d.ZAxis : mAxis.Vector3d;
            z.Unitize();
            // Without a reference direction IFC takes X, or Y when the axis runs along X.
            Vector3d x = mRefDirection != null ? mRefDirection.Vector3d : z.IsParallelTo(Vector3d.XAxis) != 0 ? Vector3d.YAxis : Vector3d.XAxis;
            // Vector3d * Vector3d is the dot product, so this removes the part of x along z. For
            // example, Axis (0,0,1) and RefDirection (1,0,1) give x (1,0,0), which is then
            // unitized.
            x = x - (x * z) * z;
            x.Unitize();
            // Y is Z × X, which gives a right-handed frame. For example, Z (0,0,1) and X (1,0,0)
            // give Y (0,1,0).
            return new Rhino.Geometry.Plane(mLocation.Location, x, Vector3d.CrossProduct(z, x));
        }
    }

    [Serializable]
    public class IfcAxis2Placement2D : IfcPlacement, IfcAxis2Placement
    {
        /// <summary>
        /// Null stands for world X, as in the 3D placement.
        /// </summary>
        internal IfcDirection mRefDirection;
        public IfcDirection RefDirection { get { return mRefDirection; } set { mRefDirection = value; } }

        internal IfcAxis2Placement2D() : base() { }
        /// <summary>
        /// Has no direction, so Plane() uses world X. The point's id comes first, then this
        /// placement's.
        /// </summary>
        public IfcAxis2Placement2D(DatabaseIfc db, Point2d location, List<int> ids) : base(db, location, ids)
        {
            if (ids != null)
                ids.Add(StepId);
        }
        public IfcAxis2Placement2D(DatabaseIfc db, Point2d location, Vector2d refDirection, List<int> ids) : base(db, location, ids)
        {
            // For example, refDirection (0,3) is unitized to (0,1,0), which is not X, so a
            // direction is made. (5,0) unitizes to X and is left out.
            Vector3d x = new Vector3d(refDirection.X, refDirection.Y, 0);
            x.Unitize();
            if ((x - Vector3d.XAxis).Length > 1e-9)
                mRefDirection = IfcDirection.Create(db, x, ids);
            if (ids != null)
                ids.Add(StepId);
        }

        internal override Rhino.Geometry.Plane Plane()
        {
            // Only X and Y are read, so any Z in a stored 3D direction is ignored. Y is Z × X in
            // the XY plane; for example, x (0,1) gives Y (-1,0).
            Vector3d x = mRefDirection == null ? Vector3d.XAxis : new Vector3d(mRefDirection.mX, mRefDirection.mY, 0);
            x.Unitize();
            return new Rhino.Geometry.Plane(mLocation.Location, x, Vector3d.CrossProduct(Vector3d.ZAxis, x));
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(mRefDirection); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // RefDirection is the only attribute after the location; "$" gives null and means
            // world X.
            mRefDirection = extractObject<IfcDirection>(str, ref pos, len, dictionary);
        }
    }

    [Serializable]
    public abstract class IfcObjectPlacement : BaseClassIfc
    {
        protected IfcObjectPlacement() : base() { }
        protected IfcObjectPlacement(DatabaseIfc db) : base(db) { }
    }
    /// <summary>
    /// Placement of a product; with no PlacementRelTo it is relative to the world.
    /// </summary>
    [Serializable]
    public class IfcLocalPlacement : IfcObjectPlacement
    {
        /// <summary>
        /// Either another object placement or null for the world.
        /// </summary>
        public IfcObjectPlacement PlacementRelTo { get; set; }
        public IfcAxis2Placement3D RelativePlacement { get; set; }
        internal IfcLocalPlacement() : base() { }
        /// <summary>
        /// The placement takes its database from its relative placement, and PlacementRelTo starts
        /// out null.
        /// </summary>
        public IfcLocalPlacement(IfcAxis2Placement3D relativePlacement) : base(relativePlacement.Database) { RelativePlacement = relativePlacement; }
        /// <summary>
        /// PlacementRelTo is written first, then RelativePlacement, in STEP order. A null link is
        /// written by LinkToString.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(PlacementRelTo) + "," + ParserSTEP.LinkToString(RelativePlacement); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            PlacementRelTo = extractObject<IfcObjectPlacement>(str, ref pos, len, dictionary);
            RelativePlacement = extractObject<IfcAxis2Placement3D>(str, ref pos, len, dictionary);
        }
    }

    [Serializable]
    public class IfcGeometricCurveSet : IfcGeometricRepresentationItem
    {
        public SET<IfcGeometricSetSelect> Elements { get; } = new SET<IfcGeometricSetSelect>();
        internal IfcGeometricCurveSet() : base() { }
        /// <summary>
        /// The database is that of the first element that is a BaseClassIfc. An empty list, or one
        /// with no such element, passes null to the base. No ids are recorded.
        /// </summary>
        public IfcGeometricCurveSet(List<IfcGeometricSetSelect> elements) : base(elements.OfType<BaseClassIfc>().Select(x => x.Database).FirstOrDefault()) { Elements.AddRange(elements); }
        /// <summary>
        /// Only elements that are also BaseClassIfc are written as links.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(Elements.OfType<BaseClassIfc>()); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Reads references as BaseClassIfc and keeps only those that are a geometric set
            // select; any others are dropped without notice.
            Elements.AddRange(extractObjects<BaseClassIfc>(str, ref pos, len, dictionary).OfType<IfcGeometricSetSelect>());
        }
    }

    #region Curves
    [Serializable]
    public abstract class IfcBoundedCurve : IfcCurve
    {
        protected IfcBoundedCurve() : base() { }
        protected IfcBoundedCurve(DatabaseIfc db) : base(db) { }

        /// <summary>
        /// A polyline (or indexed poly curve from IFC4), a composite curve for a poly curve, a
        /// trimmed circle for an arc, two half arcs for a circle; null for other curves.
        /// </summary>
        internal static IfcBoundedCurve convertBoundedCurve(DatabaseIfc db, Curve curve, ConvertCurveOptions options, List<int> ids)
        {
            // A null curve gives null, as does any curve that none of the cases below accept.
            if (curve == null)
                return null;
            double tol = options.Tolerance;
            // The polyline test comes first. So a line, a polyline curve, or a poly curve made
            // only of straight segments becomes a polyline (or indexed curve) rather than a
            // composite curve.
            if (curve.TryGetPolyline(out Polyline polyline))
                return CreateFromPolyline(db, polyline, tol, ids);
            // A mixed poly curve is converted segment by segment, each segment going through this
            // method again.
            if (curve is PolyCurve polyCurve)
                return new IfcCompositeCurve(db, polyCurve, options, ids);
            // Without favourArcs only ArcCurve instances are tried. With it, for example a NURBS
            // curve that matches an arc within Tolerance also becomes an arc.
            if ((options.favourArcs || curve is ArcCurve) && curve.TryGetArc(out Arc arc, tol))
            {
                if (!arc.IsCircle)
                    return new IfcTrimmedCurve(db, arc, options, ids);
                // A full circle becomes two half arcs in the arc's plane, from 0 to π and from π
                // to 2π. Each half then comes back here through the composite constructor as an
                // ArcCurve and becomes an IfcTrimmedCurve.
                Circle circle = new Circle(arc.Plane, arc.Radius);
                PolyCurve halves = new PolyCurve();
                halves.Append(new Arc(circle, new Interval(0, Math.PI)));
                halves.Append(new Arc(circle, new Interval(Math.PI, 2 * Math.PI)));
                return new IfcCompositeCurve(db, halves, options, ids);
            }
            // Free NURBS and other curves give null. IfcCompositeCurve skips such segments.
            return null;
        }
    }

    [Serializable]
    public class IfcPolyline : IfcBoundedCurve
    {
        internal List<IfcCartesianPoint> mPoints = new List<IfcCartesianPoint>();
        internal IfcPolyline() : base() { }
        /// <summary>
        /// Takes its database from the first point, so an empty sequence throws in First(). Only
        /// the polyline's own id is recorded.
        /// </summary>
        public IfcPolyline(IEnumerable<IfcCartesianPoint> points, List<int> ids) : base(points.First().Database)
        {
            mPoints.AddRange(points);
            if (ids != null)
                ids.Add(StepId);
        }
        public IfcPolyline(DatabaseIfc db, Line line, List<int> ids) : base(db)
        {
            // Each end point records its id before the polyline does.
            mPoints.Add(new IfcCartesianPoint(db, line.From, ids));
            mPoints.Add(new IfcCartesianPoint(db, line.To, ids));
            if (ids != null)
                ids.Add(StepId);
        }
        /// <summary>
        /// Builds a PolylineCurve through the points' locations; 2D points get Z 0.
        /// </summary>
        internal override Curve CreateCurve(double tol, double dev) { return new PolylineCurve(mPoints.Select(x => x.Location)); }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(mPoints); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            mPoints.AddRange(extractObjects<IfcCartesianPoint>(str, ref pos, len, dictionary));
        }
    }

    [Serializable]
    public class IfcIndexedPolyCurve : IfcBoundedCurve
    {
        internal IfcCartesianPointList mPoints;
        public IfcCartesianPointList Points { get { return mPoints; } }
        internal IfcIndexedPolyCurve() : base() { }
        /// <summary>
        /// Takes its database from the point list. No ids are recorded, so the caller must record
        /// them.
        /// </summary>
        public IfcIndexedPolyCurve(IfcCartesianPointList points) : base(points.Database) { mPoints = points; }
        /// <summary>
        /// Straight segments through every point in order. Arc segments are never read, so none
        /// appear here.
        /// </summary>
        internal override Curve CreateCurve(double tol, double dev) { return new PolylineCurve(mPoints.mPoints); }
        /// <summary>
        /// Points; no Segments (straight lines through all points) and no SelfIntersect.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(mPoints) + ",$,$"; }
        /// <summary>
        /// Points; Segments and SelfIntersect are not held.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            mPoints = extractObject<IfcCartesianPointList>(str, ref pos, len, dictionary);
            // Skips Segments and then SelfIntersect, so pos ends past this entity's last two
            // attributes.
            ParserSTEP.StripField(str, ref pos, len);
            ParserSTEP.StripField(str, ref pos, len);
        }
    }

    /// <summary>
    /// An arc: its basis circle trimmed by start and end points. SenseAgreement false runs the
    /// arc clockwise about the circle's axis.
    /// </summary>
    [Serializable]
    public class IfcTrimmedCurve : IfcBoundedCurve
    {
        /// <summary>
        /// Always a circle here; the two trims are points lying on it.
        /// </summary>
        internal IfcCircle mBasisCurve;
        internal IfcCartesianPoint mTrim1, mTrim2;
        /// <summary>
        /// True runs the arc counter-clockwise about the circle's normal from Trim1 to Trim2.
        /// </summary>
        internal bool mSenseAgreement = true;

        /// <summary>
        /// ForceTo2D writes the circle with a 2D placement; an arc turning clockwise in XY then
        /// has SenseAgreement false.
        /// </summary>
        internal IfcTrimmedCurve() : base() { }
        internal IfcTrimmedCurve(DatabaseIfc db, Arc arc, ConvertCurveOptions options, List<int> ids) : base(db)
        {
            IfcAxis2Placement placement;
            if (options.ForceTo2D)
            {
                Vector3d x = arc.Plane.XAxis;
                // An arc whose normal points down runs clockwise seen from +Z, so sense is false.
                // A vertical arc plane (normal Z of 0) counts as agreeing.
                mSenseAgreement = arc.Plane.ZAxis.Z >= 0;
                // When sense agrees, the arc's X axis is flattened into XY (and unitized by the 2D
                // placement). Otherwise the circle uses world X and the trims alone fix where the
                // arc starts and ends.
                placement = new IfcAxis2Placement2D(db, new Point2d(arc.Center.X, arc.Center.Y), mSenseAgreement ? new Vector2d(x.X, x.Y) : new Vector2d(1, 0), ids);
                mTrim1 = new IfcCartesianPoint(db, new Point2d(arc.StartPoint.X, arc.StartPoint.Y), ids);
                mTrim2 = new IfcCartesianPoint(db, new Point2d(arc.EndPoint.X, arc.EndPoint.Y), ids);
            }
            else
            {
                // The 3D case keeps the arc's own plane, normal included, so sense always stays
                // true.
                placement = new IfcAxis2Placement3D(db, arc.Plane, ids);
                mTrim1 = new IfcCartesianPoint(db, arc.StartPoint, ids);
                mTrim2 = new IfcCartesianPoint(db, arc.EndPoint, ids);
            }
            // The circle takes its database from the placement and adds no id of its own; it is
            // recorded below.
            mBasisCurve = new IfcCircle(placement, arc.Radius);
            if (ids != null)
            {
                // The basis circle's id goes in after the placement's and the trims' ids, and the
                // curve's own id is last.
                ids.Add(mBasisCurve.StepId);
                ids.Add(StepId);
            }
        }
        internal override Curve CreateCurve(double tol, double dev)
        {
            Circle circle = new Circle(mBasisCurve.placementPlane(), mBasisCurve.Radius);
            // The trim angles come from Atan2, in the range -π to π. With sense false, the arc is
            // built counter-clockwise from Trim2 to Trim1.
            double start = angle(circle.Plane, mSenseAgreement ? mTrim1 : mTrim2), end = angle(circle.Plane, mSenseAgreement ? mTrim2 : mTrim1);
            // For example, trims at 170° and -170° give an arc from 170° to 190°, which spans 20°.
            // Equal trims give a full circle.
            if (end <= start)
                end += 2 * Math.PI;
            Curve curve = new ArcCurve(new Arc(circle, new Interval(start, end)));
            // Reversing makes the reversed arc run from Trim1 to Trim2, as written. For example,
            // centre (0,0), Trim1 (1,0) and Trim2 (0,-1) give -90° to 0°, which is reversed into a
            // quarter turn clockwise.
            if (!mSenseAgreement)
                curve.Reverse();
            return curve;
        }
        private static double angle(Plane plane, IfcCartesianPoint point)
        {
            // The point is taken into the plane's own coordinates. Its distance from the centre
            // and its height above the plane do not affect the angle.
            plane.RemapToPlaneSpace(point.Location, out Point3d local);
            return Math.Atan2(local.Y, local.X);
        }
        /// <summary>
        /// BasisCurve, Trim1, Trim2, SenseAgreement, MasterRepresentation (the trims are points).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(mBasisCurve) + ",(" + ParserSTEP.LinkToString(mTrim1) + "),(" + ParserSTEP.LinkToString(mTrim2) + ")," + ParserSTEP.BoolToString(mSenseAgreement) + ",.CARTESIAN."; }
        /// <summary>
        /// The trims' points (parameter values are not held); MasterRepresentation is not held.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            mBasisCurve = extractObject<IfcCircle>(str, ref pos, len, dictionary);
            // Each trim is a bracketed select list, and only the first point found in it is kept.
            mTrim1 = extractObjects<IfcCartesianPoint>(str, ref pos, len, dictionary).FirstOrDefault();
            mTrim2 = extractObjects<IfcCartesianPoint>(str, ref pos, len, dictionary).FirstOrDefault();
            mSenseAgreement = ParserSTEP.StripBool(str, ref pos, len);
            // Skips MasterRepresentation so pos moves past the record's last attribute.
            ParserSTEP.StripField(str, ref pos, len);
        }
    }

    [Serializable]
    public abstract class IfcConic : IfcCurve
    {
        /// <summary>
        /// Either a 2D or a 3D axis placement, held as the select interface.
        /// </summary>
        internal IfcAxis2Placement mPosition;
        public IfcAxis2Placement Position { get { return mPosition; } set { mPosition = value; } }
        protected IfcConic() : base() { }
        protected IfcConic(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// Any IfcPlacement resolves through its own Plane(). A null position gives world XY.
        /// </summary>
        internal Plane placementPlane() { return mPosition is IfcPlacement p ? p.Plane() : Plane.WorldXY; }
        /// <summary>
        /// The select is cast to BaseClassIfc so it can be written as a link.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(mPosition as BaseClassIfc); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Read as IfcPlacement and then cast to the select, so a placement that is not an
            // IfcAxis2Placement becomes null.
            mPosition = extractObject<IfcPlacement>(str, ref pos, len, dictionary) as IfcAxis2Placement;
        }
    }
    /// <summary>
    /// Without a placement of its own the circle is centred at the origin in the world XY plane.
    /// </summary>
    [Serializable]
    public class IfcCircle : IfcConic
    {
        internal double mRadius;
        public double Radius { get { return mRadius; } set { mRadius = value; } }
        internal IfcCircle() : base() { }
        /// <summary>
        /// Takes its database from the placement, which must therefore be a BaseClassIfc.
        /// </summary>
        public IfcCircle(IfcAxis2Placement position, double radius) : base(((BaseClassIfc)position).Database) { mPosition = position; mRadius = radius; }
        /// <summary>
        /// Uses the factory's shared XY placement instead of making a new one.
        /// </summary>
        public IfcCircle(DatabaseIfc db, double radius) : base(db) { mPosition = db.Factory.XYPlanePlacement; mRadius = radius; }
        /// <summary>
        /// A full circle as an ArcCurve in the placement plane, with the stored radius; tol and dev
        /// are not needed.
        /// </summary>
        internal override Curve CreateCurve(double tol, double dev) { return new ArcCurve(new Circle(placementPlane(), mRadius)); }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + formatDouble(mRadius); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            mRadius = ParserSTEP.StripDouble(str, ref pos, len);
        }
    }

    /// <summary>
    /// Segments joined end to end.
    /// </summary>
    [Serializable]
    public class IfcCompositeCurve : IfcBoundedCurve
    {
        internal SET<IfcSegment> mSegments = new SET<IfcSegment>();
        public SET<IfcSegment> Segments { get { return mSegments; } }

        protected IfcCompositeCurve() : base() { }
        /// <summary>
        /// One segment per segment of the poly curve that converts (see convertBoundedCurve).
        /// </summary>
        public IfcCompositeCurve(DatabaseIfc db, PolyCurve polyCurve, ConvertCurveOptions options, List<int> ids) : base(db)
        {
            // Segments that do not convert are skipped. So the composite can have gaps, or no
            // segments at all if none convert.
            for (int i = 0; i < polyCurve.SegmentCount; i++)
            {
                IfcBoundedCurve parent = convertBoundedCurve(db, polyCurve.SegmentCurve(i), options, ids);
                if (parent == null)
                    continue;
                // Each segment is marked CONTINUOUS with the same sense, whatever the actual joint
                // between its ends.
                IfcCompositeCurveSegment segment = new IfcCompositeCurveSegment(IfcTransitionCode.CONTINUOUS, true, parent);
                mSegments.Add(segment);
                // Each segment's id comes after the ids of its parent curve.
                if (ids != null)
                    ids.Add(segment.StepId);
            }
            if (ids != null)
                ids.Add(StepId);
        }
        /// <summary>
        /// Appends each segment's curve in order and leaves out null ones. With no segments the
        /// result is an empty PolyCurve, not null.
        /// </summary>
        internal override Curve CreateCurve(double tol, double dev)
        {
            PolyCurve result = new PolyCurve();
            foreach (IfcSegment segment in mSegments)
            {
                Curve c = segment.CreateCurve(tol, dev);
                if (c != null)
                    result.Append(c);
            }
            return result;
        }
        /// <summary>
        /// Segments, SelfIntersect (not known: .U.).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(mSegments) + ",.U."; }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            mSegments.AddRange(extractObjects<IfcSegment>(str, ref pos, len, dictionary));
            // Skips SelfIntersect, which is not held.
            ParserSTEP.StripField(str, ref pos, len);
        }
    }

    [Serializable]
    public abstract class IfcSegment : IfcGeometricRepresentationItem
    {
        /// <summary>
        /// Defaults to CONTINUOUS, the value the composite constructor also uses.
        /// </summary>
        internal IfcTransitionCode mTransition = IfcTransitionCode.CONTINUOUS;
        protected IfcSegment() : base() { }
        protected IfcSegment(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// Returns a Rhino curve for the segment, or null when it cannot be made. IfcCompositeCurve
        /// leaves out null curves.
        /// </summary>
        internal abstract Curve CreateCurve(double tol, double dev);
        /// <summary>
        /// Transition is the first attribute of every segment; subclasses add theirs after it.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.EnumToString(mTransition); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            mTransition = ParserSTEP.StripEnum<IfcTransitionCode>(str, ref pos, len);
        }
    }
    [Serializable]
    public class IfcCompositeCurveSegment : IfcSegment
    {
        internal bool mSameSense = true;
        internal IfcCurve mParentCurve;
        public IfcCurve ParentCurve { get { return mParentCurve; } }
        internal IfcCompositeCurveSegment() : base() { }
        /// <summary>
        /// Takes its database from the parent curve. No ids are recorded here, so the composite
        /// curve records them.
        /// </summary>
        public IfcCompositeCurveSegment(IfcTransitionCode transition, bool sameSense, IfcCurve parentCurve) : base(parentCurve.Database)
        {
            mTransition = transition;
            mSameSense = sameSense;
            mParentCurve = parentCurve;
        }
        internal override Curve CreateCurve(double tol, double dev)
        {
            Curve c = mParentCurve.CreateCurve(tol, dev);
            // With SameSense false, the parent's curve is reversed so the segment runs against it.
            if (c != null && !mSameSense)
                c.Reverse();
            return c;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.BoolToString(mSameSense) + "," + ParserSTEP.LinkToString(mParentCurve); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // SameSense comes before ParentCurve, after the Transition the base has already read.
            mSameSense = ParserSTEP.StripBool(str, ref pos, len);
            mParentCurve = extractObject<IfcCurve>(str, ref pos, len, dictionary);
        }
    }
    /// <summary>
    /// The part of ParentCurve from SegmentStart over SegmentLength (lengths along the curve),
    /// moved so that its start point and tangent lie on Placement's origin and X axis.
    /// </summary>
    [Serializable]
    public class IfcCurveSegment : IfcSegment
    {
        public IfcPlacement Placement { get; set; }
        public double SegmentStart { get; set; }
        public double SegmentLength { get; set; }
        public IfcCurve ParentCurve { get; set; }
        internal IfcCurveSegment() : base() { }
        internal override Curve CreateCurve(double tol, double dev)
        {
            Curve parent = ParentCurve == null ? null : ParentCurve.CreateCurve(tol, dev);
            if (parent == null || Placement == null)
                return null;
            // A negative length runs back from SegmentStart. For example, start 10 and length -4
            // trim lengths 6 to 10, and the piece is reversed below so it runs from 10 back to 6.
            double start = Math.Min(SegmentStart, SegmentStart + SegmentLength), end = Math.Max(SegmentStart, SegmentStart + SegmentLength);
            // Lengths are turned into curve parameters. A length the curve cannot map gives null.
            if (!parent.LengthParameter(start, out double t0) || !parent.LengthParameter(end, out double t1))
                return null;
            Curve piece = parent.Trim(t0, t1);
            if (piece == null)
                return null;
            if (SegmentLength < 0)
                piece.Reverse();
            // The start frame has X along the tangent and Y to its left in plan (Z × tangent). A
            // vertical tangent has no plan side, so world Y is used.
            Vector3d tangent = piece.TangentAtStart;
            Vector3d side = Vector3d.CrossProduct(Vector3d.ZAxis, tangent);
            if (side.IsZero)
                side = Vector3d.YAxis;
            Plane startPlane = new Plane(piece.PointAtStart, tangent, side);
            // Read right to left: the first factor takes the piece into startPlane's own
            // coordinates, with its start at the origin and its tangent along X. The second lays
            // those coordinates onto the Placement plane.
            piece.Transform(Transform.ChangeBasis(Placement.Plane(), Plane.WorldXY) * Transform.ChangeBasis(Plane.WorldXY, startPlane));
            return piece;
        }
    }

    /// <summary>
    /// Alignment curve in height; evaluated as the 3D curve of its segments.
    /// </summary>
    [Serializable]
    public class IfcGradientCurve : IfcCompositeCurve
    {
        public IfcBoundedCurve BaseCurve { get; set; }
        internal IfcGradientCurve() : base() { }
        /// <summary>
        /// Point and tangent at the distance along the curve (cached in cache by StepId), with
        /// the Y axis level and to the left; Unset when the distance is off the curve.
        /// </summary>
        internal Plane GradientPlaneAtLength(double distanceAlong, out Point3d basePoint, out Vector3d tangent, double tol, Dictionary<int, Curve> cache)
        {
            // Both outputs are set to Unset first, so they stay Unset on every failing path.
            basePoint = Point3d.Unset;
            tangent = Vector3d.Unset;
            // The cache belongs to the caller and must not be null; it is keyed by StepId so the
            // curve is built only once. A curve that fails is cached as null, and later calls fail
            // without trying again.
            if (!cache.TryGetValue(StepId, out Curve c))
                cache[StepId] = c = CreateCurve(tol, tol);
            if (c == null || !c.LengthParameter(distanceAlong, out double t))
                return Plane.Unset;
            basePoint = c.PointAt(t);
            tangent = c.TangentAt(t);
            // X is the tangent, including its slope. Y is Z × tangent, so for example tangent
            // (1,0,0.1) gives Y (0,1,0), which is level.
            return new Plane(basePoint, tangent, Vector3d.CrossProduct(Vector3d.ZAxis, tangent));
        }
    }
    [Serializable]
    public class IfcSegmentedReferenceCurve : IfcCompositeCurve
    {
        public IfcBoundedCurve BaseCurve { get; set; }
        public IfcPlacement EndPoint { get; set; }
        internal IfcSegmentedReferenceCurve() : base() { }
    }
    [Serializable]
    public abstract class IfcOffsetCurve : IfcCurve
    {
        protected IfcOffsetCurve() : base() { }
    }
    [Serializable]
    public class IfcEdgeCurve : IfcRepresentationItem { }
    [Serializable]
    public class IfcPointByDistanceExpression : IfcGeometricRepresentationItem { }
    #endregion

    #region Solids
    [Serializable]
    public abstract class IfcSolidModel : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        protected IfcSolidModel() : base() { }
        protected IfcSolidModel(DatabaseIfc db) : base(db) { }
        protected IfcSolidModel(DatabaseIfc db, IfcSolidModel s, DuplicateOptions options) : base(db, s, options) { }
    }
    [Serializable]
    public abstract class IfcSectionedSolid : IfcSolidModel
    {
        protected IfcSectionedSolid() : base() { }
    }

    /// <summary>
    /// A profile swept through space; the profile lies in the XY plane of Position.
    /// </summary>
    [Serializable]
    public abstract class IfcSweptAreaSolid : IfcSolidModel
    {
        internal IfcProfileDef mSweptArea;
        internal IfcAxis2Placement3D mPosition;
        public IfcProfileDef SweptArea { get { return mSweptArea; } set { mSweptArea = value; } }
        public IfcAxis2Placement3D Position { get { return mPosition; } set { mPosition = value; } }

        protected IfcSweptAreaSolid() : base() { }
        /// <summary>
        /// The profile and the position are duplicated into db through the factory with the same
        /// options.
        /// </summary>
        protected IfcSweptAreaSolid(DatabaseIfc db, IfcSweptAreaSolid s, DuplicateOptions options) : base(db, s, options)
        {
            mSweptArea = db.Factory.Duplicate(s.mSweptArea, options) as IfcProfileDef;
            mPosition = db.Factory.Duplicate(s.mPosition, options) as IfcAxis2Placement3D;
        }
        /// <summary>
        /// The solid takes the profile's database, and its position stays null, which counts as the
        /// parent's own frame.
        /// </summary>
        protected IfcSweptAreaSolid(IfcProfileDef profile) : base(profile.Database) { mSweptArea = profile; }
        protected IfcSweptAreaSolid(IfcProfileDef profile, IfcAxis2Placement3D position) : this(profile) { mPosition = position; }
        /// <summary>
        /// Records the placement's ids and then the solid's own.
        /// </summary>
        protected IfcSweptAreaSolid(IfcProfileDef profile, Plane position, List<int> ids) : this(profile)
        {
            // Database here was set from the profile by this(profile). The placement's ids come
            // before the solid's.
            mPosition = new IfcAxis2Placement3D(Database, position, ids);
            if (ids != null)
                ids.Add(StepId);
        }

        /// <summary>
        /// Maps the solid's local coordinates to its parent's; the identity without a position.
        /// </summary>
        internal Transform PlacementTransform() { return mPosition == null ? Transform.Identity : Transform.ChangeBasis(mPosition.Plane(), Plane.WorldXY); }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(mSweptArea) + "," + ParserSTEP.LinkToString(mPosition); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            mSweptArea = extractObject<IfcProfileDef>(str, ref pos, len, dictionary);
            mPosition = extractObject<IfcAxis2Placement3D>(str, ref pos, len, dictionary);
        }
        /// <summary>
        /// The StepId of the axis direction, or 0 when there is no position or the axis is the
        /// world Z axis left out.
        /// </summary>
        internal virtual int IdDirection() { return mPosition == null || mPosition.Axis == null ? 0 : mPosition.Axis.StepId; }
        /// <summary>
        /// The same profile and an equivalent position.
        /// </summary>
        internal override bool IsEquivalent(BaseClassIfc item, double tolerance)
        {
            IfcSweptAreaSolid solid = item as IfcSweptAreaSolid;
            // Profiles are compared by reference, so two equal profiles that are different
            // entities are not equivalent.
            if (solid == null || !base.IsEquivalent(item, tolerance) || solid.mSweptArea != mSweptArea)
                return false;
            // Two null positions match. A null and a non-null position do not, even if the
            // non-null one sits at the world origin.
            if (mPosition == null || solid.mPosition == null)
                return mPosition == solid.mPosition;
            return mPosition.IsEquivalent(solid.mPosition, tolerance);
        }
    }
    /// <summary>
    /// Reading a tapered extrusion into Tekla belongs to the IFC import, not implemented yet.
    /// </summary>
    [Serializable]
    public class IfcExtrudedAreaSolidTapered : IfcExtrudedAreaSolid
    {
        internal IfcExtrudedAreaSolidTapered() : base() { }
        internal Tekla.Structures.Model.Part ToTeklaTaperedPart(Guid guid, string guidstr, Transform t, Structure.TEKLA.TEKLAPart.GenerateOptions options)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// A profile swept along Directrix, its X axis kept towards FixedReference.
    /// </summary>
    [Serializable]
    public class IfcFixedReferenceSweptAreaSolid : IfcSweptAreaSolid
    {
        public IfcCurve Directrix { get; set; }
        public IfcDirection FixedReference { get; set; }
        internal IfcFixedReferenceSweptAreaSolid() : base() { }
        /// <summary>
        /// The position stays null. The solid takes the profile's database and records only its own
        /// id.
        /// </summary>
        internal IfcFixedReferenceSweptAreaSolid(IfcProfileDef profile, IfcCurve directrix, IfcDirection fixedReference, List<int> ids) : base(profile)
        {
            Directrix = directrix;
            FixedReference = fixedReference;
            if (ids != null)
                ids.Add(StepId);
        }
        /// <summary>
        /// Directrix, StartParam and EndParam (none: the whole directrix), FixedReference.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(Directrix) + ",$,$," + ParserSTEP.LinkToString(FixedReference); }
        /// <summary>
        /// StartParam and EndParam are not held.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            Directrix = extractObject<IfcCurve>(str, ref pos, len, dictionary);
            ParserSTEP.StripField(str, ref pos, len);
            ParserSTEP.StripField(str, ref pos, len);
            // FixedReference comes after the two parameters skipped above.
            FixedReference = extractObject<IfcDirection>(str, ref pos, len, dictionary);
        }
    }

    [Serializable]
    public class IfcBooleanResult : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        public IfcBooleanOperator Operator { get; set; }
        public IfcBooleanOperand FirstOperand { get; set; }
        public IfcBooleanOperand SecondOperand { get; set; }
        internal IfcBooleanResult() : base() { }
        /// <summary>
        /// Takes its database from the first operand, which must be a BaseClassIfc.
        /// </summary>
        public IfcBooleanResult(IfcBooleanOperator op, IfcBooleanOperand first, IfcBooleanOperand second) : base(((BaseClassIfc)first).Database)
        {
            Operator = op;
            FirstOperand = first;
            SecondOperand = second;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.EnumToString(Operator) + "," + ParserSTEP.LinkToString(FirstOperand as BaseClassIfc) + "," + ParserSTEP.LinkToString(SecondOperand as BaseClassIfc); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            Operator = ParserSTEP.StripEnum<IfcBooleanOperator>(str, ref pos, len);
            // Operands are resolved as BaseClassIfc and then cast, so a reference to anything that
            // is not an operand becomes null.
            FirstOperand = extractObject<BaseClassIfc>(str, ref pos, len, dictionary) as IfcBooleanOperand;
            SecondOperand = extractObject<BaseClassIfc>(str, ref pos, len, dictionary) as IfcBooleanOperand;
        }
        public override List<T> Extract<T>()
        {
            // Adds both operands' results after the base's own, going down through nested boolean
            // results. Both operands must be set, because each is cast and called directly.
            List<T> result = base.Extract<T>();
            result.AddRange(((BaseClassIfc)FirstOperand).Extract<T>());
            result.AddRange(((BaseClassIfc)SecondOperand).Extract<T>());
            return result;
        }
    }
    /// <summary>
    /// The first operand with the half space taken away.
    /// </summary>
    [Serializable]
    public class IfcBooleanClippingResult : IfcBooleanResult
    {
        internal IfcBooleanClippingResult() : base() { }
        /// <summary>
        /// The operator is always DIFFERENCE, and the second operand is the half space.
        /// </summary>
        public IfcBooleanClippingResult(IfcBooleanOperand first, IfcHalfSpaceSolid second) : base(IfcBooleanOperator.DIFFERENCE, first, second) { }
    }
    [Serializable]
    public class IfcPlane : IfcGeometricRepresentationItem
    {
        public IfcAxis2Placement3D Position { get; set; }
        internal IfcPlane() : base() { }
        /// <summary>
        /// The plane takes its database from its placement.
        /// </summary>
        public IfcPlane(IfcAxis2Placement3D position) : base(position.Database) { Position = position; }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(Position); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            Position = extractObject<IfcAxis2Placement3D>(str, ref pos, len, dictionary);
        }
    }
    /// <summary>
    /// The half of space on one side of a plane: the side away from the plane's normal when
    /// AgreementFlag is true, the side of the normal when it is false.
    /// </summary>
    [Serializable]
    public class IfcHalfSpaceSolid : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        public IfcPlane BaseSurface { get; set; }
        public bool AgreementFlag { get; set; }
        internal IfcHalfSpaceSolid() : base() { }
        public IfcHalfSpaceSolid(DatabaseIfc db, Plane plane, bool agreementFlag, List<int> ids) : base(db)
        {
            // Builds the placement from the Rhino plane. Its ids come first, then the plane's,
            // then the half space's.
            BaseSurface = new IfcPlane(new IfcAxis2Placement3D(db, plane, ids));
            AgreementFlag = agreementFlag;
            if (ids != null)
            {
                ids.Add(BaseSurface.StepId);
                ids.Add(StepId);
            }
        }
        /// <summary>
        /// BaseSurface is written first, then AgreementFlag, in STEP order.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(BaseSurface) + "," + ParserSTEP.BoolToString(AgreementFlag); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            BaseSurface = extractObject<IfcPlane>(str, ref pos, len, dictionary);
            AgreementFlag = ParserSTEP.StripBool(str, ref pos, len);
        }
    }
    [Serializable]
    public class IfcCsgSolid : IfcSolidModel
    {
        public IfcBooleanResult TreeRootExpression { get; set; }
        internal IfcCsgSolid() : base() { }
        /// <summary>
        /// Takes its database from the root boolean result.
        /// </summary>
        public IfcCsgSolid(IfcBooleanResult root) : base(root.Database) { TreeRootExpression = root; }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(TreeRootExpression); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            TreeRootExpression = extractObject<IfcBooleanResult>(str, ref pos, len, dictionary);
        }
        public override List<T> Extract<T>()
        {
            List<T> result = base.Extract<T>();
            // Goes down through the whole boolean tree from the root, which must be set.
            result.AddRange(TreeRootExpression.Extract<T>());
            return result;
        }
    }
    #endregion

    #region Representations
    /// <summary>
    /// The world coordinate system is the database's world XY placement; no true north is given.
    /// </summary>
    [Serializable]
    public class IfcGeometricRepresentationContext : BaseClassIfc
    {
        /// <summary>
        /// Defaults: empty identifier, type "Model", 3 dimensions; Precision starts at 0.
        /// </summary>
        public string ContextIdentifier { get; set; } = "";
        public string ContextType { get; set; } = "Model";
        public int CoordinateSpaceDimension { get; set; } = 3;
        public double Precision { get; set; }
        public IfcAxis2Placement WorldCoordinateSystem { get; set; }
        internal IfcGeometricRepresentationContext() : base() { }
        protected IfcGeometricRepresentationContext(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// Sets the dimension and precision given. The world coordinate system is the factory's
        /// shared XY placement.
        /// </summary>
        internal IfcGeometricRepresentationContext(DatabaseIfc db, int dimension, double precision) : base(db)
        {
            CoordinateSpaceDimension = dimension;
            Precision = precision;
            WorldCoordinateSystem = db.Factory.XYPlanePlacement;
        }
        /// <summary>
        /// ContextIdentifier, ContextType, CoordinateSpaceDimension, Precision, WorldCoordinateSystem, TrueNorth.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // The trailing "$" is TrueNorth, which is never written.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.StringToString(ContextIdentifier) + "," + ParserSTEP.StringToString(ContextType) + "," + CoordinateSpaceDimension + "," + formatDouble(Precision) + "," + ParserSTEP.LinkToString(WorldCoordinateSystem as BaseClassIfc) + ",$";
        }
        /// <summary>
        /// TrueNorth is not held. A sub context's derived "*" leave the dimension as it is and
        /// give no precision or world coordinate system.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ContextIdentifier = ParserSTEP.StripString(str, ref pos, len);
            ContextType = ParserSTEP.StripString(str, ref pos, len);
            if (int.TryParse(ParserSTEP.StripField(str, ref pos, len), out int dimension))
                CoordinateSpaceDimension = dimension;
            Precision = ParserSTEP.StripDouble(str, ref pos, len);
            // Read as IfcPlacement and then cast to the select, so anything else gives null.
            WorldCoordinateSystem = extractObject<IfcPlacement>(str, ref pos, len, dictionary) as IfcAxis2Placement;
            ParserSTEP.StripField(str, ref pos, len);
        }
    }
    [Serializable]
    public class IfcGeometricRepresentationSubContext : IfcGeometricRepresentationContext
    {
        /// <summary>
        /// Each name becomes the ContextIdentifier string of a sub context, for example Body
        /// becomes "Body".
        /// </summary>
        public enum SubContextIdentifier { Annotation, Axis, Body, Box, Clearance, CoG, FootPrint, Lighting, Profile, Reference, SurveyPoints }
        public IfcGeometricRepresentationContext ParentContext { get; private set; }
        internal IfcGeometricRepresentationSubContext() : base() { }
        /// <summary>
        /// Copies the parent's type, dimension and precision. WorldCoordinateSystem stays null,
        /// because the record writes "*" for it.
        /// </summary>
        internal IfcGeometricRepresentationSubContext(IfcGeometricRepresentationContext parent, SubContextIdentifier identifier) : base(parent.Database)
        {
            ParentContext = parent;
            ContextIdentifier = identifier.ToString();
            ContextType = parent.ContextType;
            CoordinateSpaceDimension = parent.CoordinateSpaceDimension;
            Precision = parent.Precision;
        }
        /// <summary>
        /// ContextIdentifier and ContextType, "*" for the four attributes derived from the parent,
        /// then ParentContext, TargetScale (none), TargetView (model view), UserDefinedTargetView
        /// (none). The context's own values are not written, so the base is not called.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return "," + ParserSTEP.StringToString(ContextIdentifier) + "," + ParserSTEP.StringToString(ContextType) + ",*,*,*,*," + ParserSTEP.LinkToString(ParentContext) + ",$,.MODEL_VIEW.,$";
        }
        /// <summary>
        /// After the context's attributes: ParentContext, whose dimension and precision are taken
        /// as the constructor does; TargetScale, TargetView and UserDefinedTargetView are not held.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Comes after the six context attributes read by the base, the "*" fields among them.
            ParentContext = extractObject<IfcGeometricRepresentationContext>(str, ref pos, len, dictionary);
            if (ParentContext != null)
            {
                CoordinateSpaceDimension = ParentContext.CoordinateSpaceDimension;
                Precision = ParentContext.Precision;
            }
            // Skips TargetScale, TargetView and UserDefinedTargetView so pos ends past the record.
            ParserSTEP.StripField(str, ref pos, len);
            ParserSTEP.StripField(str, ref pos, len);
            ParserSTEP.StripField(str, ref pos, len);
        }
    }

    [Serializable]
    public abstract class IfcRepresentation : BaseClassIfc
    {
        /// <summary>
        /// Empty by default. IfcShapeRepresentation sets the identifier from the context and the
        /// type from the item.
        /// </summary>
        internal string mRepresentationIdentifier = "", mRepresentationType = "";
        public IfcGeometricRepresentationContext ContextOfItems { get; set; }
        public SET<IfcRepresentationItem> Items { get; } = new SET<IfcRepresentationItem>();
        protected IfcRepresentation() : base() { }
        protected IfcRepresentation(IfcGeometricRepresentationContext context) : base(context.Database) { ContextOfItems = context; }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // ContextOfItems, RepresentationIdentifier, RepresentationType, then Items, in STEP
            // order.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(ContextOfItems) + "," + ParserSTEP.StringToString(mRepresentationIdentifier) + "," + ParserSTEP.StringToString(mRepresentationType) + "," + ParserSTEP.ListLinksToString(Items);
        }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ContextOfItems = extractObject<IfcGeometricRepresentationContext>(str, ref pos, len, dictionary);
            mRepresentationIdentifier = ParserSTEP.StripString(str, ref pos, len);
            mRepresentationType = ParserSTEP.StripString(str, ref pos, len);
            Items.AddRange(extractObjects<IfcRepresentationItem>(str, ref pos, len, dictionary));
        }
        public override List<T> Extract<T>()
        {
            // Gathers the base's results, then each item's in turn.
            List<T> result = base.Extract<T>();
            foreach (IfcRepresentationItem item in Items)
                result.AddRange(item.Extract<T>());
            return result;
        }
    }
    /// <summary>
    /// The identifier is the context's (Body, Axis, Profile...); the type names the kind of item.
    /// </summary>
    [Serializable]
    public class IfcShapeRepresentation : IfcRepresentation
    {
        internal IfcShapeRepresentation() : base() { }
        public IfcShapeRepresentation(IfcGeometricRepresentationContext context, IfcRepresentationItem item) : base(context)
        {
            // For example, a Body sub context gives the identifier "Body", and a Profile context
            // gives "Profile".
            mRepresentationIdentifier = context.ContextIdentifier;
            Items.Add(item);
            // Subclasses are tested before their bases: a clipping result is a boolean result, and
            // a fixed reference solid is a swept solid. Any item not listed leaves the type empty.
            if (item is IfcBooleanClippingResult)
                mRepresentationType = "Clipping";
            else if (item is IfcBooleanResult || item is IfcCsgSolid)
                mRepresentationType = "CSG";
            else if (item is IfcFixedReferenceSweptAreaSolid)
                mRepresentationType = "AdvancedSweptSolid";
            else if (item is IfcSweptAreaSolid)
                mRepresentationType = "SweptSolid";
            else if (item is IfcGeometricCurveSet)
                mRepresentationType = "GeometricCurveSet";
            else if (item is IfcCurve)
                mRepresentationType = context.CoordinateSpaceDimension == 2 || mRepresentationIdentifier == "Profile" ? "Curve2D" : "Curve3D";
        }
    }
    [Serializable]
    public class IfcProductDefinitionShape : BaseClassIfc
    {
        public SET<IfcShapeRepresentation> Representations { get; } = new SET<IfcShapeRepresentation>();
        internal IfcProductDefinitionShape() : base() { }
        /// <summary>
        /// The shape takes its database from the representation and starts with it as its only
        /// member.
        /// </summary>
        public IfcProductDefinitionShape(IfcShapeRepresentation representation) : base(representation.Database) { Representations.Add(representation); }
        /// <summary>
        /// Name and Description (none), Representations.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$,$," + ParserSTEP.ListLinksToString(Representations); }
        /// <summary>
        /// Name and Description are not held.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ParserSTEP.StripField(str, ref pos, len);
            ParserSTEP.StripField(str, ref pos, len);
            // Skips Name and Description, then reads the list of representations.
            Representations.AddRange(extractObjects<IfcShapeRepresentation>(str, ref pos, len, dictionary));
        }
        public override List<T> Extract<T>()
        {
            // Gathers the base's results, then those of each representation and its items.
            List<T> result = base.Extract<T>();
            foreach (IfcShapeRepresentation representation in Representations)
                result.AddRange(representation.Extract<T>());
            return result;
        }

        /// <summary>
        /// A shape of one Body representation holding the item; null for no item. Records the
        /// representation's and the shape's ids.
        /// </summary>
        internal static IfcProductDefinitionShape createFromRep(IfcRepresentationItem item, List<int> ids)
        {
            if (item == null)
                return null;
            // The Body sub context comes from the item's own database factory. The item is not
            // recorded in ids here, only the representation and the shape.
            IfcShapeRepresentation representation = new IfcShapeRepresentation(item.Database.Factory.SubContext(IfcGeometricRepresentationSubContext.SubContextIdentifier.Body), item);
            IfcProductDefinitionShape shape = new IfcProductDefinitionShape(representation);
            if (ids != null)
            {
                ids.Add(representation.StepId);
                // The representation's id comes first, then the shape's.
                ids.Add(shape.StepId);
            }
            return shape;
        }
        /// <summary>
        /// The Body shape of a set of curves (bolt axes).
        /// </summary>
        internal static IfcProductDefinitionShape makeShape(IfcGeometricCurveSet curveSet, List<int> ids) { return createFromRep(curveSet, ids); }
    }
    #endregion
}
