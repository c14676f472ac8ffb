// Stand-in for RhinoCommon (the host program's API): boundary representations whose faces are planar
// regions or straight extrusions of curves, meshes made from them, extrusions and surfaces.
// Booleans and splits are out of reach: they fail the way the host reports failure.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public enum BrepSolidOrientation { None = 0, Outward = 1, Inward = -1, Unknown = 2 }
    public enum ComponentIndexType { InvalidType = 0, BrepVertex = 1, BrepEdge = 2, BrepFace = 3 }

    public struct ComponentIndex
    {
        public ComponentIndex(ComponentIndexType type, int index) { ComponentIndexType = type; Index = index; }
        public ComponentIndexType ComponentIndexType { get; }
        public int Index { get; }
    }

    public abstract class Surface : GeometryBase
    {
        public override ObjectType ObjectType => ObjectType.Surface;
        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);
        public abstract bool TryGetPlane(out Plane plane, double tolerance);
        public bool IsPlanar() => TryGetPlane(out _);
        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
        public abstract Vector3d NormalAt(double u, double v);
        public abstract Point3d PointAt(double u, double v);
        public abstract bool ClosestPoint(Point3d testPoint, out double u, out double v);
        /// The parameter interval in direction 0 (u) or 1 (v).
        public abstract Interval Domain(int direction);
        public abstract Brep ToBrep();
        /// The surface swept by moving the profile along the direction.
        public static Surface CreateExtrusion(Curve profile, Vector3d direction)
        {
            if (profile == null || !profile.IsValid || direction.IsZero) return null;
            return new ExtrusionSurface(profile.DuplicateCurve(), direction);
        }
    }

    internal sealed class ExtrusionSurface : Surface
    {
        internal Curve m_profile; internal Vector3d m_dir;
        internal ExtrusionSurface(Curve c, Vector3d d) { m_profile = c; m_dir = d; }
        public override bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.Unset; if (!m_profile.IsLinear(tolerance)) return false;
            plane = new Plane(m_profile.PointAtStart, m_profile.PointAtEnd - m_profile.PointAtStart, m_dir); return true;
        }
        public override Vector3d NormalAt(double u, double v) { var n = Vector3d.CrossProduct(m_profile.TangentAt(u), m_dir); n.Unitize(); return n; }
        public override Point3d PointAt(double u, double v) => m_profile.PointAt(u) + v * m_dir;
        public override bool ClosestPoint(Point3d testPoint, out double u, out double v) => StripClosest(m_profile, m_dir, testPoint, out u, out v);
        public override Interval Domain(int direction) => direction == 0 ? m_profile.Domain : new Interval(0, 1);
        internal static bool StripClosest(Curve c, Vector3d dir, Point3d p, out double u, out double v)
        {
            double d2 = dir * dir, h = Math.Max(0, Math.Min(1, ((p - c.PointAtStart) * dir) / d2));
            c.ClosestPoint(p - h * dir, out u);
            v = Math.Max(0, Math.Min(1, ((p - c.PointAt(u)) * dir) / d2)); return true;
        }
        public override Brep ToBrep() { var b = new Brep(); foreach (var p in m_profile.Pieces()) b.AddExtrudedFace(p.DuplicateCurve(), m_dir); b.Build(); return b; }
        public override bool Transform(Transform xform) { var o = m_profile.PointAtStart; m_profile.Transform(xform); m_dir = xform * (o + m_dir) - xform * o; return true; }
        public override BoundingBox GetBoundingBox(bool accurate) { var b = m_profile.GetBoundingBox(accurate); var c = m_profile.DuplicateCurve(); c.Translate(m_dir); b.Union(c.GetBoundingBox(accurate)); return b; }
        public override GeometryBase Duplicate() => new ExtrusionSurface(m_profile.DuplicateCurve(), m_dir);
    }

    public class PlaneSurface : Surface
    {
        Plane m_plane; Interval m_x, m_y;
        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents) { m_plane = plane; m_x = xExtents; m_y = yExtents; }
        /// A rectangle in the plane covering the box seen along the plane's normal.
        public static PlaneSurface CreateThroughBox(Plane plane, BoundingBox box)
        {
            if (!plane.IsValid || !box.IsValid) return null;
            var local = new BoundingBox(box.GetCorners().Select(c => { plane.RemapToPlaneSpace(c, out Point3d q); return q; }));
            return new PlaneSurface(plane, new Interval(local.Min.X, local.Max.X), new Interval(local.Min.Y, local.Max.Y));
        }
        public override bool TryGetPlane(out Plane plane, double tolerance) { plane = m_plane; return true; }
        public override Vector3d NormalAt(double u, double v) => m_plane.ZAxis;
        public override Point3d PointAt(double u, double v) => m_plane.PointAt(u, v);
        public override bool ClosestPoint(Point3d testPoint, out double u, out double v) => m_plane.ClosestParameter(testPoint, out u, out v);
        public override Interval Domain(int direction) => direction == 0 ? m_x : m_y;
        public override Brep ToBrep()
        {
            var pts = new[] { PointAt(m_x.T0, m_y.T0), PointAt(m_x.T1, m_y.T0), PointAt(m_x.T1, m_y.T1), PointAt(m_x.T0, m_y.T1), PointAt(m_x.T0, m_y.T0) };
            var b = new Brep(); b.AddPlanarFace(m_plane, new List<Curve> { new PolylineCurve(pts) }); b.Build(); return b;
        }
        /// <summary>
        /// Only the plane is transformed, and the extents stay in plane units. A scale therefore
        /// leaves the rectangle's size unchanged, unlike RhinoCommon, which transforms the whole
        /// surface.
        /// </summary>
        public override bool Transform(Transform xform) => m_plane.Transform(xform);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(new[] { PointAt(m_x.T0, m_y.T0), PointAt(m_x.T1, m_y.T0), PointAt(m_x.T1, m_y.T1), PointAt(m_x.T0, m_y.T1) });
        public override GeometryBase Duplicate() => new PlaneSurface(m_plane, m_x, m_y);
    }

    /// A face: a planar region (outer loop and holes) or a curve piece moved along a direction.
    public class BrepFace : Surface
    {
        internal Brep m_brep; internal int m_index;
        internal bool m_planar; internal Plane m_plane;              // planar: normal = plane.ZAxis
        internal Curve m_profile; internal Vector3d m_dir; internal bool m_flip;  // extruded: normal = ±(c' x d)
        internal List<List<Curve>> m_loops = new List<List<Curve>>(); // [0] outer, counterclockwise about the normal
        public int FaceIndex => m_index;
        public Brep Brep => m_brep;
        public override bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.Unset;
            if (m_planar) { plane = m_plane; return true; }
            if (!m_profile.IsLinear(tolerance)) return false;
            plane = new Plane(m_profile.PointAtStart, m_profile.PointAtEnd - m_profile.PointAtStart, m_dir);
            if (m_flip) plane.Flip();
            return true;
        }
        public override Vector3d NormalAt(double u, double v)
        {
            if (m_planar) return m_plane.ZAxis;
            var n = Vector3d.CrossProduct(m_profile.DerivativeAt(u), m_dir); n.Unitize(); return m_flip ? -n : n;
        }
        public override Point3d PointAt(double u, double v) => m_planar ? m_plane.PointAt(u, v) : m_profile.PointAt(u) + v * m_dir;
        public override bool ClosestPoint(Point3d testPoint, out double u, out double v) =>
            m_planar ? m_plane.ClosestParameter(testPoint, out u, out v) : ExtrusionSurface.StripClosest(m_profile, m_dir, testPoint, out u, out v);
        /// Planar faces: the extent of the outer loop in plane coordinates; extruded faces: the piece's domain by [0, 1].
        public override Interval Domain(int direction)
        {
            if (!m_planar) return direction == 0 ? m_profile.Domain : new Interval(0, 1);
            var bb = m_loops[0].Select(c => c.GetBoundingBox(Geometry.Transform.ChangeBasis(Plane.WorldXY, m_plane))).Aggregate(BoundingBox.Empty, (a, b) => BoundingBox.Union(a, b));
            return direction == 0 ? new Interval(bb.Min.X, bb.Max.X) : new Interval(bb.Min.Y, bb.Max.Y);
        }
        public int[] AdjacentEdges() => m_brep.m_edges.Where(e => e.m_uses.Any(x => x.face == m_index)).Select(e => e.EdgeIndex).ToArray();
        public int[] AdjacentFaces() => m_brep.m_edges.Where(e => e.m_uses.Any(x => x.face == m_index)).SelectMany(e => e.m_uses.Select(x => x.face)).Where(f => f != m_index).Distinct().ToArray();
        public Brep DuplicateFace(bool duplicateMeshes) { var b = new Brep { m_tol = m_brep.m_tol }; b.m_faces.Add(Copy()); b.Build(); return b; }
        public override Brep ToBrep() => DuplicateFace(false);
        internal BrepFace Copy()
        {
            return new BrepFace { m_planar = m_planar, m_plane = m_plane, m_profile = m_profile?.DuplicateCurve(), m_dir = m_dir, m_flip = m_flip,
                m_loops = m_loops.Select(l => l.Select(c => c.DuplicateCurve()).ToList()).ToList() };
        }
        internal void Flip()
        {
            if (m_planar) m_plane.Flip(); else m_flip = !m_flip;
            foreach (var l in m_loops) { l.Reverse(); foreach (var c in l) c.Reverse(); }
        }
        public override bool Transform(Transform xform)
        {
            if (m_planar) m_plane.Transform(xform);
            else { var o = m_profile.PointAtStart; m_profile.Transform(xform); m_dir = xform * (o + m_dir) - xform * o; }
            foreach (var l in m_loops) foreach (var c in l) c.Transform(xform);
            return true;
        }
        public override BoundingBox GetBoundingBox(bool accurate) { var bb = BoundingBox.Empty; foreach (var c in m_loops[0]) bb.Union(c.GetBoundingBox(accurate)); return bb; }
        public override GeometryBase Duplicate() => DuplicateFace(false);
        /// The loops as closed 2D polygons in the face plane (planar faces only).
        internal List<List<Point2d>> Polygons(int arcSteps)
        {
            return m_loops.Select(l =>
            {
                var pts = new List<Point2d>();
                foreach (var c in l)
                {
                    int n = c is LineCurve ? 1 : c is PolylineCurve pc ? pc.PointCount - 1 : arcSteps;
                    var ts = c is PolylineCurve ? c.Breaks().ToList() : Enumerable.Range(0, n + 1).Select(i => c.Domain.ParameterAt((double)i / n)).ToList();
                    for (int i = 0; i < ts.Count - 1; i++) { m_plane.ClosestParameter(c.PointAt(ts[i]), out double x, out double y); pts.Add(new Point2d(x, y)); }
                }
                return pts;
            }).ToList();
        }
        /// Area and area centroid.
        internal (double, Point3d) AreaCentroid()
        {
            if (m_planar)
            {
                double a = 0, cx = 0, cy = 0;
                foreach (var loop in m_loops) foreach (var c in loop) c.GreenIntegrals(m_plane, ref a, ref cx, ref cy);
                return a == 0 ? (0, Point3d.Unset) : (a, m_plane.PointAt(cx / a, cy / a));
            }
            double area = 0; var sum = Vector3d.Zero; var ts = m_profile.Samples();
            for (int i = 0; i + 1 < ts.Count; i++)
            {
                double m = 0.5 * (ts[i] + ts[i + 1]), h = ts[i + 1] - ts[i];
                double da = Vector3d.CrossProduct(m_profile.DerivativeAt(m), m_dir).Length * h;
                area += da; sum += da * (Vector3d)(m_profile.PointAt(m) + 0.5 * m_dir);
            }
            return area == 0 ? (0, Point3d.Unset) : (area, (Point3d)(sum / area));
        }
    }

    public class BrepEdge : Curve
    {
        internal Curve m_curve; internal int m_index;
        internal List<(int face, int loop, int piece, bool sameDir)> m_uses = new List<(int, int, int, bool)>();
        internal BrepEdge(Curve c, int index) { m_curve = c; m_index = index; }
        public int EdgeIndex => m_index;
        public int[] AdjacentFaces() => m_uses.Select(u => u.face).ToArray();
        public override Interval Domain { get => m_curve.Domain; set => m_curve.Domain = value; }
        public override Point3d PointAt(double t) => m_curve.PointAt(t);
        public override Vector3d DerivativeAt(double t) => m_curve.DerivativeAt(t);
        public override int Degree => m_curve.Degree;
        internal override double[] Breaks() => m_curve.Breaks();
        internal override int SamplesPerSpan => m_curve.SamplesPerSpan;
        internal override double LengthTo(double t) => m_curve.LengthTo(t);
        public override bool ClosestPoint(Point3d p, out double t) => m_curve.ClosestPoint(p, out t);
        public override bool IsLinear(double tolerance) => m_curve.IsLinear(tolerance);
        public override bool IsClosed => m_curve.IsClosed;
        public override bool TryGetArc(out Arc arc, double tolerance) => m_curve.TryGetArc(out arc, tolerance);
        public override bool TryGetPolyline(out Polyline polyline) => m_curve.TryGetPolyline(out polyline);
        public override bool Reverse() => false;
        public override bool Transform(Transform xform) => false;
        public override GeometryBase Duplicate() => m_curve.DuplicateCurve();
        public override BoundingBox GetBoundingBox(bool accurate) => m_curve.GetBoundingBox(accurate);
        internal override IEnumerable<Curve> Pieces() => m_curve.Pieces();
    }

    public class BrepVertex
    {
        internal BrepVertex(Point3d p, int i) { Location = p; VertexIndex = i; }
        public Point3d Location { get; }
        public int VertexIndex { get; }
    }

    public class Brep : GeometryBase
    {
        internal List<BrepFace> m_faces = new List<BrepFace>();
        internal List<BrepEdge> m_edges = new List<BrepEdge>();
        internal List<BrepVertex> m_vertices = new List<BrepVertex>();
        internal double m_tol = 1e-6;
        public Brep() { }
        public override ObjectType ObjectType => ObjectType.Brep;
        public BrepFaceList Faces => new BrepFaceList(this);
        public BrepEdgeList Edges => new BrepEdgeList(this);
        public BrepVertexList Vertices => new BrepVertexList(this);
        /// <summary>
        /// Validity here only means that the brep has at least one face. RhinoCommon checks the
        /// full topology and geometry of the brep.
        /// </summary>
        public override bool IsValid => m_faces.Count > 0;
        public bool IsSolid => m_faces.Count > 0 && m_edges.All(e => e.m_uses.Count == 2);
        public BrepSolidOrientation SolidOrientation
        {
            get
            {
                if (!IsSolid) return BrepSolidOrientation.None;
                double v = SignedVolume();
                return v > 0 ? BrepSolidOrientation.Outward : v < 0 ? BrepSolidOrientation.Inward : BrepSolidOrientation.Unknown;
            }
        }
        /// Volume by the divergence theorem over the faces, each measured along its own normal.
        internal double SignedVolume()
        {
            double v = 0;
            foreach (var f in m_faces)
            {
                if (f.m_planar) { var (a, c) = f.AreaCentroid(); if (a > 0) v += a * ((Vector3d)c * f.m_plane.ZAxis); }
                else
                {
                    var ts = f.m_profile.Samples(); double s = 0;
                    for (int i = 0; i + 1 < ts.Count; i++)
                    {
                        double m = 0.5 * (ts[i] + ts[i + 1]);
                        s += (Vector3d)f.m_profile.PointAt(m) * Vector3d.CrossProduct(f.m_profile.DerivativeAt(m), f.m_dir) * (ts[i + 1] - ts[i]);
                    }
                    v += f.m_flip ? -s : s;
                }
            }
            return v / 3;
        }

        internal BrepFace AddPlanarFace(Plane plane, List<Curve> loops)
        {
            var f = new BrepFace { m_planar = true, m_plane = plane };
            for (int i = 0; i < loops.Count; i++)
            {
                var c = loops[i].DuplicateCurve();
                var o = c.ClosedCurveOrientation(plane);
                if ((i == 0) != (o == CurveOrientation.CounterClockwise)) c.Reverse();
                f.m_loops.Add(c.Pieces().Select(p => p.DuplicateCurve()).ToList());
            }
            m_faces.Add(f); return f;
        }
        internal BrepFace AddExtrudedFace(Curve piece, Vector3d dir)
        {
            var top = piece.DuplicateCurve(); top.Translate(dir); top.Reverse();
            var f = new BrepFace { m_planar = false, m_profile = piece, m_dir = dir };
            f.m_loops.Add(new List<Curve> { piece.DuplicateCurve(), new LineCurve(piece.PointAtEnd, piece.PointAtEnd + dir), top, new LineCurve(piece.PointAtStart + dir, piece.PointAtStart) });
            m_faces.Add(f); return f;
        }
        /// Rebuilds edges and vertices from the face loops: pieces that coincide within the tolerance are one edge.
        internal void Build()
        {
            m_edges.Clear(); m_vertices.Clear();
            double tol = Math.Max(m_tol, RhinoMath.SqrtEpsilon);
            for (int fi = 0; fi < m_faces.Count; fi++)
            {
                var f = m_faces[fi]; f.m_brep = this; f.m_index = fi;
                for (int li = 0; li < f.m_loops.Count; li++)
                    for (int pi = 0; pi < f.m_loops[li].Count; pi++)
                    {
                        var c = f.m_loops[li][pi]; Point3d a = c.PointAtStart, b = c.PointAtEnd, m = c.PointAt(c.Domain.Mid);
                        if (c.GetLength() <= tol) continue;
                        BrepEdge hit = null; bool same = true;
                        foreach (var e in m_edges)
                        {
                            var ec = e.m_curve; Point3d ea = ec.PointAtStart, eb = ec.PointAtEnd;
                            bool s = ea.DistanceTo(a) <= tol && eb.DistanceTo(b) <= tol, r = ea.DistanceTo(b) <= tol && eb.DistanceTo(a) <= tol;
                            if (!(s || r)) continue;
                            ec.ClosestPoint(m, out double t); if (ec.PointAt(t).DistanceTo(m) > tol) continue;
                            hit = e; same = s; break;
                        }
                        if (hit == null) { hit = new BrepEdge(c.DuplicateCurve(), m_edges.Count); m_edges.Add(hit); }
                        hit.m_uses.Add((fi, li, pi, same));
                    }
            }
            foreach (var e in m_edges)
                foreach (var p in new[] { e.PointAtStart, e.PointAtEnd })
                    if (!m_vertices.Any(v => v.Location.DistanceTo(p) <= tol)) m_vertices.Add(new BrepVertex(p, m_vertices.Count));
        }
        /// Turns faces so that neighbours run along each shared edge in opposite directions.
        internal void Orient()
        {
            for (int pass = 0; pass <= m_faces.Count; pass++)
            {
                var done = new bool[m_faces.Count]; bool flipped = false;
                for (int start = 0; start < m_faces.Count && !flipped; start++)
                {
                    if (done[start]) continue;
                    var queue = new Queue<int>(); queue.Enqueue(start); done[start] = true;
                    while (queue.Count > 0 && !flipped)
                    {
                        int f = queue.Dequeue();
                        foreach (var e in m_edges)
                        {
                            if (e.m_uses.Count != 2) continue;
                            var u0 = e.m_uses[0]; var u1 = e.m_uses[1];
                            if (u1.face == f) { var t = u0; u0 = u1; u1 = t; } else if (u0.face != f) continue;
                            if (done[u1.face] || u1.face == f) continue;
                            if (u0.sameDir == u1.sameDir) { m_faces[u1.face].Flip(); Build(); flipped = true; break; }
                            done[u1.face] = true; queue.Enqueue(u1.face);
                        }
                    }
                }
                if (!flipped) return;
            }
        }

        public Brep DuplicateBrep() { var b = new Brep { m_tol = m_tol }; foreach (var f in m_faces) b.m_faces.Add(f.Copy()); b.Build(); return b; }
        public override GeometryBase Duplicate() => DuplicateBrep();
        public override bool Transform(Transform xform) { foreach (var f in m_faces) f.Transform(xform); Build(); return true; }
        public void Flip() { foreach (var f in m_faces) f.Flip(); Build(); }
        /// Adds copies of the other brep's faces (no joining).
        public void Append(Brep other) { if (other == null) return; foreach (var f in other.m_faces) m_faces.Add(f.Copy()); Build(); }
        public override BoundingBox GetBoundingBox(bool accurate) { var bb = BoundingBox.Empty; foreach (var f in m_faces) bb.Union(f.GetBoundingBox(accurate)); return bb; }
        public Curve[] DuplicateEdgeCurves() => DuplicateEdgeCurves(false);
        public Curve[] DuplicateEdgeCurves(bool nakedOnly) => m_edges.Where(e => !nakedOnly || e.m_uses.Count == 1).Select(e => e.m_curve.DuplicateCurve()).ToArray();
        public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner) =>
            m_edges.Where(e => e.m_uses.Count == 1 && ((nakedOuter && e.m_uses[0].loop == 0) || (nakedInner && e.m_uses[0].loop > 0))).Select(e => e.m_curve.DuplicateCurve()).ToArray();
        /// Closes each planar hole bounded by naked edges with a planar face; null when nothing was capped.
        public Brep CapPlanarHoles(double tolerance)
        {
            var naked = DuplicateEdgeCurves(true); if (naked.Length == 0) return null;
            var loops = Curve.JoinCurves(naked, tolerance).Where(c => c.IsClosed || c.PointAtStart.DistanceTo(c.PointAtEnd) <= tolerance).ToList();
            var caps = Brep.CreatePlanarBreps(loops, tolerance);
            if (caps == null || caps.Length == 0) return null;
            var b = DuplicateBrep(); b.m_tol = Math.Max(m_tol, tolerance);
            foreach (var c in caps) foreach (var f in c.m_faces) b.m_faces.Add(f.Copy());
            b.Build(); b.Orient(); return b;
        }
        /// Splitting by another brep is out of reach: no pieces.
        public Brep[] Split(Brep cutter, double intersectionTolerance) => new Brep[0];
        /// Joins adjacent coplanar planar faces into one; true when any were joined.
        public bool MergeCoplanarFaces(double tolerance)
        {
            bool any = false;
            for (bool again = true; again;)
            {
                again = false;
                foreach (var e in m_edges)
                {
                    if (e.m_uses.Count != 2 || e.m_uses[0].face == e.m_uses[1].face) continue;
                    BrepFace a = m_faces[e.m_uses[0].face], b = m_faces[e.m_uses[1].face];
                    if (!a.m_planar || !b.m_planar || a.m_plane.ZAxis * b.m_plane.ZAxis < 1 - RhinoMath.SqrtEpsilon || Math.Abs(a.m_plane.DistanceTo(b.m_plane.Origin)) > tolerance) continue;
                    var shared = new HashSet<(int, int, int)>(m_edges.Where(x => x.m_uses.Count == 2 && x.m_uses.Select(u => u.face).OrderBy(i => i).SequenceEqual(new[] { a.m_index, b.m_index }.OrderBy(i => i))).SelectMany(x => x.m_uses.Select(u => (u.face, u.loop, u.piece))));
                    var pieces = new List<Curve>();
                    foreach (var f in new[] { a, b }) for (int li = 0; li < f.m_loops.Count; li++) for (int pi = 0; pi < f.m_loops[li].Count; pi++) if (!shared.Contains((f.m_index, li, pi))) pieces.Add(f.m_loops[li][pi]);
                    var loops = Curve.JoinCurves(pieces, tolerance, true).Where(c => c.IsClosed).OrderByDescending(c => Math.Abs(c.SignedArea(a.m_plane))).ToList();
                    if (loops.Count == 0) continue;
                    var nb = new Brep(); var nf = nb.AddPlanarFace(a.m_plane, loops);
                    m_faces.Remove(a); m_faces.Remove(b); m_faces.Add(nf); Build(); again = any = true; break;
                }
            }
            return any;
        }
        /// Ray parity against the triangulated faces.
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
        {
            if (!IsSolid) return false;
            var tris = Triangles(16);
            if (tris.Any(t => DistanceToTriangle(point, t.Item1, t.Item2, t.Item3) <= tolerance)) return !strictlyIn;
            var dir = new Vector3d(0.5773, 0.5774, 0.5775); int hits = 0;
            foreach (var (a, b, c) in tris)
            {
                var n = Vector3d.CrossProduct(b - a, c - a); double den = n * dir; if (Math.Abs(den) < 1e-15) continue;
                double t = (n * (a - point)) / den; if (t <= 0) continue;
                var q = point + t * dir;
                if (Vector3d.CrossProduct(b - a, q - a) * n >= 0 && Vector3d.CrossProduct(c - b, q - b) * n >= 0 && Vector3d.CrossProduct(a - c, q - c) * n >= 0) hits++;
            }
            return hits % 2 == 1;
        }
        public Point3d ClosestPoint(Point3d testPoint) { Closest(testPoint, out Point3d p); return p; }
        /// The closest point on a face, with the face, its surface parameters and normal there; false beyond a positive maximum distance.
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            int f = Closest(testPoint, out closestPoint); ci = new ComponentIndex(ComponentIndexType.BrepFace, f); s = t = 0; normal = Vector3d.Unset;
            if (f < 0 || (maximumDistance > 0 && closestPoint.DistanceTo(testPoint) > maximumDistance)) return false;
            m_faces[f].ClosestPoint(closestPoint, out s, out t); normal = m_faces[f].NormalAt(s, t); return true;
        }
        /// <summary>
        /// The search runs over each face's triangulation (32 steps per arc) and then over the
        /// edges, so on curved faces the point lies on a chord. RhinoCommon finds it on the exact
        /// surface.
        /// </summary>
        int Closest(Point3d testPoint, out Point3d best)
        {
            best = Point3d.Unset; double bd = double.MaxValue; int bf = -1;
            foreach (var f in m_faces)
                foreach (var (a, b, c) in Triangles(f, 32)) { var q = ClosestOnTriangle(testPoint, a, b, c); double d = q.DistanceTo(testPoint); if (d < bd) { bd = d; best = q; bf = f.m_index; } }
            foreach (var e in m_edges) { e.ClosestPoint(testPoint, out double t); var q = e.PointAt(t); double d = q.DistanceTo(testPoint); if (d < bd) { bd = d; best = q; bf = e.m_uses[0].face; } }
            return bf;
        }
        internal List<(Point3d, Point3d, Point3d)> Triangles(int arcSteps) => m_faces.SelectMany(f => Triangles(f, arcSteps)).ToList();
        static IEnumerable<(Point3d, Point3d, Point3d)> Triangles(BrepFace f, int arcSteps)
        {
            var m = Mesh.FromFace(f, arcSteps);
            foreach (var t in m.m_faces) { yield return (m.m_vertices[t.A], m.m_vertices[t.B], m.m_vertices[t.C]); if (t.IsQuad) yield return (m.m_vertices[t.A], m.m_vertices[t.C], m.m_vertices[t.D]); }
        }
        static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            var n = Vector3d.CrossProduct(b - a, c - a); if (!n.Unitize()) return a;
            var q = p - ((p - a) * n) * n;
            if (Vector3d.CrossProduct(b - a, q - a) * n >= 0 && Vector3d.CrossProduct(c - b, q - b) * n >= 0 && Vector3d.CrossProduct(a - c, q - c) * n >= 0) return q;
            var cands = new[] { new Line(a, b).ClosestPoint(p, true), new Line(b, c).ClosestPoint(p, true), new Line(c, a).ClosestPoint(p, true) };
            return cands.OrderBy(x => x.DistanceTo(p)).First();
        }
        static double DistanceToTriangle(Point3d p, Point3d a, Point3d b, Point3d c) => ClosestOnTriangle(p, a, b, c).DistanceTo(p);

        /// One brep per outer closed planar curve; curves lying inside it (in its plane) become its holes.
        public static Brep[] CreatePlanarBreps(Curve inputLoop) => CreatePlanarBreps(new[] { inputLoop }, RhinoMath.SqrtEpsilon);
        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps(new[] { inputLoop }, tolerance);
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops) => CreatePlanarBreps(inputLoops, RhinoMath.SqrtEpsilon);
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var loops = new List<(Curve c, Plane p, double a)>();
            foreach (var c in inputLoops)
            {
                if (c == null) continue;
                var cc = c.DuplicateCurve();
                if (!cc.IsClosed && cc.PointAtStart.DistanceTo(cc.PointAtEnd) <= tolerance) cc.MakeClosed(tolerance);
                if (!cc.IsClosed || !cc.TryGetPlane(out Plane p, tolerance)) continue;
                loops.Add((cc, p, Math.Abs(cc.SignedArea(p))));
            }
            loops = loops.OrderByDescending(l => l.a).ToList();
            var depth = new int[loops.Count]; var parent = new int[loops.Count];
            var polys = loops.Select(l => l.c.SamplePoints().Select(q => { l.p.ClosestParameter(q, out double x, out double y); return new Point2d(x, y); }).ToList()).ToList();
            for (int i = 0; i < loops.Count; i++)
            {
                parent[i] = -1;
                for (int j = i - 1; j >= 0; j--)
                {
                    var pj = loops[j].p;
                    if (loops[i].p.ZAxis.IsParallelTo(pj.ZAxis) == 0 || Math.Abs(pj.DistanceTo(loops[i].c.PointAtStart)) > tolerance) continue;
                    bool inside = new[] { loops[i].c.PointAtStart, loops[i].c.PointAt(loops[i].c.Domain.Mid) }.All(q => { pj.ClosestParameter(q, out double x, out double y); return Intersect.Intersection.InPolygon(polys[j], new Point2d(x, y)); });
                    if (inside) { depth[i]++; if (parent[i] < 0) parent[i] = j; }
                }
            }
            var result = new List<Brep>();
            for (int i = 0; i < loops.Count; i++)
            {
                if (depth[i] % 2 == 1) continue;
                var ring = new List<Curve> { loops[i].c };
                for (int k = 0; k < loops.Count; k++) if (depth[k] == depth[i] + 1 && parent[k] == i) ring.Add(loops[k].c);
                var b = new Brep { m_tol = Math.Max(tolerance, 1e-9) }; b.AddPlanarFace(loops[i].p, ring); b.Build(); result.Add(b);
            }
            return result.Count == 0 ? null : result.ToArray();
        }
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance) => Corners(tolerance, corner1, corner2, corner3);
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance) => Corners(tolerance, corner1, corner2, corner3, corner4);
        static Brep Corners(double tol, params Point3d[] pts)
        {
            var pl = new PolylineCurve(pts.Concat(new[] { pts[0] }));
            if (!pl.TryGetPlane(out Plane p, tol)) return null;
            var b = new Brep { m_tol = Math.Max(tol, 1e-9) }; b.AddPlanarFace(p, new List<Curve> { pl }); b.Build(); return b;
        }
        /// Joins breps that share edges; faces are turned to agree with their neighbours.
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var all = new Brep { m_tol = Math.Max(tolerance, 1e-9) };
            foreach (var b in brepsToJoin) if (b != null) foreach (var f in b.m_faces) all.m_faces.Add(f.Copy());
            if (all.m_faces.Count == 0) return null;
            all.Build(); all.Orient();
            var comp = new int[all.m_faces.Count]; for (int i = 0; i < comp.Length; i++) comp[i] = i;
            int Find(int i) { while (comp[i] != i) i = comp[i] = comp[comp[i]]; return i; }
            foreach (var e in all.m_edges) for (int k = 1; k < e.m_uses.Count; k++) comp[Find(e.m_uses[k].face)] = Find(e.m_uses[0].face);
            return all.m_faces.GroupBy(f => Find(f.m_index)).Select(g => { var b = new Brep { m_tol = all.m_tol }; foreach (var f in g) b.m_faces.Add(f.Copy()); b.Build(); return b; }).ToArray();
        }
        /// Boolean difference is out of reach: null, as the host reports a failed boolean.
        public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance) => null;
    }

    public class MeshingParameters
    {
        internal int m_arcSteps;
        public MeshingParameters() { m_arcSteps = 16; }
        /// Accepted; arcs are divided by the fixed step count of the preset.
        public double RelativeTolerance { get; set; }
        public static MeshingParameters Coarse => new MeshingParameters { m_arcSteps = 6 };
        public static MeshingParameters Default => new MeshingParameters();
    }

    public class Mesh : GeometryBase
    {
        internal List<Point3d> m_vertices = new List<Point3d>();
        internal List<MeshFace> m_faces = new List<MeshFace>();
        public override ObjectType ObjectType => ObjectType.Mesh;
        public MeshVertexList Vertices => new MeshVertexList(this);
        public MeshFaceList Faces => new MeshFaceList(this);
        public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(this);
        public override bool IsValid => m_vertices.Count > 0 && m_faces.Count > 0 && m_faces.All(f => f.A < m_vertices.Count && f.B < m_vertices.Count && f.C < m_vertices.Count && f.D < m_vertices.Count);
        public Mesh DuplicateMesh() => new Mesh { m_vertices = new List<Point3d>(m_vertices), m_faces = new List<MeshFace>(m_faces) };
        public override GeometryBase Duplicate() => DuplicateMesh();
        public override bool Transform(Transform xform) { for (int i = 0; i < m_vertices.Count; i++) m_vertices[i] = xform * m_vertices[i]; return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(m_vertices);
        public void Append(Mesh other)
        {
            if (other == null) return; int o = m_vertices.Count; m_vertices.AddRange(other.m_vertices);
            foreach (var f in other.m_faces) m_faces.Add(new MeshFace(f.A + o, f.B + o, f.C + o, f.D + o));
        }
        public void Append(IEnumerable<Mesh> meshes) { foreach (var m in meshes) Append(m); }
        /// One mesh per face: planar faces are triangulated, extruded faces become strips of quads.
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null || !brep.IsValid) return null;
            int steps = (meshingParameters ?? MeshingParameters.Default).m_arcSteps;
            return brep.m_faces.Select(f => FromFace(f, steps)).ToArray();
        }
        internal static Mesh FromFace(BrepFace f, int arcSteps)
        {
            var m = new Mesh();
            if (!f.m_planar)
            {
                var c = f.m_profile; int n = c is LineCurve ? 1 : arcSteps;
                for (int i = 0; i <= n; i++) { var p = c.PointAt(c.Domain.ParameterAt((double)i / n)); m.m_vertices.Add(p); m.m_vertices.Add(p + f.m_dir); }
                for (int i = 0; i < n; i++) m.m_faces.Add(f.m_flip ? new MeshFace(2 * i, 2 * i + 1, 2 * i + 3, 2 * i + 2) : new MeshFace(2 * i, 2 * i + 2, 2 * i + 3, 2 * i + 1));
                return m;
            }
            var polys = f.Polygons(arcSteps);
            var tri = Triangulation.Triangulate(polys, out List<Point2d> pts);
            foreach (var p in pts) m.m_vertices.Add(f.m_plane.PointAt(p.X, p.Y));
            foreach (var t in tri) m.m_faces.Add(new MeshFace(t.Item1, t.Item2, t.Item3));
            return m;
        }
        public static Mesh CreateFromSphere(Sphere sphere, int xCount, int yCount)
        {
            if (!sphere.IsValid || xCount < 3 || yCount < 2) return null;
            var m = new Mesh(); var c = sphere.Center; double r = sphere.Radius;
            m.m_vertices.Add(c - new Vector3d(0, 0, r));
            for (int j = 1; j < yCount; j++)
            {
                double phi = -Math.PI / 2 + Math.PI * j / yCount;
                for (int i = 0; i < xCount; i++) { double th = 2 * Math.PI * i / xCount; m.m_vertices.Add(c + r * new Vector3d(Math.Cos(phi) * Math.Cos(th), Math.Cos(phi) * Math.Sin(th), Math.Sin(phi))); }
            }
            m.m_vertices.Add(c + new Vector3d(0, 0, r)); int top = m.m_vertices.Count - 1;
            for (int i = 0; i < xCount; i++) m.m_faces.Add(new MeshFace(0, 1 + (i + 1) % xCount, 1 + i));
            for (int j = 0; j < yCount - 2; j++)
                for (int i = 0; i < xCount; i++)
                {
                    int a = 1 + j * xCount + i, b = 1 + j * xCount + (i + 1) % xCount;
                    m.m_faces.Add(new MeshFace(a, b, b + xCount, a + xCount));
                }
            int last = 1 + (yCount - 2) * xCount;
            for (int i = 0; i < xCount; i++) m.m_faces.Add(new MeshFace(last + i, last + (i + 1) % xCount, top));
            return m;
        }
    }

    /// Ear clipping of a polygon with holes (holes bridged to the outer boundary first).
    internal static class Triangulation
    {
        static double Cross(Point2d o, Point2d a, Point2d b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        static double Area(List<Point2d> p) { double a = 0; for (int i = 0; i < p.Count; i++) { var q = p[(i + 1) % p.Count]; a += p[i].X * q.Y - q.X * p[i].Y; } return a / 2; }
        static bool SegmentsCross(Point2d a, Point2d b, Point2d c, Point2d d)
        {
            double d1 = Cross(a, b, c), d2 = Cross(a, b, d), d3 = Cross(c, d, a), d4 = Cross(c, d, b);
            return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
        }
        internal static List<(int, int, int)> Triangulate(List<List<Point2d>> loops, out List<Point2d> pts)
        {
            pts = new List<Point2d>(); var res = new List<(int, int, int)>();
            if (loops.Count == 0 || loops[0].Count < 3) return res;
            var idxLoops = new List<List<int>>();
            foreach (var l in loops) { var ids = new List<int>(); foreach (var p in l) { ids.Add(pts.Count); pts.Add(p); } idxLoops.Add(ids); }
            var P = pts;
            var outer = idxLoops[0]; if (Area(outer.Select(i => P[i]).ToList()) < 0) outer.Reverse();
            var holes = idxLoops.Skip(1).Where(h => h.Count >= 3).ToList();
            foreach (var h in holes) if (Area(h.Select(i => P[i]).ToList()) > 0) h.Reverse();
            foreach (var h in holes.OrderByDescending(h => h.Max(i => P[i].X)))
            {
                int hv = h.OrderByDescending(i => P[i].X).First(); int hs = h.IndexOf(hv);
                int best = -1; double bd = double.MaxValue;
                for (int k = 0; k < outer.Count; k++)
                {
                    var ov = P[outer[k]]; double d = ov.DistanceTo(P[hv]); if (d >= bd) continue;
                    bool blocked = false;
                    foreach (var ring in new[] { outer }.Concat(holes))
                        for (int e = 0; e < ring.Count && !blocked; e++)
                        {
                            int a = ring[e], b = ring[(e + 1) % ring.Count];
                            if (a == outer[k] || b == outer[k] || a == hv || b == hv) continue;
                            blocked = SegmentsCross(ov, P[hv], P[a], P[b]);
                        }
                    if (!blocked) { bd = d; best = k; }
                }
                if (best < 0) continue;
                var bridge = new List<int>();
                for (int k = 0; k <= h.Count; k++) bridge.Add(h[(hs + k) % h.Count]);
                bridge.Add(outer[best]);
                outer.InsertRange(best + 1, bridge);
            }
            var poly = new List<int>(outer);
            int guard = 0;
            while (poly.Count > 3 && guard++ < 100000)
            {
                bool clipped = false;
                for (int i = 0; i < poly.Count; i++)
                {
                    int ia = poly[(i + poly.Count - 1) % poly.Count], ib = poly[i], ic = poly[(i + 1) % poly.Count];
                    if (Cross(P[ia], P[ib], P[ic]) <= 1e-18) continue;
                    bool inside = false;
                    for (int k = 0; k < poly.Count && !inside; k++)
                    {
                        int iv = poly[k]; if (iv == ia || iv == ib || iv == ic || P[iv] == P[ia] || P[iv] == P[ib] || P[iv] == P[ic]) continue;
                        inside = Cross(P[ia], P[ib], P[iv]) >= 0 && Cross(P[ib], P[ic], P[iv]) >= 0 && Cross(P[ic], P[ia], P[iv]) >= 0;
                    }
                    if (inside) continue;
                    res.Add((ia, ib, ic)); poly.RemoveAt(i); clipped = true; break;
                }
                if (!clipped) { int ia = poly[poly.Count - 1], ib = poly[0], ic = poly[1]; res.Add((ia, ib, ic)); poly.RemoveAt(0); }
            }
            if (poly.Count == 3) res.Add((poly[0], poly[1], poly[2]));
            return res;
        }
    }

    public class AreaMassProperties
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }
        public static AreaMassProperties Compute(Brep brep)
        {
            if (brep == null || !brep.IsValid) return null;
            double a = 0; var s = Vector3d.Zero;
            foreach (var f in brep.m_faces) { var (fa, c) = f.AreaCentroid(); if (fa > 0) { a += fa; s += fa * (Vector3d)c; } }
            return a > 0 ? new AreaMassProperties { Area = a, Centroid = (Point3d)(s / a) } : null;
        }
        /// The region inside a closed planar curve.
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed || !closedPlanarCurve.TryGetPlane(out Plane pl)) return null;
            double a = 0, cx = 0, cy = 0; closedPlanarCurve.GreenIntegrals(pl, ref a, ref cx, ref cy);
            if (a == 0) return null;
            return new AreaMassProperties { Area = Math.Abs(a), Centroid = pl.PointAt(cx / a, cy / a) };
        }
        public static AreaMassProperties Compute(Mesh mesh)
        {
            if (mesh == null || !mesh.IsValid) return null;
            double a = 0; var s = Vector3d.Zero; var v = mesh.m_vertices;
            foreach (var f in mesh.m_faces)
                foreach (var (p, q, r) in f.IsQuad ? new[] { (v[f.A], v[f.B], v[f.C]), (v[f.A], v[f.C], v[f.D]) } : new[] { (v[f.A], v[f.B], v[f.C]) })
                { double ta = 0.5 * Vector3d.CrossProduct(q - p, r - p).Length; a += ta; s += ta * ((Vector3d)p + (Vector3d)q + (Vector3d)r) / 3; }
            return a > 0 ? new AreaMassProperties { Area = a, Centroid = (Point3d)(s / a) } : null;
        }
    }

    /// An extrusion: profiles in the XY plane of the path plane (Z along the path, Y up) swept along a straight path.
    public class Extrusion : Surface
    {
        Point3d m_a, m_b; Vector3d m_up; readonly List<Curve> m_profiles = new List<Curve>(); bool m_cap;
        public Extrusion() { }
        public bool SetPathAndUp(Point3d a, Point3d b, Vector3d up)
        {
            var z = b - a; if (z.IsTiny() || up.IsTiny() || up.IsParallelTo(z) != 0) return false;
            m_a = a; m_b = b; m_up = up; return true;
        }
        public bool SetOuterProfile(Curve outerProfile, bool cap)
        {
            if (outerProfile == null || !outerProfile.IsClosed && cap) return false;
            m_profiles.Clear(); m_profiles.Add(outerProfile.DuplicateCurve()); m_cap = cap; return true;
        }
        public bool AddInnerProfile(Curve innerProfile)
        {
            if (m_profiles.Count == 0 || innerProfile == null || !innerProfile.IsClosed) return false;
            m_profiles.Add(innerProfile.DuplicateCurve()); return true;
        }
        public int ProfileCount => m_profiles.Count;
        public Point3d PathStart => m_a;
        public Point3d PathEnd => m_b;
        public bool IsMiteredAtStart => false;
        public bool IsMiteredAtEnd => false;
        public override bool IsValid => m_profiles.Count > 0 && m_a.DistanceTo(m_b) > 0 && m_up.IsValid && !m_up.IsTiny();
        public Plane GetPathPlane(double s)
        {
            var z = m_b - m_a; var y = m_up - (m_up * z) / (z * z) * z;
            var x = Vector3d.CrossProduct(y, z); return new Plane(m_a + s * z, x, y);
        }
        public Curve Profile3d(int profileIndex, double s)
        {
            if (profileIndex < 0 || profileIndex >= m_profiles.Count) return null;
            var c = m_profiles[profileIndex].DuplicateCurve(); c.Transform(Geometry.Transform.ChangeBasis(GetPathPlane(s), Plane.WorldXY)); return c;
        }
        /// <summary>
        /// The splitKinkyFaces argument is ignored. Here each profile piece already becomes a face
        /// of its own, whereas RhinoCommon splits faces at kinks only when the argument is true.
        /// </summary>
        public Brep ToBrep(bool splitKinkyFaces) => ToBrep();
        public override Brep ToBrep()
        {
            if (!IsValid) return null;
            var b = new Brep(); var z = m_b - m_a;
            for (int i = 0; i < m_profiles.Count; i++)
            {
                var c = Profile3d(i, 0); var o = c.ClosedCurveOrientation(GetPathPlane(0));
                if ((i == 0) != (o == CurveOrientation.CounterClockwise)) c.Reverse();
                foreach (var p in c.Pieces()) b.AddExtrudedFace(p.DuplicateCurve(), z);
            }
            if (m_cap)
            {
                var bottom = GetPathPlane(0); bottom.Flip(); b.AddPlanarFace(bottom, Enumerable.Range(0, m_profiles.Count).Select(i => Profile3d(i, 0)).ToList());
                b.AddPlanarFace(GetPathPlane(1), Enumerable.Range(0, m_profiles.Count).Select(i => Profile3d(i, 1)).ToList());
            }
            b.Build(); return b;
        }
        /// <summary>
        /// An extrusion never reports a plane here, not even when its profile is a straight line.
        /// RhinoCommon finds the plane of such a flat extrusion.
        /// </summary>
        public override bool TryGetPlane(out Plane plane, double tolerance) { plane = Plane.Unset; return false; }
        public override Vector3d NormalAt(double u, double v) { var n = Vector3d.CrossProduct(m_profiles[0].TangentAt(u), Vector3d.ZAxis); n.Unitize(); return GetPathPlane(0).XAxis * n.X + GetPathPlane(0).YAxis * n.Y; }
        public override Point3d PointAt(double u, double v) { var p = m_profiles[0].PointAt(u); return GetPathPlane(v).PointAt(p.X, p.Y); }
        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            var z = m_b - m_a; v = Math.Max(0, Math.Min(1, ((testPoint - m_a) * z) / (z * z)));
            GetPathPlane(v).RemapToPlaneSpace(testPoint, out Point3d q); m_profiles[0].ClosestPoint(new Point3d(q.X, q.Y, 0), out u); return true;
        }
        public override Interval Domain(int direction) => direction == 0 ? m_profiles[0].Domain : new Interval(0, 1);
        public override bool Transform(Transform xform)
        {
            var pl = GetPathPlane(0); var up = m_a + m_up; m_a = xform * m_a; m_b = xform * m_b; m_up = xform * up - m_a;
            var npl = GetPathPlane(0); var x = Geometry.Transform.ChangeBasis(Plane.WorldXY, npl) * xform * Geometry.Transform.ChangeBasis(pl, Plane.WorldXY);
            foreach (var c in m_profiles) c.Transform(x);
            return true;
        }
        public override BoundingBox GetBoundingBox(bool accurate) { var bb = BoundingBox.Empty; for (int i = 0; i < m_profiles.Count; i++) { bb.Union(Profile3d(i, 0).GetBoundingBox(accurate)); bb.Union(Profile3d(i, 1).GetBoundingBox(accurate)); } return bb; }
        public override GeometryBase Duplicate()
        {
            var e = new Extrusion { m_a = m_a, m_b = m_b, m_up = m_up, m_cap = m_cap };
            e.m_profiles.AddRange(m_profiles.Select(c => c.DuplicateCurve())); return e;
        }
    }

    /// <summary>
    /// The class has no members here. In RhinoCommon SpaceMorph is an abstract base whose
    /// subclasses morph points and geometry.
    /// </summary>
    public class SpaceMorph
    {
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        readonly Brep m_brep;
        internal BrepFaceList(Brep b) { m_brep = b; }
        public int Count => m_brep.m_faces.Count;
        public BrepFace this[int index] => m_brep.m_faces[index];
        /// The faces are planar regions or strips, already trimmed to their loops and free of kinks.
        public bool ShrinkFaces() => true;
        public bool SplitKinkyFaces() => true;
        public bool SplitKinkyFaces(double kinkTolerance, bool compact) => true;
        public IEnumerator<BrepFace> GetEnumerator() => m_brep.m_faces.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        readonly Brep m_brep;
        internal BrepEdgeList(Brep b) { m_brep = b; }
        public int Count => m_brep.m_edges.Count;
        public BrepEdge this[int index] => m_brep.m_edges[index];
        public IEnumerator<BrepEdge> GetEnumerator() => m_brep.m_edges.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepVertexList : IEnumerable<BrepVertex>
    {
        readonly Brep m_brep;
        internal BrepVertexList(Brep b) { m_brep = b; }
        public int Count => m_brep.m_vertices.Count;
        public BrepVertex this[int index] => m_brep.m_vertices[index];
        public IEnumerator<BrepVertex> GetEnumerator() => m_brep.m_vertices.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshVertexList : IEnumerable<Point3d>
    {
        readonly Mesh m_mesh;
        internal MeshVertexList(Mesh m) { m_mesh = m; }
        public int Count => m_mesh.m_vertices.Count;
        public Point3d this[int index] { get => m_mesh.m_vertices[index]; set => m_mesh.m_vertices[index] = value; }
        public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));
        public int Add(Point3d vertex) { m_mesh.m_vertices.Add(vertex); return m_mesh.m_vertices.Count - 1; }
        public IEnumerator<Point3d> GetEnumerator() => m_mesh.m_vertices.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        readonly Mesh m_mesh;
        internal MeshFaceList(Mesh m) { m_mesh = m; }
        public int Count => m_mesh.m_faces.Count;
        public MeshFace this[int index] => m_mesh.m_faces[index];
        public int AddFace(int a, int b, int c) => AddFace(new MeshFace(a, b, c));
        public int AddFace(int a, int b, int c, int d) => AddFace(new MeshFace(a, b, c, d));
        public int AddFace(MeshFace face) { m_mesh.m_faces.Add(face); return m_mesh.m_faces.Count - 1; }
        public IEnumerator<MeshFace> GetEnumerator() => m_mesh.m_faces.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// Edges between faces, with vertices at the same place taken as one.
    public class MeshTopologyEdgeList
    {
        readonly List<int[]> m_faces = new List<int[]>();
        internal MeshTopologyEdgeList(Mesh m)
        {
            var ids = new Dictionary<Point3d, int>(); var map = m.m_vertices.Select(p => { if (!ids.TryGetValue(p, out int i)) ids[p] = i = ids.Count; return i; }).ToList();
            var edges = new Dictionary<(int, int), List<int>>();
            for (int fi = 0; fi < m.m_faces.Count; fi++)
            {
                var f = m.m_faces[fi]; var vs = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                for (int k = 0; k < vs.Length; k++)
                {
                    int a = map[vs[k]], b = map[vs[(k + 1) % vs.Length]]; var key = a < b ? (a, b) : (b, a);
                    if (!edges.TryGetValue(key, out var l)) edges[key] = l = new List<int>();
                    if (!l.Contains(fi)) l.Add(fi);
                }
            }
            m_faces = edges.Values.Select(l => l.ToArray()).ToList();
        }
        public int Count => m_faces.Count;
        public int[] GetConnectedFaces(int topologyEdgeIndex) => m_faces[topologyEdgeIndex];
    }
}
