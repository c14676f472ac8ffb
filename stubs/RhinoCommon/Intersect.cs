// Stand-in for RhinoCommon (the host program's API): intersections of lines, planes, boxes and breps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        /// Closest parameters of two lines; false when they are parallel or, with a tolerance above zero, further apart than it.
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b) => LineLine(lineA, lineB, out a, out b, 0.0, false);
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b, double tolerance, bool finiteSegments)
        {
            a = b = 0;
            Vector3d u = lineA.Direction, v = lineB.Direction, w = lineA.From - lineB.From;
            double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w, den = uu * vv - uv * uv;
            if (uu == 0 || vv == 0 || den <= 1e-14 * uu * vv) return false;
            a = (uv * vw - vv * uw) / den; b = (uu * vw - uv * uw) / den;
            if (finiteSegments) { a = Math.Max(0, Math.Min(1, a)); b = Math.Max(0, Math.Min(1, b)); }
            return tolerance <= 0 || lineA.PointAt(a).DistanceTo(lineB.PointAt(b)) <= tolerance;
        }
        public static bool PlanePlane(Plane planeA, Plane planeB, out Line intersectionLine)
        {
            intersectionLine = Line.Unset;
            var d = Vector3d.CrossProduct(planeA.ZAxis, planeB.ZAxis); if (!d.Unitize()) return false;
            Vector3d n1 = planeA.ZAxis, n2 = planeB.ZAxis; double h1 = n1 * (Vector3d)planeA.Origin, h2 = n2 * (Vector3d)planeB.Origin, c = n1 * n2, den = 1 - c * c;
            var p = (Point3d)(((h1 - h2 * c) / den) * n1 + ((h2 - h1 * c) / den) * n2);
            p = new Line(p, p + d).ClosestPoint(planeA.Origin, false);
            intersectionLine = new Line(p, p + d); return true;
        }
        /// The parameters of the (infinite) line inside the box.
        public static bool LineBox(Line line, BoundingBox box, double tolerance, out Interval lineParameters)
        {
            lineParameters = Interval.Unset; if (!box.IsValid || !line.IsValid) return false;
            double t0 = double.MinValue, t1 = double.MaxValue; var d = line.Direction;
            for (int k = 0; k < 3; k++)
            {
                double lo = box.Min[k] - tolerance, hi = box.Max[k] + tolerance, o = line.From[k];
                if (Math.Abs(d[k]) < 1e-300) { if (o < lo || o > hi) return false; continue; }
                double a = (lo - o) / d[k], b = (hi - o) / d[k]; if (a > b) { var t = a; a = b; b = t; }
                t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
            }
            if (t0 > t1) return false;
            lineParameters = new Interval(t0, t1); return true;
        }
        public static bool LineBox(Line line, Box box, double tolerance, out Interval lineParameters)
        {
            var l = line; l.Transform(Transform.ChangeBasis(Plane.WorldXY, box.Plane));
            return LineBox(l, new BoundingBox(box.X.Min, box.Y.Min, box.Z.Min, box.X.Max, box.Y.Max, box.Z.Max), tolerance, out lineParameters);
        }
        /// The section of a brep by a plane: planar faces are clipped exactly; extruded faces are cut along their strips.
        public static bool BrepPlane(Brep brep, Plane plane, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            // On every path here intersectionPoints stays empty, whereas Rhino fills it with
            // isolated points where the plane only touches the brep.
            intersectionCurves = new Curve[0]; intersectionPoints = new Point3d[0];
            if (brep == null || !plane.IsValid) return false;
            var segs = new List<Curve>(); var n = plane.ZAxis;
            foreach (var f in brep.m_faces)
            {
                if (f.m_planar)
                {
                    if (!PlanePlane(f.m_plane, plane, out Line l)) continue;
                    var polys = f.Polygons(64); f.m_plane.ClosestParameter(l.From, out double ox, out double oy); f.m_plane.ClosestParameter(l.To, out double tx, out double ty);
                    var o = new Point2d(ox, oy); var dir = new Vector2d(tx - ox, ty - oy); var ts = new List<double>();
                    foreach (var poly in polys)
                        for (int i = 0; i < poly.Count; i++)
                        {
                            Point2d a = poly[i], b = poly[(i + 1) % poly.Count]; var e = b - a; double den = dir.X * e.Y - dir.Y * e.X;
                            if (Math.Abs(den) < 1e-300) continue;
                            double t = ((a.X - o.X) * e.Y - (a.Y - o.Y) * e.X) / den, s = ((a.X - o.X) * dir.Y - (a.Y - o.Y) * dir.X) / den;
                            if (s >= 0 && s < 1) ts.Add(t);
                        }
                    ts.Sort();
                    for (int i = 0; i + 1 < ts.Count; i++)
                    {
                        if (ts[i + 1] - ts[i] <= 1e-12) continue;
                        double tm = 0.5 * (ts[i] + ts[i + 1]);
                        var mid = o + dir * tm; int inside = polys.Count(p => InPolygon(p, mid));
                        if (inside % 2 == 1) segs.Add(new LineCurve(l.PointAt(ts[i]), l.PointAt(ts[i + 1])));
                    }
                }
                else
                {
                    var c = f.m_profile; double dn = f.m_dir * n;
                    if (Math.Abs(dn) > 1e-12 * f.m_dir.Length)
                    {
                        // each point of the piece moves along the direction until it meets the plane
                        if (Math.Abs(dn) >= (1 - 1e-12) * f.m_dir.Length)
                        {
                            double h = ((plane.Origin - c.PointAtStart) * n) / dn;
                            if (h >= -1e-12 && h <= 1 + 1e-12) { var cc = c.DuplicateCurve(); cc.Translate(h * f.m_dir); segs.Add(cc); }
                            continue;
                        }
                        // A strip that is neither parallel to the plane nor aligned with its
                        // normal comes back as a polyline through the profile's sample points,
                        // whereas Rhino returns section curves that follow the surface to within
                        // the tolerance.
                        var pts = new List<Point3d>();
                        foreach (var t in c.Samples().SelectMany((t, i) => new[] { t }))
                        {
                            var p = c.PointAt(t); double h = ((plane.Origin - p) * n) / dn;
                            if (h >= -1e-12 && h <= 1 + 1e-12) pts.Add(p + h * f.m_dir);
                            else if (pts.Count > 1) { segs.Add(new PolylineCurve(pts)); pts = new List<Point3d>(); }
                            else pts.Clear();
                        }
                        if (pts.Count > 1) segs.Add(pts.Count == 2 ? (Curve)new LineCurve(pts[0], pts[1]) : new PolylineCurve(pts));
                    }
                    else
                    {
                        // the plane runs along the direction: the cut is a line wherever the piece crosses the plane
                        var ts = c.Samples();
                        for (int i = 0; i + 1 < ts.Count; i++)
                        {
                            double a = ts[i], b = ts[i + 1], fa = (c.PointAt(a) - plane.Origin) * n, fb = (c.PointAt(b) - plane.Origin) * n;
                            if (fa == 0 && i > 0) continue;
                            if (fa * fb > 0 || (fb == 0 && i + 2 < ts.Count)) continue;
                            for (int k = 0; k < 60 && fa != 0; k++) { double m = 0.5 * (a + b), fm = (c.PointAt(m) - plane.Origin) * n; if (fa * fm <= 0) { b = m; fb = fm; } else { a = m; fa = fm; } }
                            var p = c.PointAt(fa == 0 ? a : 0.5 * (a + b)); segs.Add(new LineCurve(p, p + f.m_dir));
                        }
                    }
                }
            }
            if (segs.Count == 0) return true;
            // Here the tolerance only sets the gap for joining the pieces, whereas Rhino also uses
            // it as the accuracy of the intersection itself.
            intersectionCurves = Curve.JoinCurves(segs, Math.Max(tolerance, RhinoMath.SqrtEpsilon));
            return true;
        }
        internal static bool InPolygon(List<Point2d> poly, Point2d p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X) inside = !inside;
            return inside;
        }
    }
}
