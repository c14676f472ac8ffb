/*
 * Models planar cross-sections that are written to and read back from STEP text and turned into
 * Rhino curves for geometry work. Each class's BuildStringSTEP appends its own attributes after
 * its base's, and parseFields reads them back in the same order, so the two must change together.
 * ProfileCurve gives the outer boundary; the bounding-box and placement helpers build on it, and
 * the parameterized kinds move it by their optional Position. CreateFromCurve goes the other way,
 * making a circle profile or an arbitrary closed profile from a Rhino curve.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    /// <summary>
    /// A cross-section in its own XY plane.
    /// </summary>
    [Serializable]
    public abstract class IfcProfileDef : BaseClassIfc
    {
        /// <summary>
        /// Never null, because the Name setter turns null into an empty string; an empty name is
        /// still written as a STEP string.
        /// </summary>
        internal string mProfileName = "";
        public string Name { get { return mProfileName; } set { mProfileName = value ?? ""; } }
        /// <summary>
        /// Filled by the IfcProfileProperties constructor, which adds itself here.
        /// </summary>
        public SET<IfcProfileProperties> HasProperties { get; } = new SET<IfcProfileProperties>();

        protected IfcProfileDef() : base() { }
        protected IfcProfileDef(DatabaseIfc db, string name) : base(db) { Name = name; }
        /// <summary>
        /// ProfileType (every profile here is an area), ProfileName.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",.AREA.," + ParserSTEP.StringToString(mProfileName); }
        /// <summary>
        /// ProfileType is not held.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Skips the ProfileType field, because BuildStringSTEP always writes .AREA.; it must
            // stay between the base fields and the name to keep the read order.
            ParserSTEP.StripField(str, ref pos, len);
            Name = ParserSTEP.StripString(str, ref pos, len);
        }

        /// <summary>
        /// The outer boundary; positioned applies the profile's own Position, where it has one.
        /// </summary>
        internal abstract Curve ProfileCurve(bool positioned, double tol);
        /// <summary>
        /// The box of the outer boundary carried by t; empty when there is no boundary.
        /// </summary>
        internal BoundingBox GetBoundingBox(bool accurate, Transform t, double tol)
        {
            // The positioned boundary is used, so the box includes any offset from Position.
            Curve curve = ProfileCurve(true, tol);
            if (curve == null)
                return BoundingBox.Empty;
            // The curve is transformed in place before its box is taken.
            curve.Transform(t);
            return curve.GetBoundingBox(accurate);
        }
        /// <summary>
        /// The box of the outer boundary carried by t, in the coordinates of plane.
        /// </summary>
        internal BoundingBox GetBoundingBox(Plane plane, Transform t, double tol)
        {
            Curve curve = ProfileCurve(true, tol);
            if (curve == null)
                return BoundingBox.Empty;
            curve.Transform(t);
            return curve.GetBoundingBox(plane);
        }
        /// <summary>
        /// The placement that puts this profile on the first curve (given in its plane's local
        /// coordinates): the profile's box must match the curve's box as it is or turned by 90
        /// degrees, and the placement moves the box centres together. Unset when neither fits.
        /// </summary>
        internal Plane FindPlacement(List<Curve> curves)
        {
            // Falls back to 0.0001 when the profile has no database.
            double tol = mDatabase == null ? 0.0001 : mDatabase.Tolerance;
            Curve own = ProfileCurve(true, tol);
            if (own == null || curves == null || curves.Count == 0 || curves[0] == null)
                return Plane.Unset;
            BoundingBox ownBox = own.GetBoundingBox(true), box = curves[0].GetBoundingBox(true);
            Vector3d ownSize = ownBox.Diagonal, size = box.Diagonal;
            Point3d ownCentre = ownBox.Center, centre = box.Center;
            // A same-orientation match; for example, a 2 by 1 profile centred at the origin and a
            // curve box from (3,0) to (5,1) give a plane at (4,0.5) with the world X and Y axes.
            // Both size differences must be strictly below tol.
            if (Math.Abs(ownSize.X - size.X) < tol && Math.Abs(ownSize.Y - size.Y) < tol)
                return new Plane(new Point3d(centre.X - ownCentre.X, centre.Y - ownCentre.Y, 0), Vector3d.XAxis, Vector3d.YAxis);
            // The quarter-turn case maps a profile point (x,y) to (ox - y, oy + x), so the origin
            // is solved to land the profile centre on the curve centre. For example, own centre
            // (1,0) and curve centre (4,1) give origin (4,0), and (4 - 0, 0 + 1) = (4,1).
            if (Math.Abs(ownSize.X - size.Y) < tol && Math.Abs(ownSize.Y - size.X) < tol)
                return new Plane(new Point3d(centre.X + ownCentre.Y, centre.Y - ownCentre.X, 0), Vector3d.YAxis, -Vector3d.XAxis);
            return Plane.Unset;
        }
        /// <summary>
        /// A circle profile for a circle (placed at its centre), otherwise an arbitrary closed
        /// profile of the converted curve; null when the curve does not convert.
        /// </summary>
        internal static IfcProfileDef CreateFromCurve(DatabaseIfc db, string name, Curve curve, IfcRepresentationItem.ConvertCurveOptions options, List<int> ids)
        {
            // Only the circle's radius and the X and Y of its centre are used, so its plane
            // orientation and Z are dropped. A Position is added only when the centre lies more
            // than the database tolerance from the origin.
            if (curve.TryGetCircle(out Circle circle, options.DeviationTolerance))
            {
                IfcCircleProfileDef circleProfile = new IfcCircleProfileDef(db, name, circle.Radius, ids);
                if (circle.Center.DistanceTo(Point3d.Origin) > db.Tolerance)
                    circleProfile.Position = new IfcAxis2Placement2D(db, new Point2d(circle.Center.X, circle.Center.Y), ids);
                return circleProfile;
            }
            // The circle constructor records its own id in ids. The arbitrary profile constructor
            // takes no id list, so its id is added below, after the boundary conversion has
            // recorded its own ids.
            IfcBoundedCurve boundary = IfcBoundedCurve.convertBoundedCurve(db, curve, options, ids);
            if (boundary == null)
                return null;
            IfcArbitraryClosedProfileDef profile = new IfcArbitraryClosedProfileDef(name, boundary);
            if (ids != null)
                ids.Add(profile.StepId);
            return profile;
        }
    }

    /// <summary>
    /// A profile given by dimensions about its own origin, moved by Position.
    /// </summary>
    [Serializable]
    public abstract class IfcParameterizedProfileDef : IfcProfileDef
    {
        /// <summary>
        /// When null, the profile stays about its own origin.
        /// </summary>
        public IfcAxis2Placement2D Position { get; set; }
        protected IfcParameterizedProfileDef() : base() { }
        protected IfcParameterizedProfileDef(DatabaseIfc db, string name) : base(db, name) { }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(Position); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            Position = extractObject<IfcAxis2Placement2D>(str, ref pos, len, dictionary);
        }
        /// <summary>
        /// Changes the given curve itself: with positioned set and a Position held, it applies the
        /// change of basis between Position's plane and WorldXY; otherwise the curve is returned
        /// unmoved.
        /// </summary>
        protected Curve place(Curve curve, bool positioned)
        {
            if (positioned && Position != null)
                curve.Transform(Transform.ChangeBasis(Position.Plane(), Plane.WorldXY));
            return curve;
        }
    }
    /// <summary>
    /// A rectangle XDim by YDim centred on the origin.
    /// </summary>
    [Serializable]
    public class IfcRectangleProfileDef : IfcParameterizedProfileDef
    {
        public double XDim { get; set; }
        public double YDim { get; set; }
        internal IfcRectangleProfileDef() : base() { }
        public IfcRectangleProfileDef(DatabaseIfc db, string name, double xDim, double yDim, List<int> ids) : base(db, name)
        {
            XDim = xDim;
            YDim = yDim;
            if (ids != null)
                ids.Add(StepId);
        }
        internal override Curve ProfileCurve(bool positioned, double tol)
        {
            // Half sizes give the corners; for example, XDim 4 and YDim 2 give corners at (±2,±1).
            // The first point is repeated at the end, so the polyline is closed.
            double x = XDim / 2, y = YDim / 2;
            return place(new PolylineCurve(new Point3d[] { new Point3d(-x, -y, 0), new Point3d(x, -y, 0), new Point3d(x, y, 0), new Point3d(-x, y, 0), new Point3d(-x, -y, 0) }), positioned);
        }
        /// <summary>
        /// The dimensions follow Position, matching the order in which parseFields reads them.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + formatDouble(XDim) + "," + formatDouble(YDim); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            XDim = ParserSTEP.StripDouble(str, ref pos, len);
            YDim = ParserSTEP.StripDouble(str, ref pos, len);
        }
    }
    /// <summary>
    /// A solid circle of Radius about the profile origin, moved by Position.
    /// </summary>
    [Serializable]
    public class IfcCircleProfileDef : IfcParameterizedProfileDef
    {
        public double Radius { get; set; }
        internal IfcCircleProfileDef() : base() { }
        public IfcCircleProfileDef(DatabaseIfc db, string name, double radius, List<int> ids) : base(db, name)
        {
            Radius = radius;
            if (ids != null)
                ids.Add(StepId);
        }
        internal override Curve ProfileCurve(bool positioned, double tol) { return place(new ArcCurve(new Circle(Plane.WorldXY, Radius)), positioned); }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + formatDouble(Radius); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            Radius = ParserSTEP.StripDouble(str, ref pos, len);
        }
    }
    /// <summary>
    /// A tube section: the outer circle less a wall of WallThickness.
    /// </summary>
    [Serializable]
    public class IfcCircleHollowProfileDef : IfcCircleProfileDef
    {
        public double WallThickness { get; set; }
        internal IfcCircleHollowProfileDef() : base() { }
        /// <summary>
        /// This constructor passes no id list to the base, so the new profile's id is recorded
        /// nowhere.
        /// </summary>
        public IfcCircleHollowProfileDef(DatabaseIfc db, string name, double radius, double wallThickness) : base(db, name, radius, null) { WallThickness = wallThickness; }
        /// <summary>
        /// ProfileCurve is inherited, so the boundary is only the outer circle and the wall does
        /// not affect the boxes or the placement.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + formatDouble(WallThickness); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            WallThickness = ParserSTEP.StripDouble(str, ref pos, len);
        }
    }

    /// <summary>
    /// A profile whose outer boundary is any closed curve; its database is taken from that curve.
    /// </summary>
    [Serializable]
    public class IfcArbitraryClosedProfileDef : IfcProfileDef
    {
        public IfcCurve OuterCurve { get; set; }
        internal IfcArbitraryClosedProfileDef() : base() { }
        public IfcArbitraryClosedProfileDef(string name, IfcCurve outerCurve) : base(outerCurve.Database, name) { OuterCurve = outerCurve; }
        /// <summary>
        /// The profile has no Position, so positioned has no effect; tol is passed as both
        /// arguments to CreateCurve.
        /// </summary>
        internal override Curve ProfileCurve(bool positioned, double tol) { return OuterCurve.CreateCurve(tol, tol); }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(OuterCurve); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            OuterCurve = extractObject<IfcCurve>(str, ref pos, len, dictionary);
        }
    }
    /// <summary>
    /// An outer boundary with holes.
    /// </summary>
    [Serializable]
    public class IfcArbitraryProfileDefWithVoids : IfcArbitraryClosedProfileDef
    {
        public SET<IfcCurve> InnerCurves { get; } = new SET<IfcCurve>();
        internal IfcArbitraryProfileDefWithVoids() : base() { }
        /// <summary>
        /// This overload adds inner as given, even when it is null.
        /// </summary>
        public IfcArbitraryProfileDefWithVoids(string name, IfcCurve perimeter, IfcCurve inner) : base(name, perimeter) { InnerCurves.Add(inner); }
        public IfcArbitraryProfileDefWithVoids(string name, IfcCurve perimeter, IEnumerable<IfcCurve> inner, List<int> ids = null) : base(name, perimeter)
        {
            // Null inner curves are skipped here.
            InnerCurves.AddRange(inner.Where(x => x != null));
            if (ids != null)
                ids.Add(StepId);
        }
        /// <summary>
        /// The inner curves are written after the outer curve, which is the order parseFields reads
        /// them in.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(InnerCurves); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            InnerCurves.AddRange(extractObjects<IfcCurve>(str, ref pos, len, dictionary));
        }
    }

    /// <summary>
    /// Named values about a profile (section properties).
    /// </summary>
    [Serializable]
    public class IfcProfileProperties : IfcExtendedProperties
    {
        public IfcProfileDef ProfileDefinition { get; }
        /// <summary>
        /// Links both ways at construction, because the constructor adds this object to the
        /// profile's HasProperties; the profile's database is used.
        /// </summary>
        internal IfcProfileProperties(string name, IfcProfileDef profile, IEnumerable<IfcProperty> properties) : base(profile.Database, name, properties)
        {
            ProfileDefinition = profile;
            profile.HasProperties.Add(this);
        }
    }
}
