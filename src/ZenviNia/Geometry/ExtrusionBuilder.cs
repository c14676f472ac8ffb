using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// Recognises a closed brep that is a straight extrusion (a prism, or a cylinder-like solid):
    /// two parallel planar end faces, every other edge a straight line square to them.
    /// </summary>
    public static class ExtrusionBuilder
    {
        public class ExtrusionOptions
        {
            /// <summary>
            /// Profile segments shorter than this are merged into their neighbours.
            /// </summary>
            public double MergeTolerance;
            /// <summary>
            /// Simplify the profiles into lines and arcs, merging collinear pieces.
            /// </summary>
            public bool Simplify { get; set; }
            public ExtrusionOptions(double mergeTol)
            {
                MergeTolerance = mergeTol;
            }
        }

        /// <summary>
        /// The extrusion of the brep, or null when it is not a closed straight extrusion within
        /// tol. Of several possible end-face pairs, the one whose faces have the most edges wins,
        /// then the longest.
        /// </summary>
        public static Extrusion createExtrusionFromBRep(Brep brep, ExtrusionOptions options, double tol)
        {
            if (brep == null || !brep.IsSolid)
                return null;
            if (!(tol > 0))
                tol = RhinoMath.SqrtEpsilon;
            const double angTol = 1e-3;
            int count = brep.Faces.Count;
            Plane[] planes = new Plane[count];
            bool[] planar = new bool[count];
            for (int i = 0; i < count; i++)
                planar[i] = brep.Faces[i].TryGetPlane(out planes[i], tol);
            int bestA = -1, bestEdges = -1;
            Vector3d bestDir = Vector3d.Unset;
            double bestDepth = 0;
            for (int a = 0; a < count; a++)
            {
                if (!planar[a])
                    continue;
                for (int b = a + 1; b < count; b++)
                {
                    if (!planar[b] || planes[a].ZAxis.IsParallelTo(planes[b].ZAxis, angTol) == 0)
                        continue;
                    double depth = planes[a].DistanceTo(planes[b].Origin);
                    if (Math.Abs(depth) <= tol)
                        continue;
                    Vector3d dir = planes[a].ZAxis * depth;
                    if (!isExtrusion(brep, planar, planes, a, b, dir, tol, angTol))
                        continue;
                    int edges = brep.Faces[a].AdjacentEdges().Length;
                    if (edges > bestEdges || (edges == bestEdges && Math.Abs(depth) > bestDepth + tol))
                    {
                        bestA = a;
                        bestEdges = edges;
                        bestDir = dir;
                        bestDepth = Math.Abs(depth);
                    }
                }
            }
            if (bestA < 0)
                return null;
            return buildExtrusion(brep.Faces[bestA], planes[bestA], bestDir, options, tol);
        }

        /// <summary>
        /// True when faces a and b can be the ends: every other planar face runs along dir, and
        /// every edge lies in one end plane or is a line along dir joining the two.
        /// </summary>
        private static bool isExtrusion(Brep brep, bool[] planar, Plane[] planes, int a, int b, Vector3d dir, double tol, double angTol)
        {
            for (int i = 0; i < planar.Length; i++)
                if (i != a && i != b && planar[i] && !planes[i].ZAxis.IsPerpendicularTo(dir, angTol))
                    return false;
            Plane pa = planes[a], pb = planes[b];
            foreach (BrepEdge e in brep.Edges)
            {
                Point3d s = e.PointAtStart, m = e.PointAt(e.Domain.Mid), t = e.PointAtEnd;
                if (onPlane(pa, tol, s, m, t) || onPlane(pb, tol, s, m, t))
                    continue;
                if (!e.IsLinear(tol) || (t - s).IsParallelTo(dir, angTol) == 0)
                    return false;
                bool joins = (onPlane(pa, tol, s) && onPlane(pb, tol, t)) || (onPlane(pb, tol, s) && onPlane(pa, tol, t));
                if (!joins)
                    return false;
            }
            return true;
        }
        private static bool onPlane(Plane p, double tol, params Point3d[] pts)
        {
            return pts.All(q => Math.Abs(p.DistanceTo(q)) <= tol);
        }

        /// <summary>
        /// The extrusion from the end face along dir: the path runs from the face's centroid, and
        /// the profiles are the face's loops in the path plane.
        /// </summary>
        private static Extrusion buildExtrusion(BrepFace face, Plane plane, Vector3d dir, ExtrusionOptions options, double tol)
        {
            Brep faceBrep = face.DuplicateFace(false);
            Point3d start = plane.Origin;
            AreaMassProperties amp = AreaMassProperties.Compute(faceBrep);
            if (amp != null && amp.Centroid.IsValid)
                start = amp.Centroid;
            Vector3d up = dir.IsParallelTo(Vector3d.ZAxis) != 0 ? Vector3d.YAxis : Vector3d.ZAxis;
            Extrusion ext = new Extrusion();
            if (!ext.SetPathAndUp(start, start + dir, up))
                return null;
            Transform toProfile = Transform.ChangeBasis(Plane.WorldXY, ext.GetPathPlane(0)) * Transform.PlanarProjection(plane);
            List<Curve> outer = loops(faceBrep, true, false, tol);
            if (outer.Count != 1)
                return null;
            List<Curve> inner = loops(faceBrep, false, true, tol);
            bool first = true;
            foreach (Curve loop in outer.Concat(inner))
            {
                Curve c = loop;
                c.Transform(toProfile);
                if (options != null && options.Simplify)
                    c = CurveConverter.SimplifyCurve(c, tol, options.MergeTolerance, RhinoMath.DefaultAngleTolerance, true) ?? c;
                if (!c.IsClosed)
                    c.MakeClosed(tol);
                if (first ? !ext.SetOuterProfile(c, true) : !ext.AddInnerProfile(c))
                    return null;
                first = false;
            }
            return ext.IsValid ? ext : null;
        }
        private static List<Curve> loops(Brep faceBrep, bool outer, bool inner, double tol)
        {
            Curve[] edges = faceBrep.DuplicateNakedEdgeCurves(outer, inner);
            if (edges == null || edges.Length == 0)
                return new List<Curve>();
            Curve[] joined = Curve.JoinCurves(edges, tol);
            return joined == null ? new List<Curve>() : joined.ToList();
        }
    }
}
