// Stand-in for RhinoCommon (the host program's API): curves (line, arc, polyline, poly and NURBS curves)
// evaluated exactly, with numeric length, closest point and division.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>
    /// Curves are modelled as functions from a parameter in Domain to a point, which each subclass
    /// supplies through PointAt. The base class builds length, division, closest point, planarity,
    /// arc fitting and containment from points sampled on each span between Breaks. It combines
    /// these samples with Gauss-Legendre quadrature and with bisection or ternary searches.
    /// Trimming, splitting, joining, extending and offsetting return LineCurve, ArcCurve,
    /// PolylineCurve, SubCurve or PolyCurve pieces. PolyCurve maps its parameter onto each segment
    /// through a running list of segment start parameters.
    /// </summary>
    public enum CurveOffsetCornerStyle { None = 0, Sharp = 1, Round = 2, Smooth = 3, Chamfer = 4 }
    public enum CurveOrientation { Undefined = 0, Clockwise = -1, CounterClockwise = 1 }
    public enum PointContainment { Unset, Inside, Outside, Coincident }

    public abstract class GeometryBase : IDisposable
    {
        /// <summary>
        /// Every curve reports itself valid here unless a subclass overrides this, while
        /// RhinoCommon checks the geometry of each object.
        /// </summary>
        public virtual bool IsValid => true;
        public abstract ObjectType ObjectType { get; }
        public abstract bool Transform(Transform xform);
        public bool Translate(Vector3d v) => Transform(Geometry.Transform.Translation(v));
        public bool Translate(double x, double y, double z) => Translate(new Vector3d(x, y, z));
        public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) => Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));
        public bool Scale(double scaleFactor) => Transform(Geometry.Transform.Scale(Point3d.Origin, scaleFactor));
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public BoundingBox GetBoundingBox(Transform xform) { var d = Duplicate(); d.Transform(xform); return d.GetBoundingBox(true); }
        /// The box in the coordinates of the plane.
        public BoundingBox GetBoundingBox(Plane plane) => GetBoundingBox(Geometry.Transform.ChangeBasis(Plane.WorldXY, plane));
        /// The box in plane coordinates, and the same box placed in the world.
        public BoundingBox GetBoundingBox(Plane plane, out Box worldBox) { var bb = GetBoundingBox(plane); worldBox = new Box(plane, bb); return bb; }
        public abstract GeometryBase Duplicate();
        /// <summary>
        /// Dispose does nothing in this stub; in RhinoCommon it releases the native object behind
        /// the managed geometry.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class Curve : GeometryBase
    {
        public override ObjectType ObjectType => ObjectType.Curve;
        public abstract Interval Domain { get; set; }
        public abstract Point3d PointAt(double t);
        /// <summary>
        /// The base derivative is a finite difference over a step of a ten-millionth of the domain,
        /// clamped to the domain, while RhinoCommon evaluates the derivative of the curve itself.
        /// </summary>
        public virtual Vector3d DerivativeAt(double t)
        {
            var d = Domain; double h = Math.Abs(d.Length) * 1e-7, a = Math.Max(d.Min, t - h), b = Math.Min(d.Max, t + h);
            return (PointAt(b) - PointAt(a)) / (b - a);
        }
        public Vector3d TangentAt(double t) { var v = DerivativeAt(t); v.Unitize(); return v; }
        public Point3d PointAtStart => PointAt(Domain.T0);
        public Point3d PointAtEnd => PointAt(Domain.T1);
        public Vector3d TangentAtStart => TangentAt(Domain.T0);
        public Vector3d TangentAtEnd => TangentAt(Domain.T1);
        public virtual int Degree => 3;
        public abstract bool Reverse();
        /// Parameters where the curve may have kinks: the ends and the joints between pieces.
        internal virtual double[] Breaks() => new[] { Domain.T0, Domain.T1 };
        internal virtual int SamplesPerSpan => 32;
        internal virtual bool SetEndPoint(Point3d p) => false;
        public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.ZeroTolerance && PointAt(Domain.Mid).DistanceTo(PointAtStart) > RhinoMath.ZeroTolerance;
        public bool IsClosable(double tolerance) => !IsClosed && PointAtStart.DistanceTo(PointAtEnd) <= tolerance && GetLength() > 2 * tolerance;
        public bool MakeClosed(double tolerance)
        {
            if (IsClosed) return true;
            if (tolerance > 0 && PointAtStart.DistanceTo(PointAtEnd) > tolerance) return false;
            return SetEndPoint(PointAtStart);
        }
        public Curve DuplicateCurve() => (Curve)Duplicate();

        internal List<double> Samples()
        {
            var b = Breaks(); var ts = new List<double>();
            for (int i = 0; i + 1 < b.Length; i++)
                for (int k = 0; k < SamplesPerSpan; k++) ts.Add(b[i] + (b[i + 1] - b[i]) * k / SamplesPerSpan);
            ts.Add(b[b.Length - 1]);
            return ts;
        }
        internal List<Point3d> SamplePoints() => Samples().Select(PointAt).ToList();

        // Arc length from the start to t by Gauss-Legendre quadrature on each span.
        static readonly double[] gx = { -0.9602898564975363, -0.7966664774136267, -0.5255324099163290, -0.1834346424956498, 0.1834346424956498, 0.5255324099163290, 0.7966664774136267, 0.9602898564975363 };
        static readonly double[] gw = { 0.1012285362903763, 0.2223810344533745, 0.3137066458778873, 0.3626837833783620, 0.3626837833783620, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };
        internal virtual double LengthTo(double t)
        {
            var ts = Samples(); double len = 0;
            for (int i = 0; i + 1 < ts.Count && ts[i] < t; i++)
            {
                double a = ts[i], b = Math.Min(ts[i + 1], t), m = 0.5 * (a + b), h = 0.5 * (b - a);
                for (int k = 0; k < 8; k++) len += gw[k] * h * DerivativeAt(m + h * gx[k]).Length;
            }
            return len;
        }
        public double GetLength() => LengthTo(Domain.T1);
        /// <summary>
        /// The tolerance is ignored here and the length always comes from fixed-order quadrature,
        /// while RhinoCommon uses the fractional tolerance to control the accuracy of the length it
        /// computes.
        /// </summary>
        public double GetLength(double fractionalTolerance) => GetLength();
        public bool LengthParameter(double segmentLength, out double t)
        {
            var d = Domain; double total = GetLength(); t = d.T0;
            if (segmentLength < -RhinoMath.SqrtEpsilon || segmentLength > total * (1 + 1e-9) + RhinoMath.SqrtEpsilon) return false;
            double lo = d.T0, hi = d.T1;
            for (int i = 0; i < 60; i++) { double m = 0.5 * (lo + hi); if (LengthTo(m) < segmentLength) lo = m; else hi = m; }
            t = 0.5 * (lo + hi); return true;
        }
        public bool NormalizedLengthParameter(double s, out double t) => LengthParameter(s * GetLength(), out t);
        public Point3d PointAtNormalizedLength(double length) => NormalizedLengthParameter(length, out double t) ? PointAt(t) : Point3d.Unset;
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1) return null;
            double total = GetLength(); var r = new List<double>();
            for (int i = includeEnds ? 0 : 1; i <= (includeEnds ? segmentCount : segmentCount - 1); i++)
            {
                if (IsClosed && includeEnds && i == segmentCount) break;
                LengthParameter(total * i / segmentCount, out double t); r.Add(t);
            }
            return r.ToArray();
        }
        public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
        {
            var r = DivideByCount(segmentCount, includeEnds); points = r?.Select(PointAt).ToArray(); return r;
        }
        public virtual bool ClosestPoint(Point3d testPoint, out double t)
        {
            var ts = Samples(); t = ts[0]; double best = double.MaxValue; int bi = 0;
            for (int i = 0; i < ts.Count; i++) { double d = PointAt(ts[i]).DistanceToSquared(testPoint); if (d < best) { best = d; bi = i; } }
            double lo = ts[Math.Max(0, bi - 1)], hi = ts[Math.Min(ts.Count - 1, bi + 1)];
            for (int i = 0; i < 80; i++)
            {
                double a = lo + (hi - lo) / 3, b = hi - (hi - lo) / 3;
                if (PointAt(a).DistanceToSquared(testPoint) < PointAt(b).DistanceToSquared(testPoint)) hi = b; else lo = a;
            }
            t = 0.5 * (lo + hi); return true;
        }
        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            bool ok = ClosestPoint(testPoint, out t);
            return ok && (maximumDistance <= 0 || PointAt(t).DistanceTo(testPoint) <= maximumDistance);
        }
        public bool IsLinear() => IsLinear(RhinoMath.ZeroTolerance);
        public virtual bool IsLinear(double tolerance)
        {
            var l = new Line(PointAtStart, PointAtEnd);
            if (l.Length <= tolerance) return false;
            return SamplePoints().All(p => l.DistanceTo(p, true) <= tolerance);
        }
        public bool IsPlanar() => TryGetPlane(out _, RhinoMath.ZeroTolerance);
        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);
        /// A linear curve lies in a plane containing it; a closed curve runs counterclockwise about the plane's normal.
        public virtual bool TryGetPlane(out Plane plane, double tolerance)
        {
            var pts = SamplePoints();
            if (IsLinear(tolerance))
            {
                var x = PointAtEnd - PointAtStart; var n = Vector3d.Zero; n.PerpendicularTo(x);
                plane = new Plane(PointAtStart, x, Vector3d.CrossProduct(n, x)); return true;
            }
            if (Plane.FitPlaneToPoints(pts, out plane) == PlaneFitResult.Failure) { plane = Plane.Unset; return false; }
            var pl = plane;
            if (pts.Any(p => Math.Abs(pl.DistanceTo(p)) > Math.Max(tolerance, RhinoMath.SqrtEpsilon * Math.Max(1, GetBoundingBox(true).Diagonal.Length)))) { plane = Plane.Unset; return false; }
            plane.Origin = PointAtStart;
            var v = plane.ZAxis;
            bool flip = IsClosed ? SignedArea(plane) < 0 : v * Vector3d.ZAxis < -RhinoMath.SqrtEpsilon || (Math.Abs(v.Z) <= RhinoMath.SqrtEpsilon && v * Vector3d.CrossProduct(TangentAtStart, PointAtEnd - PointAtStart) < 0);
            if (flip) plane.Flip();
            return true;
        }
        internal double SignedArea(Plane plane) { double a = 0, cx = 0, cy = 0; GreenIntegrals(plane, ref a, ref cx, ref cy); return a; }
        /// Adds the signed area and first moments (x and y in the plane) enclosed by this piece of a loop.
        internal void GreenIntegrals(Plane plane, ref double area, ref double mx, ref double my)
        {
            var ts = Samples();
            for (int i = 0; i + 1 < ts.Count; i++)
            {
                double m = 0.5 * (ts[i] + ts[i + 1]), h = 0.5 * (ts[i + 1] - ts[i]);
                for (int k = 0; k < 8; k++)
                {
                    double t = m + h * gx[k], w = gw[k] * h;
                    plane.ClosestParameter(PointAt(t), out double x, out double y);
                    var d = DerivativeAt(t); double dx = d * plane.XAxis, dy = d * plane.YAxis;
                    area += 0.5 * (x * dy - y * dx) * w; mx += 0.5 * x * x * dy * w; my -= 0.5 * y * y * dx * w;
                }
            }
        }
        public CurveOrientation ClosedCurveOrientation(Plane plane)
        {
            if (!IsClosed) return CurveOrientation.Undefined;
            double a = SignedArea(plane);
            return a > 0 ? CurveOrientation.CounterClockwise : a < 0 ? CurveOrientation.Clockwise : CurveOrientation.Undefined;
        }
        /// Where the point lies relative to this closed planar curve, seen in the plane.
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed) return PointContainment.Unset;
            ClosestPoint(testPoint, out double ct);
            var q = plane.ClosestPoint(testPoint);
            if (plane.ClosestPoint(PointAt(ct)).DistanceTo(q) <= tolerance) return PointContainment.Coincident;
            plane.ClosestParameter(q, out double px, out double py);
            var pts = SamplePoints().Select(p => { plane.ClosestParameter(p, out double x, out double y); return new Point2d(x, y); }).ToList();
            return Intersect.Intersection.InPolygon(pts, new Point2d(px, py)) ? PointContainment.Inside : PointContainment.Outside;
        }
        public bool IsArc() => IsArc(RhinoMath.ZeroTolerance);
        public bool IsArc(double tolerance) => TryGetArc(out _, tolerance);
        public bool IsCircle() => IsCircle(RhinoMath.ZeroTolerance);
        public bool IsCircle(double tolerance) => TryGetCircle(out _, tolerance);
        public bool TryGetArc(out Arc arc) => TryGetArc(out arc, RhinoMath.ZeroTolerance);
        /// <summary>
        /// The plane argument is ignored in this stub; RhinoCommon looks for the arc in the given
        /// plane.
        /// </summary>
        public bool TryGetArc(Plane plane, out Arc arc, double tolerance) => TryGetArc(out arc, tolerance);
        public virtual bool TryGetArc(out Arc arc, double tolerance)
        {
            arc = Arc.Unset;
            if (IsLinear(tolerance)) return false;
            var d = Domain; Point3d a = PointAtStart, m = PointAt(d.ParameterAt(0.5)), e = PointAtEnd;
            Arc fit = IsClosed ? new Arc(new Circle(a, PointAt(d.ParameterAt(1.0 / 3)), PointAt(d.ParameterAt(2.0 / 3))), 2 * Math.PI) : new Arc(a, m, e);
            if (!fit.IsValid) return false;
            double tol = Math.Max(tolerance, RhinoMath.SqrtEpsilon * fit.Radius);
            if (SamplePoints().Any(p => Math.Abs(p.DistanceTo(fit.Center) - fit.Radius) > tol || Math.Abs(fit.Plane.DistanceTo(p)) > tol)) return false;
            if (IsClosed)
            {
                var pl = new Plane(fit.Center, a - fit.Center, TangentAtStart);
                fit = new Arc(new Circle(pl, fit.Radius), 2 * Math.PI);
            }
            arc = fit; return true;
        }
        public bool TryGetCircle(out Circle circle) => TryGetCircle(out circle, RhinoMath.ZeroTolerance);
        public bool TryGetCircle(out Circle circle, double tolerance)
        {
            circle = Circle.Unset;
            if (!IsClosed || !TryGetArc(out Arc a, tolerance) || !a.IsCircle) return false;
            circle = new Circle(a); return true;
        }
        public virtual bool TryGetPolyline(out Polyline polyline) { polyline = null; return false; }
        internal virtual IEnumerable<Curve> Pieces() { yield return this; }
        /// <summary>
        /// The accurate flag is ignored, and the box encloses only the sampled points. RhinoCommon
        /// instead returns a tight box when accurate is true.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(SamplePoints());

        /// The curve between two parameters (reversed pieces are not made: t0 must be below t1 unless closed).
        public virtual Curve Trim(double t0, double t1)
        {
            if (t1 < t0 && IsClosed)
            {
                var a = Trim(t0, Domain.T1); var b = Trim(Domain.T0, t1);
                var pc = new PolyCurve(); if (a != null) pc.Append(a); if (b != null) pc.Append(b); return pc.SegmentCount > 0 ? pc : null;
            }
            if (t1 - t0 <= RhinoMath.ZeroTolerance) return null;
            return TrimPiece(Math.Max(t0, Domain.T0), Math.Min(t1, Domain.T1));
        }
        public Curve Trim(Interval domain) => Trim(domain.T0, domain.T1);
        internal virtual Curve TrimPiece(double t0, double t1) => new SubCurve(this, t0, t1);
        public Curve[] Split(double t)
        {
            if (t <= Domain.T0 || t >= Domain.T1) return new Curve[0];
            return new[] { Trim(Domain.T0, t), Trim(t, Domain.T1) }.Where(c => c != null).ToArray();
        }
        public Curve[] Split(IEnumerable<double> t)
        {
            var ts = t.Where(x => x > Domain.T0 && x < Domain.T1).OrderBy(x => x).ToList();
            ts.Insert(0, Domain.T0); ts.Add(Domain.T1);
            return Enumerable.Range(0, ts.Count - 1).Select(i => Trim(ts[i], ts[i + 1])).Where(c => c != null).ToArray();
        }
        /// <summary>
        /// The extension style is ignored. Only line and arc end pieces are extended, and any other
        /// end piece makes the result null, while RhinoCommon extends general curves in the chosen
        /// style.
        /// </summary>
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            var pieces = Pieces().Select(p => p.DuplicateCurve()).ToList();
            if (pieces.Count == 0) return null;
            if (side != CurveEnd.End) pieces[0] = ExtendPiece(pieces[0], true, length);
            if (side != CurveEnd.Start) pieces[pieces.Count - 1] = ExtendPiece(pieces[pieces.Count - 1], false, length);
            if (pieces.Any(p => p == null)) return null;
            if (pieces.Count == 1) return pieces[0];
            var pc = new PolyCurve(); foreach (var p in pieces) pc.Append(p); return pc;
        }
        static Curve ExtendPiece(Curve c, bool atStart, double length)
        {
            if (c is LineCurve lc) { var l = lc.Line; if (atStart) l.Extend(length, 0); else l.Extend(0, length); return new LineCurve(l); }
            if (c is ArcCurve ac)
            {
                var a = ac.Arc; double da = length / a.Radius;
                if (atStart) a.AngleDomain = new Interval(a.AngleDomain.T0 - da, a.AngleDomain.T1); else a.AngleDomain = new Interval(a.AngleDomain.T0, a.AngleDomain.T1 + da);
                return a.IsValid ? new ArcCurve(a) : null;
            }
            return null;
        }

        /// Offsets curves made of lines and arcs in the plane; positive distances go to the right of the direction of travel.
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            // The corner style is ignored. Offset lines are met at their intersection or bridged
            // by straight segments, and any piece that is neither linear nor an arc gives an empty
            // array. RhinoCommon offsets general curves and applies the requested corner style.
            var segs = Pieces().ToList(); var n = plane.ZAxis; var outSegs = new List<Curve>();
            foreach (var s in segs)
            {
                if (s is LineCurve || s.IsLinear(tolerance))
                {
                    var off = Vector3d.CrossProduct(s.PointAtEnd - s.PointAtStart, n); if (!off.Unitize()) continue;
                    outSegs.Add(new LineCurve(s.PointAtStart + off * distance, s.PointAtEnd + off * distance));
                }
                else if (s.TryGetArc(out Arc a, tolerance))
                {
                    double sign = (a.Plane.ZAxis * n) >= 0 ? 1 : -1; // counterclockwise about n: the right side is outward
                    a.Radius += sign * distance; if (a.Radius <= tolerance) return new Curve[0];
                    outSegs.Add(new ArcCurve(a));
                }
                else return new Curve[0];
            }
            if (outSegs.Count == 0) return new Curve[0];
            for (int i = 0; i + 1 < outSegs.Count || (IsClosed && i < outSegs.Count && outSegs.Count > 1); i++)
            {
                int j = (i + 1) % outSegs.Count;
                if (outSegs[i] is LineCurve l0 && outSegs[j] is LineCurve l1 && outSegs[i].PointAtEnd.DistanceTo(outSegs[j].PointAtStart) > tolerance
                    && Intersect.Intersection.LineLine(l0.Line, l1.Line, out double ta, out double tb, 0, false))
                {
                    var p = l0.Line.PointAt(ta);
                    outSegs[i] = new LineCurve(l0.Line.From, p); outSegs[j] = new LineCurve(p, ((LineCurve)outSegs[j]).Line.To);
                }
                if (j == 0) break;
            }
            var res = new PolyCurve();
            for (int i = 0; i < outSegs.Count; i++)
            {
                if (i > 0 && res.PointAtEnd.DistanceTo(outSegs[i].PointAtStart) > tolerance) res.Append(new LineCurve(res.PointAtEnd, outSegs[i].PointAtStart));
                res.Append(outSegs[i]);
            }
            if (IsClosed && res.PointAtEnd.DistanceTo(res.PointAtStart) > tolerance) res.Append(new LineCurve(res.PointAtEnd, res.PointAtStart));
            return new Curve[] { res.SegmentCount == 1 ? res.SegmentCurve(0).DuplicateCurve() : res };
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 2.1 * RhinoMath.ZeroTolerance, false);
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) => JoinCurves(inputCurves, joinTolerance, false);
        /// Chains curves end to start (reversing pieces unless preserveDirection) into polycurves.
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
        {
            var left = inputCurves.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
            double tol = Math.Max(joinTolerance, RhinoMath.ZeroTolerance);
            var result = new List<Curve>();
            while (left.Count > 0)
            {
                var chain = new List<Curve> { left[0] }; left.RemoveAt(0);
                bool grown = true;
                while (grown && !(chain.Count > 0 && chain[0].PointAtStart.DistanceTo(chain[chain.Count - 1].PointAtEnd) <= tol && (chain.Count > 1 || chain[0].IsClosed)))
                {
                    grown = false;
                    for (int i = 0; i < left.Count; i++)
                    {
                        var c = left[i]; Point3d end = chain[chain.Count - 1].PointAtEnd, start = chain[0].PointAtStart;
                        if (c.PointAtStart.DistanceTo(end) <= tol) chain.Add(c);
                        else if (!preserveDirection && c.PointAtEnd.DistanceTo(end) <= tol) { c.Reverse(); chain.Add(c); }
                        else if (c.PointAtEnd.DistanceTo(start) <= tol) chain.Insert(0, c);
                        else if (!preserveDirection && c.PointAtStart.DistanceTo(start) <= tol) { c.Reverse(); chain.Insert(0, c); }
                        else continue;
                        left.RemoveAt(i); grown = true; break;
                    }
                }
                if (chain.Count == 1) { result.Add(chain[0]); continue; }
                var pc = new PolyCurve(); foreach (var c in chain) pc.Append(c);
                if (pc.PointAtStart.DistanceTo(pc.PointAtEnd) <= tol) pc.SetEndPoint(pc.PointAtStart);
                result.Add(pc);
            }
            return result.ToArray();
        }

        /// Tangent points of a fillet of the given radius between two coplanar curves (lines and arcs are exact).
        public static bool GetFilletPoints(Curve curve0, Curve curve1, double radius, double t0Base, double t1Base, out double t0, out double t1, out Plane filletPlane)
        {
            t0 = t1 = 0; filletPlane = Plane.Unset;
            Point3d p0 = curve0.PointAt(t0Base), p1 = curve1.PointAt(t1Base);
            Vector3d n = Vector3d.CrossProduct(curve0.TangentAt(t0Base), curve1.TangentAt(t1Base));
            if (!n.Unitize())
            {
                if (!curve0.TryGetPlane(out Plane pl0) && !curve1.TryGetPlane(out pl0)) return false;
                n = pl0.ZAxis;
            }
            // find the centre: a point at distance radius from both curves, on the sides facing each other
            double s0 = Vector3d.CrossProduct(n, curve0.TangentAt(t0Base)) * (p1 - p0) >= 0 ? 1 : -1;
            double s1 = Vector3d.CrossProduct(n, curve1.TangentAt(t1Base)) * (p0 - p1) >= 0 ? 1 : -1;
            double a = t0Base, b = t1Base;
            Point3d c = Point3d.Unset;
            for (int it = 0; it < 50; it++)
            {
                Point3d q0 = curve0.PointAt(a), q1 = curve1.PointAt(b);
                Vector3d d0 = curve0.TangentAt(a), d1 = curve1.TangentAt(b);
                Vector3d o0 = Vector3d.CrossProduct(n, d0) * s0, o1 = Vector3d.CrossProduct(n, d1) * s1;
                o0.Unitize(); o1.Unitize();
                var l0 = new Line(q0 + o0 * radius, q0 + o0 * radius + d0);
                var l1 = new Line(q1 + o1 * radius, q1 + o1 * radius + d1);
                if (!Intersect.Intersection.LineLine(l0, l1, out double u0, out double u1, 0, false)) return false;
                c = l0.PointAt(u0);
                curve0.ClosestPoint(c, out double na); curve1.ClosestPoint(c, out double nb);
                if (Math.Abs(na - a) < 1e-12 && Math.Abs(nb - b) < 1e-12) break;
                a = na; b = nb;
            }
            t0 = a; t1 = b;
            Point3d f0 = curve0.PointAt(t0), f1 = curve1.PointAt(t1);
            if (Math.Abs(f0.DistanceTo(c) - radius) > 1e-6 * Math.Max(1, radius) || Math.Abs(f1.DistanceTo(c) - radius) > 1e-6 * Math.Max(1, radius)) return false;
            filletPlane = new Plane(c, f0 - c, f1 - c);
            return filletPlane.IsValid;
        }
    }

    public enum CurveEnd { None = 0, Start = 1, End = 2, Both = 3 }
    public enum CurveExtensionStyle { Line = 0, Arc = 1, Smooth = 2 }

    /// A piece of another curve, reparameterised; used for trims of curves without a closed form.
    internal sealed class SubCurve : Curve
    {
        readonly Curve m_base; Interval m_sub, m_dom;
        internal SubCurve(Curve c, double t0, double t1) { m_base = c.DuplicateCurve(); m_sub = new Interval(t0, t1); m_dom = m_sub; }
        public override Interval Domain { get => m_dom; set => m_dom = value; }
        double Map(double t) => m_sub.ParameterAt(m_dom.NormalizedParameterAt(t));
        public override Point3d PointAt(double t) => m_base.PointAt(Map(t));
        public override Vector3d DerivativeAt(double t) => m_base.DerivativeAt(Map(t)) * (m_sub.Length / m_dom.Length);
        public override bool Reverse() { m_base.Reverse(); var d = m_base.Domain; m_sub = new Interval(d.T0 + d.T1 - m_sub.T1, d.T0 + d.T1 - m_sub.T0); return true; }
        public override bool Transform(Transform xform) => m_base.Transform(xform);
        public override GeometryBase Duplicate() => new SubCurve(m_base, m_sub.T0, m_sub.T1) { m_dom = m_dom };
    }

    public class LineCurve : Curve
    {
        Line m_line; Interval m_dom;
        public LineCurve(Line line) { m_line = line; m_dom = new Interval(0, line.Length); }
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
        public LineCurve(Line line, double t0, double t1) { m_line = line; m_dom = new Interval(t0, t1); }
        public LineCurve(LineCurve other) { m_line = other.m_line; m_dom = other.m_dom; }
        public Line Line { get => m_line; set => m_line = value; }
        public override bool IsValid => m_line.IsValid;
        public override int Degree => 1;
        public override Interval Domain { get => m_dom; set => m_dom = value; }
        public override Point3d PointAt(double t) => m_line.PointAt(m_dom.NormalizedParameterAt(t));
        public override Vector3d DerivativeAt(double t) => m_line.Direction / m_dom.Length;
        internal override int SamplesPerSpan => 1;
        internal override double LengthTo(double t) => m_line.Length * m_dom.NormalizedParameterAt(t);
        public override bool ClosestPoint(Point3d p, out double t) { t = m_dom.ParameterAt(Math.Max(0, Math.Min(1, m_line.ClosestParameter(p)))); return true; }
        public override bool IsLinear(double tolerance) => m_line.Length > tolerance;
        public override bool IsClosed => false;
        public override bool Reverse() { m_line.Flip(); m_dom = new Interval(-m_dom.T1, -m_dom.T0); return true; }
        internal override bool SetEndPoint(Point3d p) { m_line.To = p; return true; }
        public override bool Transform(Transform xform) => m_line.Transform(xform);
        public override GeometryBase Duplicate() => new LineCurve(this);
        public override bool TryGetPolyline(out Polyline polyline) { polyline = new Polyline(new[] { m_line.From, m_line.To }); return true; }
        public override bool TryGetArc(out Arc arc, double tolerance) { arc = Arc.Unset; return false; }
        internal override Curve TrimPiece(double t0, double t1) => new LineCurve(new Line(PointAt(t0), PointAt(t1)), t0, t1);
        public override BoundingBox GetBoundingBox(bool accurate) => m_line.BoundingBox;
    }

    public class ArcCurve : Curve
    {
        Arc m_arc; Interval m_dom;
        public ArcCurve(Arc arc) { m_arc = arc; m_dom = arc.AngleDomain; }
        public ArcCurve(Circle circle) : this(new Arc(circle, 2 * Math.PI)) { }
        public ArcCurve(Arc arc, double t0, double t1) { m_arc = arc; m_dom = new Interval(t0, t1); }
        public ArcCurve(ArcCurve other) { m_arc = other.m_arc; m_dom = other.m_dom; }
        public Arc Arc => m_arc;
        public double Radius => m_arc.Radius;
        public double AngleRadians => m_arc.Angle;
        public override bool IsValid => m_arc.IsValid;
        public override int Degree => 2;
        public override Interval Domain { get => m_dom; set => m_dom = value; }
        double Ang(double t) => m_arc.AngleDomain.ParameterAt(m_dom.NormalizedParameterAt(t));
        public override Point3d PointAt(double t) => m_arc.PointAt(Ang(t));
        public override Vector3d DerivativeAt(double t) => m_arc.TangentAt(Ang(t)) * (m_arc.Radius * m_arc.Angle / m_dom.Length);
        internal override double LengthTo(double t) => m_arc.Length * m_dom.NormalizedParameterAt(t);
        public override bool ClosestPoint(Point3d p, out double t) { t = m_dom.ParameterAt(m_arc.AngleDomain.NormalizedParameterAt(m_arc.ClosestParameter(p))); return true; }
        public override bool IsLinear(double tolerance) => false;
        public override bool IsClosed => m_arc.IsCircle;
        public override bool TryGetArc(out Arc arc, double tolerance) { arc = m_arc; return true; }
        public override bool Reverse() { m_arc.Reverse(); m_dom = new Interval(-m_dom.T1, -m_dom.T0); return true; }
        public override bool Transform(Transform xform) => m_arc.Transform(xform);
        public override GeometryBase Duplicate() => new ArcCurve(this);
        internal override Curve TrimPiece(double t0, double t1) { var a = m_arc; a.AngleDomain = new Interval(Ang(t0), Ang(t1)); return new ArcCurve(a, t0, t1); }
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var bb = new BoundingBox(new[] { PointAtStart, PointAtEnd });
            for (int k = 0; k < 3; k++)
            {
                double th = Math.Atan2(m_arc.Plane.YAxis[k], m_arc.Plane.XAxis[k]);
                for (int j = -4; j <= 4; j++)
                {
                    double a = th + j * Math.PI;
                    if (a >= m_arc.AngleDomain.Min && a <= m_arc.AngleDomain.Max) bb.Union(m_arc.PointAt(a));
                }
            }
            return bb;
        }
    }

    public class PolylineCurve : Curve
    {
        Polyline m_pts; Interval m_dom;
        public PolylineCurve() { m_pts = new Polyline(); m_dom = new Interval(0, 0); }
        public PolylineCurve(IEnumerable<Point3d> points) { m_pts = new Polyline(points); m_dom = new Interval(0, Math.Max(0, m_pts.Count - 1)); }
        public PolylineCurve(PolylineCurve other) { m_pts = new Polyline(other.m_pts); m_dom = other.m_dom; }
        public int PointCount => m_pts.Count;
        public Point3d Point(int index) => m_pts[index];
        public Polyline ToPolyline() => new Polyline(m_pts);
        public override bool IsValid => m_pts.Count >= 2;
        public override int Degree => 1;
        public override Interval Domain { get => m_dom; set => m_dom = value; }
        double S(double t) => m_dom.NormalizedParameterAt(t) * (m_pts.Count - 1);
        double T(double s) => m_dom.ParameterAt(s / (m_pts.Count - 1));
        public override Point3d PointAt(double t) => m_pts.PointAt(S(t));
        public override Vector3d DerivativeAt(double t)
        {
            int i = Math.Max(0, Math.Min(m_pts.Count - 2, (int)Math.Floor(S(t) + 1e-12)));
            return (m_pts[i + 1] - m_pts[i]) * ((m_pts.Count - 1) / m_dom.Length);
        }
        internal override double[] Breaks() => Enumerable.Range(0, m_pts.Count).Select(i => T(i)).ToArray();
        internal override int SamplesPerSpan => 1;
        public override bool ClosestPoint(Point3d p, out double t) { t = T(m_pts.ClosestParameter(p)); return true; }
        public override bool IsClosed => m_pts.Count > 3 && m_pts[0].DistanceTo(m_pts[m_pts.Count - 1]) <= RhinoMath.ZeroTolerance;
        public override bool Reverse() { m_pts.Reverse(); m_dom = new Interval(-m_dom.T1, -m_dom.T0); return true; }
        internal override bool SetEndPoint(Point3d p) { if (m_pts.Count < 2) return false; m_pts[m_pts.Count - 1] = p; return true; }
        public override bool Transform(Transform xform) { m_pts.Transform(xform); return true; }
        public override GeometryBase Duplicate() => new PolylineCurve(this);
        public override bool TryGetPolyline(out Polyline polyline) { polyline = new Polyline(m_pts); return true; }
        public override bool TryGetArc(out Arc arc, double tolerance) { arc = Arc.Unset; return false; }
        internal override IEnumerable<Curve> Pieces() { for (int i = 0; i + 1 < m_pts.Count; i++) yield return new LineCurve(m_pts[i], m_pts[i + 1]); }
        internal override Curve TrimPiece(double t0, double t1)
        {
            double s0 = S(t0), s1 = S(t1); var pts = new List<Point3d> { m_pts.PointAt(s0) };
            for (int i = (int)Math.Floor(s0) + 1; i < s1; i++) pts.Add(m_pts[i]);
            pts.Add(m_pts.PointAt(s1)); return new PolylineCurve(pts);
        }
        public override BoundingBox GetBoundingBox(bool accurate) => m_pts.BoundingBox;
    }

    public class PolyCurve : Curve
    {
        readonly List<Curve> m_segs = new List<Curve>(); readonly List<double> m_t = new List<double> { 0 };
        public PolyCurve() { }
        public PolyCurve(PolyCurve other) { foreach (var s in other.m_segs) m_segs.Add(s.DuplicateCurve()); m_t = new List<double>(other.m_t); }
        public int SegmentCount => m_segs.Count;
        public Curve SegmentCurve(int index) => index >= 0 && index < m_segs.Count ? m_segs[index] : null;
        public Interval SegmentDomain(int index) => new Interval(m_t[index], m_t[index + 1]);
        public int SegmentIndex(double t) { int i = 0; while (i < m_segs.Count - 1 && t > m_t[i + 1]) i++; return i; }
        public bool Append(Line line) => Append(new LineCurve(line));
        public bool Append(Arc arc) => Append(new ArcCurve(arc));
        /// Appends a copy of the curve (the segments of a polycurve are appended one by one).
        public bool Append(Curve curve)
        {
            if (curve == null || !curve.IsValid) return false;
            if (curve is PolyCurve pc) { foreach (var s in pc.m_segs) Append(s); return true; }
            var c = curve.DuplicateCurve(); m_segs.Add(c); m_t.Add(m_t[m_t.Count - 1] + c.Domain.Length); return true;
        }
        public Curve[] Explode() => m_segs.Select(s => s.DuplicateCurve()).ToArray();
        public override bool IsValid => m_segs.Count > 0 && m_segs.All(s => s.IsValid);
        public override int Degree => m_segs.Count == 0 ? 0 : m_segs.Max(s => s.Degree);
        public override Interval Domain
        {
            get => new Interval(m_t[0], m_t[m_t.Count - 1]);
            set { var d = Domain; for (int i = 0; i < m_t.Count; i++) m_t[i] = value.ParameterAt(d.NormalizedParameterAt(m_t[i])); }
        }
        (Curve, double) Local(double t)
        {
            int i = SegmentIndex(t); var c = m_segs[i];
            return (c, c.Domain.ParameterAt(SegmentDomain(i).NormalizedParameterAt(t)));
        }
        public override Point3d PointAt(double t) { if (m_segs.Count == 0) return Point3d.Unset; var (c, s) = Local(t); return c.PointAt(s); }
        /// At a joint, the derivative of the segment that starts there.
        public override Vector3d DerivativeAt(double t)
        {
            int i = 0; while (i < m_segs.Count - 1 && t >= m_t[i + 1]) i++;
            var c = m_segs[i]; double s = c.Domain.ParameterAt(SegmentDomain(i).NormalizedParameterAt(t));
            return c.DerivativeAt(s) * (c.Domain.Length / SegmentDomain(i).Length);
        }
        internal override double[] Breaks() => m_t.ToArray();
        internal override double LengthTo(double t)
        {
            double l = 0;
            for (int i = 0; i < m_segs.Count && m_t[i] < t; i++)
            {
                var c = m_segs[i];
                l += t >= m_t[i + 1] ? c.GetLength() : c.LengthTo(c.Domain.ParameterAt(SegmentDomain(i).NormalizedParameterAt(t)));
            }
            return l;
        }
        public override bool ClosestPoint(Point3d p, out double t)
        {
            t = Domain.T0; double best = double.MaxValue;
            for (int i = 0; i < m_segs.Count; i++)
            {
                m_segs[i].ClosestPoint(p, out double s); double d = m_segs[i].PointAt(s).DistanceTo(p);
                if (d < best) { best = d; t = SegmentDomain(i).ParameterAt(m_segs[i].Domain.NormalizedParameterAt(s)); }
            }
            return m_segs.Count > 0;
        }
        public override bool Reverse()
        {
            var d = Domain; m_segs.Reverse(); foreach (var s in m_segs) s.Reverse();
            var lens = Enumerable.Range(0, m_t.Count - 1).Select(i => m_t[i + 1] - m_t[i]).Reverse().ToList();
            m_t.Clear(); m_t.Add(-d.T1); foreach (var l in lens) m_t.Add(m_t[m_t.Count - 1] + l);
            return true;
        }
        internal override bool SetEndPoint(Point3d p)
        {
            if (m_segs.Count == 0) return false;
            var last = m_segs[m_segs.Count - 1];
            if (last.SetEndPoint(p)) return true;
            if (last is ArcCurve ac) { var a = ac.Arc; var na = new Arc(a.StartPoint, a.MidPoint, p); if (!na.IsValid) return false; m_segs[m_segs.Count - 1] = new ArcCurve(na, ac.Domain.T0, ac.Domain.T1); return true; }
            return false;
        }
        public override bool Transform(Transform xform) { foreach (var s in m_segs) s.Transform(xform); return true; }
        public override GeometryBase Duplicate() => new PolyCurve(this);
        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null; var pl = new Polyline();
            foreach (var s in m_segs)
            {
                if (!s.TryGetPolyline(out Polyline p)) return false;
                foreach (var q in p) if (pl.Count == 0 || pl[pl.Count - 1].DistanceTo(q) > RhinoMath.ZeroTolerance) pl.Add(q);
            }
            if (pl.Count < 2) return false;
            polyline = pl; return true;
        }
        public override bool TryGetArc(out Arc arc, double tolerance)
        {
            if (m_segs.Count == 1) return m_segs[0].TryGetArc(out arc, tolerance);
            if (m_segs.Any(s => !(s is ArcCurve) && !(s is NurbsCurve))) { arc = Arc.Unset; return false; }
            return base.TryGetArc(out arc, tolerance);
        }
        internal override IEnumerable<Curve> Pieces() => m_segs.SelectMany(s => s.Pieces());
        internal override Curve TrimPiece(double t0, double t1)
        {
            var pc = new PolyCurve();
            for (int i = 0; i < m_segs.Count; i++)
            {
                var sd = SegmentDomain(i); if (sd.T1 <= t0 || sd.T0 >= t1) continue;
                var c = m_segs[i]; double a = c.Domain.ParameterAt(sd.NormalizedParameterAt(Math.Max(t0, sd.T0))), b = c.Domain.ParameterAt(sd.NormalizedParameterAt(Math.Min(t1, sd.T1)));
                var piece = b - a >= c.Domain.Length - RhinoMath.ZeroTolerance ? c.DuplicateCurve() : c.Trim(a, b);
                if (piece != null) pc.Append(piece);
            }
            return pc.SegmentCount == 0 ? null : pc;
        }
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var bb = BoundingBox.Empty; foreach (var s in m_segs) bb.Union(s.GetBoundingBox(accurate)); return bb;
        }
    }

    /// Non-uniform rational B-spline; knots as Rhino keeps them (no end duplicates: count = points + degree - 1).
    public class NurbsCurve : Curve
    {
        readonly int m_degree; readonly Point3d[] m_pts; readonly double[] m_w; readonly double[] m_knots;
        public NurbsCurve(int degree, IList<Point3d> points, IList<double> weights, IList<double> knots)
        {
            m_degree = degree; m_pts = points.ToArray(); m_w = weights?.ToArray() ?? m_pts.Select(p => 1.0).ToArray();
            m_knots = knots?.ToArray() ?? UniformClampedKnots(m_pts.Length, degree);
        }
        public NurbsCurve(NurbsCurve other) : this(other.m_degree, other.m_pts, other.m_w, other.m_knots) { }
        static double[] UniformClampedKnots(int n, int degree)
        {
            var k = new List<double>();
            for (int i = 0; i < degree; i++) k.Add(0);
            for (int i = 1; i < n - degree; i++) k.Add(i);
            for (int i = 0; i < degree; i++) k.Add(n - degree);
            return k.ToArray();
        }
        public override int Degree => m_degree;
        public int Order => m_degree + 1;
        public override bool IsValid => m_pts.Length > m_degree && m_knots.Length == m_pts.Length + m_degree - 1;
        public override Interval Domain
        {
            get => new Interval(m_knots[m_degree - 1], m_knots[m_pts.Length - 1]);
            set { var d = Domain; for (int i = 0; i < m_knots.Length; i++) m_knots[i] = value.ParameterAt(d.NormalizedParameterAt(m_knots[i])); }
        }
        internal override double[] Breaks() => m_knots.Skip(m_degree - 1).Take(m_pts.Length - m_degree + 1).Distinct().ToArray();
        internal override int SamplesPerSpan => 24;
        /// de Boor's algorithm on the homogeneous control points.
        public override Point3d PointAt(double t)
        {
            int p = m_degree, n = m_pts.Length; var d = Domain; t = Math.Max(d.T0, Math.Min(d.T1, t));
            // full knot vector with the two end knots restored
            double[] U = new double[m_knots.Length + 2]; U[0] = m_knots[0]; Array.Copy(m_knots, 0, U, 1, m_knots.Length); U[U.Length - 1] = m_knots[m_knots.Length - 1];
            int k = p; while (k < n - 1 && t >= U[k + 1]) k++;
            var dx = new double[p + 1]; var dy = new double[p + 1]; var dz = new double[p + 1]; var dw = new double[p + 1];
            for (int j = 0; j <= p; j++) { var q = m_pts[j + k - p]; double w = m_w[j + k - p]; dx[j] = q.X * w; dy[j] = q.Y * w; dz[j] = q.Z * w; dw[j] = w; }
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    double den = U[j + 1 + k - r] - U[j + k - p]; double a = den == 0 ? 0 : (t - U[j + k - p]) / den;
                    dx[j] = (1 - a) * dx[j - 1] + a * dx[j]; dy[j] = (1 - a) * dy[j - 1] + a * dy[j]; dz[j] = (1 - a) * dz[j - 1] + a * dz[j]; dw[j] = (1 - a) * dw[j - 1] + a * dw[j];
                }
            return new Point3d(dx[p] / dw[p], dy[p] / dw[p], dz[p] / dw[p]);
        }
        public override bool Reverse()
        {
            Array.Reverse(m_pts); Array.Reverse(m_w); Array.Reverse(m_knots);
            for (int i = 0; i < m_knots.Length; i++) m_knots[i] = -m_knots[i];
            return true;
        }
        internal override bool SetEndPoint(Point3d p) { m_pts[m_pts.Length - 1] = p; return true; }
        public override bool Transform(Transform xform) { for (int i = 0; i < m_pts.Length; i++) m_pts[i] = xform * m_pts[i]; return true; }
        public override GeometryBase Duplicate() => new NurbsCurve(this);
        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null; if (m_degree != 1) return false;
            polyline = new Polyline(m_pts); return true;
        }
    }
}
