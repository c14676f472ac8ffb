using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using AXIS = ZenviNia.Structure.Elements.StructElem.OrientationAxis.AXIS;

/// <summary>
/// Curve helpers of the model: one simplification into lines and arcs, an arc test, the plane
/// and winding of a curve, and the orientation plane of a member.
/// </summary>
public static class CurveConverter
{
    /// <summary>
    /// One piece of a simplified curve: a line or an arc, always running from Start to End.
    /// </summary>
    private class Segment
    {
        internal bool IsArc;
        internal Line mLine;
        internal Arc mArc;

        internal Segment(Point3d from, Point3d to) { mLine = new Line(from, to); }
        internal Segment(Arc arc) { IsArc = true; mArc = arc; }

        internal Point3d Start { get { return IsArc ? mArc.StartPoint : mLine.From; } }
        internal Point3d End { get { return IsArc ? mArc.EndPoint : mLine.To; } }
        internal double Length { get { return IsArc ? mArc.Length : mLine.Length; } }
        internal bool IsCircle { get { return IsArc && mArc.IsCircle; } }

        /// <summary>
        /// Moves the start point. An arc keeps its mid point; when the three points fall in a
        /// line, the arc becomes a line.
        /// </summary>
        internal void SetStart(Point3d pt)
        {
            if (!IsArc)
            {
                mLine.From = pt;
                return;
            }
            SetArc(pt, mArc.MidPoint, End);
        }
        internal void SetEnd(Point3d pt)
        {
            if (!IsArc)
            {
                mLine.To = pt;
                return;
            }
            SetArc(Start, mArc.MidPoint, pt);
        }
        private void SetArc(Point3d a, Point3d m, Point3d b)
        {
            Arc arc = new Arc(a, m, b);
            if (arc.IsValid)
                mArc = arc;
            else
            {
                IsArc = false;
                mLine = new Line(a, b);
            }
        }
    }

    #region Simplification
    /// <summary>
    /// Converts a curve into lines and arcs. Lines stay lines, polylines become line segments,
    /// arcs and circles stay arcs, and other curves are approximated by arcs and lines within
    /// tol. Segments shorter than tol2 are dropped and their neighbours joined; consecutive lines
    /// within angTol of one direction, and consecutive arcs on one circle, are merged. With close
    /// set, an open result whose ends lie within tol2 is closed. A complete circle comes back as
    /// an ArcCurve, anything else as a PolyCurve; null when there is nothing to convert.
    /// </summary>
    public static Curve SimplifyCurve(Curve c, double tol, double tol2, double angTol, bool close)
    {
        if (c == null || !c.IsValid)
            return null;
        if (!(tol > 0))
            tol = RhinoMath.ZeroTolerance;
        if (!(angTol > 0))
            angTol = RhinoMath.DefaultAngleTolerance;
        List<Segment> segs = new List<Segment>();
        Explode(c, tol, segs);
        segs.RemoveAll(s => !(s.Length > RhinoMath.ZeroTolerance));
        if (segs.Count == 0)
            return null;
        bool closed = segs.Count > 1 && segs[0].Start.DistanceTo(segs[segs.Count - 1].End) <= tol;
        RemoveShortSegments(segs, tol2, closed);
        MergeSegments(segs, tol, angTol, closed);
        if (close && !closed && segs.Count > 1)
        {
            double gap = segs[0].Start.DistanceTo(segs[segs.Count - 1].End);
            if (gap > 0 && gap <= tol2)
                segs[segs.Count - 1].SetEnd(segs[0].Start);
        }
        if (segs.Count == 1 && segs[0].IsCircle)
            return new ArcCurve(segs[0].mArc);
        PolyCurve rc = new PolyCurve();
        foreach (Segment s in segs)
        {
            if (s.IsArc)
                rc.Append(s.mArc);
            else
                rc.Append(s.mLine);
        }
        return rc;
    }

    /// <summary>
    /// Breaks a curve into segments in its own direction.
    /// </summary>
    private static void Explode(Curve c, double tol, List<Segment> segs)
    {
        if (c == null)
            return;
        PolyCurve pc = c as PolyCurve;
        if (pc != null)
        {
            for (int i = 0; i < pc.SegmentCount; i++)
                Explode(pc.SegmentCurve(i), tol, segs);
            return;
        }
        if (c is LineCurve)
        {
            segs.Add(new Segment(c.PointAtStart, c.PointAtEnd));
            return;
        }
        Arc arc;
        if (c is ArcCurve)
        {
            arc = OrientedArc(c);
            if (arc.IsValid)
            {
                segs.Add(new Segment(arc));
                return;
            }
        }
        Polyline pl;
        if (c.TryGetPolyline(out pl) && pl != null && pl.Count > 1)
        {
            for (int i = 1; i < pl.Count; i++)
                segs.Add(new Segment(pl[i - 1], pl[i]));
            return;
        }
        if (c.IsLinear(tol) && !c.IsClosed)
        {
            segs.Add(new Segment(c.PointAtStart, c.PointAtEnd));
            return;
        }
        if (TryGetArc(c, tol, out arc))
        {
            segs.Add(new Segment(arc));
            return;
        }
        ApproximateCurve(c, tol, segs);
    }

    /// <summary>
    /// The arc of an ArcCurve, running the way the curve runs. A closed curve gives a complete
    /// circle starting at the curve start.
    /// </summary>
    private static Arc OrientedArc(Curve c)
    {
        Point3d start = c.PointAtStart;
        if (c.IsClosed)
        {
            Arc a = ((ArcCurve)c).Arc;
            Point3d center = a.Center;
            Plane pl = new Plane(center, start - center, c.TangentAtStart);
            return new Arc(new Circle(pl, start.DistanceTo(center)), 2 * Math.PI);
        }
        return new Arc(start, c.PointAt(c.Domain.Mid), c.PointAtEnd);
    }

    /// <summary>
    /// Evenly spaced points in the curve's parameter, both ends included.
    /// </summary>
    private static Point3d[] SamplePoints(Curve c, int count)
    {
        Point3d[] pts = new Point3d[count + 1];
        Interval dom = c.Domain;
        for (int i = 0; i <= count; i++)
            pts[i] = c.PointAt(dom.ParameterAt(i / (double)count));
        pts[0] = c.PointAtStart;
        pts[count] = c.PointAtEnd;
        return pts;
    }

    /// <summary>
    /// Walks along dense samples of the curve and takes, from each point, the longest line or
    /// arc that keeps every sample in between within tol; a line wins a tie.
    /// </summary>
    private static void ApproximateCurve(Curve c, double tol, List<Segment> segs)
    {
        double len = c.GetLength();
        int count = (int)Math.Min(512, Math.Max(32, Math.Ceiling(len / (50 * tol))));
        Point3d[] pts = SamplePoints(c, count);
        int i = 0;
        while (i < count)
        {
            int jl = i + 1;
            while (jl < count && LineFits(pts, i, jl + 1, tol))
                jl++;
            int ja = -1;
            Arc best = Arc.Unset;
            for (int j = i + 2; j <= count; j++)
            {
                Arc a = new Arc(pts[i], pts[(i + j) / 2], pts[j]);
                if (!a.IsValid || !ArcFits(pts, i, j, a, tol))
                {
                    if (j > i + 2)
                        break;
                    continue;
                }
                ja = j;
                best = a;
            }
            if (ja > jl)
            {
                segs.Add(new Segment(best));
                i = ja;
            }
            else
            {
                segs.Add(new Segment(pts[i], pts[jl]));
                i = jl;
            }
        }
    }
    private static bool LineFits(Point3d[] pts, int i, int j, double tol)
    {
        Line l = new Line(pts[i], pts[j]);
        for (int k = i + 1; k < j; k++)
            if (l.DistanceTo(pts[k], true) > tol)
                return false;
        return true;
    }
    private static bool ArcFits(Point3d[] pts, int i, int j, Arc a, double tol)
    {
        for (int k = i + 1; k < j; k++)
            if (a.ClosestPoint(pts[k]).DistanceTo(pts[k]) > tol)
                return false;
        return true;
    }

    /// <summary>
    /// Drops segments shorter than tol2 (never the last one) and joins their neighbours: a line
    /// next to an arc moves to the arc's end, otherwise both meet at the dropped segment's mid
    /// point. The ends of an open curve stay where they are.
    /// </summary>
    private static void RemoveShortSegments(List<Segment> segs, double tol2, bool closed)
    {
        if (!(tol2 > 0))
            return;
        bool changed = true;
        while (changed && segs.Count > 1)
        {
            changed = false;
            for (int k = 0; k < segs.Count && segs.Count > 1; k++)
            {
                Segment s = segs[k];
                if (s.Length >= tol2)
                    continue;
                segs.RemoveAt(k);
                int n = segs.Count;
                Segment prev = k > 0 ? segs[k - 1] : (closed ? segs[n - 1] : null);
                Segment next = k < n ? segs[k] : (closed ? segs[0] : null);
                if (prev == next)
                    next = null;
                if (prev == null)
                    next.SetStart(s.Start);
                else if (next == null)
                    prev.SetEnd(s.End);
                else if (!prev.IsArc && next.IsArc)
                    prev.SetEnd(next.Start);
                else if (prev.IsArc && !next.IsArc)
                    next.SetStart(prev.End);
                else
                {
                    // Two lines meet where they cross when that lies near the dropped segment
                    // (a tiny chamfer becomes the corner); otherwise at its mid point.
                    Point3d mid = 0.5 * (s.Start + s.End);
                    Point3d meet;
                    if (!prev.IsArc && !next.IsArc && TryCrossing(prev.mLine, next.mLine, out meet) && meet.DistanceTo(mid) <= tol2)
                        mid = meet;
                    prev.SetEnd(mid);
                    next.SetStart(mid);
                }
                changed = true;
                break;
            }
        }
    }

    /// <summary>
    /// The point where two infinite lines come closest, when they are not parallel: the mid
    /// point between the two nearest points.
    /// </summary>
    private static bool TryCrossing(Line a, Line b, out Point3d pt)
    {
        pt = Point3d.Unset;
        Vector3d u = a.Direction, v = b.Direction, w = a.From - b.From;
        double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w;
        double den = uu * vv - uv * uv;
        if (!(den > RhinoMath.SqrtEpsilon * uu * vv))
            return false;
        double ta = (uv * vw - vv * uw) / den, tb = (uu * vw - uv * uw) / den;
        pt = 0.5 * (a.PointAt(ta) + b.PointAt(tb));
        return true;
    }

    /// <summary>
    /// Merges neighbouring lines that run on within angTol and tol, and neighbouring arcs on
    /// one circle. On a closed curve the last and first segments are neighbours too.
    /// </summary>
    private static void MergeSegments(List<Segment> segs, double tol, double angTol, bool closed)
    {
        bool changed = true;
        while (changed && segs.Count > 1)
        {
            changed = false;
            int last = closed ? segs.Count : segs.Count - 1;
            for (int k = 0; k < last; k++)
            {
                int k2 = (k + 1) % segs.Count;
                if (k2 == k)
                    break;
                Segment m = Merge(segs[k], segs[k2], tol, angTol);
                if (m == null)
                    continue;
                if (k2 == 0)
                {
                    // The seam of a closed curve moves to the start of the merged segment.
                    segs.RemoveAt(k);
                    segs[0] = m;
                }
                else
                {
                    segs[k] = m;
                    segs.RemoveAt(k2);
                }
                changed = true;
                break;
            }
        }
    }
    private static Segment Merge(Segment a, Segment b, double tol, double angTol)
    {
        if (!a.IsArc && !b.IsArc)
        {
            Vector3d da = a.End - a.Start, db = b.End - b.Start;
            if (da.IsParallelTo(db, angTol) != 1)
                return null;
            Line l = new Line(a.Start, b.End);
            if (!l.IsValid || l.DistanceTo(a.End, true) > tol)
                return null;
            return new Segment(a.Start, b.End);
        }
        if (a.IsArc && b.IsArc)
        {
            Arc aa = a.mArc, ab = b.mArc;
            if (aa.Center.DistanceTo(ab.Center) > tol || Math.Abs(aa.Radius - ab.Radius) > tol)
                return null;
            if (aa.Plane.ZAxis.IsParallelTo(ab.Plane.ZAxis, angTol) != 1)
                return null;
            double total = Math.Abs(aa.Angle) + Math.Abs(ab.Angle);
            if (total > 2 * Math.PI - angTol)
            {
                if (a.Start.DistanceTo(b.End) > tol || Math.Abs(total - 2 * Math.PI) > angTol)
                    return null;
                Plane pl = new Plane(aa.Center, a.Start - aa.Center, aa.TangentAt(aa.AngleDomain.T0));
                return new Segment(new Arc(new Circle(pl, aa.Radius), 2 * Math.PI));
            }
            Arc arc = new Arc(a.Start, a.End, b.End);
            return arc.IsValid ? new Segment(arc) : null;
        }
        return null;
    }
    #endregion

    #region Arcs and planes
    /// <summary>
    /// True when the curve is an arc or a circle within tol; the arc runs the way the curve
    /// runs, and a closed curve gives a complete circle starting at the curve start.
    /// </summary>
    public static bool TryGetArc(Curve c, double tol, out Arc arc)
    {
        arc = Arc.Unset;
        if (c == null || !c.IsValid)
            return false;
        if (c is ArcCurve)
        {
            arc = OrientedArc(c);
            return arc.IsValid;
        }
        if (c.IsLinear(tol))
            return false;
        const int count = 96;
        Point3d[] pts = SamplePoints(c, count);
        Arc trial;
        bool closed = pts[0].DistanceTo(pts[count]) <= tol;
        if (closed)
        {
            trial = new Arc(pts[0], pts[count / 3], pts[2 * count / 3]);
            if (!trial.IsValid)
                return false;
            trial = new Arc(new Circle(trial.Plane, trial.Radius), 2 * Math.PI);
        }
        else
            trial = new Arc(pts[0], pts[count / 2], pts[count]);
        if (!trial.IsValid || !ArcFits(pts, 0, count, trial, tol))
            return false;
        arc = trial;
        return true;
    }

    /// <summary>
    /// The plane of a planar curve, or Plane.Unset when the curve is straight or leaves the
    /// plane by more than tol. The normal follows the curve's winding (counter-clockwise about
    /// it), the origin is the curve start. A normal within angTol of a world axis is snapped to
    /// it when the curve still lies within tol.
    /// </summary>
    public static Plane GetCurvePlane(Curve c, double tol, double angTol)
    {
        if (c == null || !c.IsValid)
            return Plane.Unset;
        List<Point3d> pts = CurvePoints(c);
        Plane plane;
        if (Plane.FitPlaneToPoints(pts, out plane) != PlaneFitResult.Success)
            return Plane.Unset;
        Vector3d n = WindingNormal(pts);
        if (n * plane.ZAxis < 0)
            plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
        if (MaxDistance(pts, plane) > tol)
            return Plane.Unset;
        Point3d origin = plane.ClosestPoint(c.PointAtStart);
        if (angTol > 0)
        {
            Vector3d[] xs = { Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis };
            Vector3d[] ns = { Vector3d.ZAxis, Vector3d.XAxis, Vector3d.YAxis };
            for (int i = 0; i < 3; i++)
            {
                int side = plane.ZAxis.IsParallelTo(ns[i], angTol);
                if (side == 0)
                    continue;
                Vector3d y = Vector3d.CrossProduct(ns[i], xs[i]) * side;
                Plane snapped = new Plane(origin, xs[i], y);
                if (MaxDistance(pts, snapped) <= tol)
                    return snapped;
            }
        }
        return new Plane(origin, plane.XAxis, plane.YAxis);
    }
    public static Plane GetCurvePlane(Curve c, double tol)
    {
        return GetCurvePlane(c, tol, 0);
    }

    /// <summary>
    /// Returns a copy of a closed planar curve running counter-clockwise, or clockwise when
    /// clockwise is set, seen from the positive side of the world axis nearest the curve's
    /// normal. Other curves come back as plain copies.
    /// </summary>
    public static Curve OrientCurve(Curve c, bool clockwise)
    {
        if (c == null)
            return null;
        Curve rc = c.DuplicateCurve();
        if (!c.IsClosed)
            return rc;
        Vector3d n = WindingNormal(CurvePoints(c));
        if (!(n.Length > RhinoMath.ZeroTolerance))
            return rc;
        int axis = 0;
        for (int i = 1; i < 3; i++)
            if (Math.Abs(n[i]) > Math.Abs(n[axis]))
                axis = i;
        bool counterClockwise = n[axis] > 0;
        if (counterClockwise == clockwise)
            rc.Reverse();
        return rc;
    }

    /// <summary>
    /// Polyline vertices, or evenly spaced samples of every segment.
    /// </summary>
    private static List<Point3d> CurvePoints(Curve c)
    {
        Polyline pl;
        if (c.TryGetPolyline(out pl) && pl != null && pl.Count > 1)
            return new List<Point3d>(pl);
        List<Point3d> pts = new List<Point3d>();
        PolyCurve pc = c as PolyCurve;
        if (pc != null)
        {
            for (int i = 0; i < pc.SegmentCount; i++)
            {
                Point3d[] sp = SamplePoints(pc.SegmentCurve(i), 32);
                for (int j = (i == 0 ? 0 : 1); j < sp.Length; j++)
                    pts.Add(sp[j]);
            }
            return pts;
        }
        pts.AddRange(SamplePoints(c, 128));
        return pts;
    }
    /// <summary>
    /// Twice the area vector of the loop through the points (closed by its chord).
    /// </summary>
    private static Vector3d WindingNormal(List<Point3d> pts)
    {
        Vector3d n = Vector3d.Zero;
        if (pts.Count < 3)
            return n;
        Point3d c = pts[0];
        for (int i = 1; i + 1 < pts.Count; i++)
            n += Vector3d.CrossProduct(pts[i] - c, pts[i + 1] - c);
        return n;
    }
    private static double MaxDistance(List<Point3d> pts, Plane plane)
    {
        double d = 0;
        foreach (Point3d p in pts)
            d = Math.Max(d, Math.Abs(plane.DistanceTo(p)));
        return d;
    }
    #endregion

    #region Member orientation
    /// <summary>
    /// The section plane at parameter t of a member axis, with StructElem's default orientation
    /// settings: the reference point gives the Z direction, and the plane is turned beta degrees
    /// about the axis (as StructElem.GetPlaneAtParameter).
    /// </summary>
    public static Plane GetSectionPlane(double t, Point3d lateralRef, double beta, Curve crv)
    {
        if (crv == null)
            return Plane.Unset;
        Point3d pt = crv.PointAt(t);
        return dbm(pt, pt + crv.TangentAt(t), lateralRef, Vector3d.Unset, beta, Vector3d.ZAxis, Vector3d.YAxis, AXIS.Z, Vector3d.ZAxis, AXIS.Z, Math.Cos(Math.PI / 180));
    }

    /// <summary>
    /// The orientation plane of a member: X runs from origin towards alongAxis. Z points to
    /// refPt, or along startOffset, taken square to X. Without either, a member within cosTol of
    /// the vertical takes defDirVertical for its axVertical axis, any other member
    /// defDirNonVertical for axNonVertical (Y, Z or their negatives; other values count as Z).
    /// The plane is then turned rotDeg degrees about X. Plane.Unset when the axis has no length.
    /// </summary>
    internal static Plane dbm(Point3d origin, Point3d alongAxis, Point3d refPt, Vector3d startOffset, double rotDeg, Vector3d vertical, Vector3d defDirVertical, AXIS axVertical, Vector3d defDirNonVertical, AXIS axNonVertical, double cosTol)
    {
        if (!origin.IsValid || !alongAxis.IsValid)
            return Plane.Unset;
        Vector3d x = alongAxis - origin;
        if (!x.Unitize())
            return Plane.Unset;
        AXIS axis = AXIS.Z;
        Vector3d reference = Vector3d.Unset;
        if (refPt.IsValid)
            reference = SquareTo(refPt - origin, x);
        if (!reference.IsValid && startOffset.IsValid)
            reference = SquareTo(startOffset, x);
        if (!reference.IsValid)
        {
            Vector3d up = vertical;
            bool isVertical = up.Unitize() && Math.Abs(x * up) >= cosTol;
            axis = isVertical ? axVertical : axNonVertical;
            reference = SquareTo(isVertical ? defDirVertical : defDirNonVertical, x);
            if (!reference.IsValid)
            {
                reference = Vector3d.Zero;
                reference.PerpendicularTo(x);
                axis = AXIS.Z;
            }
        }
        Vector3d y, z;
        switch (axis)
        {
            case AXIS.Y:
            case AXIS.NEGY:
                y = axis == AXIS.NEGY ? -reference : reference;
                z = Vector3d.CrossProduct(x, y);
                break;
            default:
                z = axis == AXIS.NEGZ ? -reference : reference;
                y = Vector3d.CrossProduct(z, x);
                break;
        }
        if (RhinoMath.IsValidDouble(rotDeg) && rotDeg != 0)
        {
            double a = rotDeg * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
            Vector3d y2 = y * cos + z * sin;
            z = z * cos - y * sin;
            y = y2;
        }
        return new Plane(origin, x, y);
    }
    /// <summary>
    /// The unit part of v square to the unit vector x, or Unset when v is invalid or runs along x.
    /// </summary>
    private static Vector3d SquareTo(Vector3d v, Vector3d x)
    {
        if (!v.IsValid)
            return Vector3d.Unset;
        double len = v.Length;
        Vector3d p = v - (v * x) * x;
        if (!(len > 0) || p.Length <= 1e-9 * len || !p.Unitize())
            return Vector3d.Unset;
        return p;
    }
    #endregion
}
