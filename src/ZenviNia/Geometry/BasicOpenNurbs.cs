using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// Small vector, curve and brep helpers, and the text forms of vectors and transforms used in
    /// element records.
    /// </summary>
    public static class BasicOpenNurbs
    {
        /// <summary>
        /// The angle between two vectors, from 0 to π. A zero vector gives 0.
        /// </summary>
        public static double calcAngleBetweenVectors(Vector3d a, Vector3d b)
        {
            return Math.Atan2(Vector3d.CrossProduct(a, b).Length, a * b);
        }
        /// <summary>
        /// The angle turning from towards to, counter-clockwise about axis, from 0 up to 2π. Both
        /// vectors are taken square to the axis first.
        /// </summary>
        public static double calcAngleBetweenVectors(Vector3d axis, Vector3d from, Vector3d to)
        {
            Vector3d n = axis;
            if (!n.Unitize())
                return calcAngleBetweenVectors(from, to);
            Vector3d f = from - (from * n) * n, t = to - (to * n) * n;
            double angle = Math.Atan2(n * Vector3d.CrossProduct(f, t), f * t);
            if (angle < 0)
                angle += 2 * Math.PI;
            return angle >= 2 * Math.PI ? 0 : angle;
        }

        /// <summary>
        /// Width (X) and height (Y) of a closed curve that is a rectangle within tol, or
        /// Point2d.Unset. A rectangle square to the world axes is measured along the axes of the
        /// world plane it lies in (X and Y for XY, Y and Z for YZ, Z and X for ZX); any other
        /// rectangle along its first and second edges.
        /// </summary>
        public static Point2d GetRectangleDimensions(Curve c, double tol)
        {
            if (c == null || !c.IsClosed)
                return Point2d.Unset;
            Polyline pl;
            if (!c.TryGetPolyline(out pl) || pl == null)
            {
                PolyCurve pc = CurveConverter.SimplifyCurve(c, tol, tol, Rhino.RhinoMath.DefaultAngleTolerance, false) as PolyCurve;
                if (pc == null || !pc.TryGetPolyline(out pl) || pl == null)
                    return Point2d.Unset;
            }
            // Corners: vertices where the outline turns, the repeated end left out.
            List<Point3d> pts = new List<Point3d>(pl);
            if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= tol)
                pts.RemoveAt(pts.Count - 1);
            List<Point3d> corners = new List<Point3d>();
            for (int i = 0; i < pts.Count; i++)
            {
                Point3d prev = pts[(i + pts.Count - 1) % pts.Count], next = pts[(i + 1) % pts.Count];
                if (pts[i].DistanceTo(prev) <= tol)
                    continue;
                if (new Line(prev, next).DistanceTo(pts[i], true) > tol)
                    corners.Add(pts[i]);
            }
            if (corners.Count != 4)
                return Point2d.Unset;
            Vector3d e0 = corners[1] - corners[0], e1 = corners[2] - corners[1], e2 = corners[3] - corners[2], e3 = corners[0] - corners[3];
            if (Math.Abs(e0.Length - e2.Length) > tol || Math.Abs(e1.Length - e3.Length) > tol)
                return Point2d.Unset;
            if (Math.Abs(corners[0].DistanceTo(corners[2]) - corners[1].DistanceTo(corners[3])) > tol)
                return Point2d.Unset;
            Plane plane = new Plane(corners[0], e0, -e3);
            if (!plane.IsValid || Math.Abs(plane.DistanceTo(corners[2])) > tol)
                return Point2d.Unset;
            BoundingBox bb = new BoundingBox(corners);
            Vector3d d = bb.Diagonal;
            double angTol = Math.Max(1e-9, tol / e0.Length);
            if (d.X <= tol && (e0.IsParallelTo(Vector3d.YAxis, angTol) != 0 || e0.IsParallelTo(Vector3d.ZAxis, angTol) != 0))
                return new Point2d(d.Y, d.Z);
            if (d.Y <= tol && (e0.IsParallelTo(Vector3d.ZAxis, angTol) != 0 || e0.IsParallelTo(Vector3d.XAxis, angTol) != 0))
                return new Point2d(d.Z, d.X);
            if (d.Z <= tol && (e0.IsParallelTo(Vector3d.XAxis, angTol) != 0 || e0.IsParallelTo(Vector3d.YAxis, angTol) != 0))
                return new Point2d(d.X, d.Y);
            return new Point2d(e0.Length, e1.Length);
        }

        /// <summary>
        /// Copies of the edges used by one face only.
        /// </summary>
        public static List<Curve> GetNakedEdgeCurves(Brep brep)
        {
            if (brep == null)
                return null;
            return brep.DuplicateNakedEdgeCurves(true, true).ToList();
        }

        /// <summary>
        /// Reads a vector written as "x,y,z" (as Vector3d prints itself). Malformed numbers throw.
        /// </summary>
        public static Vector3d VecFromString(string str)
        {
            double[] v = ParseNumbers(str, 3);
            return new Vector3d(v[0], v[1], v[2]);
        }
        /// <summary>
        /// Reads a transform written as its sixteen entries row by row, separated by commas (as
        /// Transform prints itself). Malformed numbers throw.
        /// </summary>
        public static Transform XFormFromString(string str)
        {
            double[] v = ParseNumbers(str, 16);
            Transform xf = new Transform();
            for (int i = 0; i < 16; i++)
                xf[i / 4, i % 4] = v[i];
            return xf;
        }
        private static double[] ParseNumbers(string str, int count)
        {
            if (str == null)
                throw new FormatException();
            string[] parts = str.Trim().Trim('(', ')', '[', ']', '{', '}').Split(',');
            if (parts.Length != count)
                throw new FormatException(str);
            double[] rc = new double[count];
            for (int i = 0; i < count; i++)
                rc[i] = double.Parse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            return rc;
        }
    }
}
