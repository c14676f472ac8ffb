using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace ZenviNia.SolviFen
{
    /// <summary>
    /// The bridge between the model, kept in metres, and the units of the active Rhino document,
    /// with the document helpers the model needs (section sweeps, section blocks, layers).
    /// </summary>
    public static class SolviFen
    {
        /// <summary>
        /// Metres to document units: 1000 in a millimetre document, 1 without a document or units.
        /// </summary>
        public static double mScaleToCAD
        {
            get
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc == null || doc.ModelUnitSystem == UnitSystem.None)
                    return 1.0;
                return RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
            }
        }
        /// <summary>
        /// Document units to metres: 1 / mScaleToCAD.
        /// </summary>
        public static double mScaleFromCAD { get { return 1.0 / mScaleToCAD; } }
        /// <summary>
        /// Scales about the world origin by mScaleToCAD.
        /// </summary>
        public static Transform mXformToCAD { get { return Transform.Scale(Point3d.Origin, mScaleToCAD); } }
        /// <summary>
        /// Scales about the world origin by mScaleFromCAD.
        /// </summary>
        public static Transform mXformFromCAD { get { return Transform.Scale(Point3d.Origin, mScaleFromCAD); } }

        /// <summary>
        /// Sweeps a profile, already placed at the start of the rail, along the rail. A straight
        /// rail extrudes the profile; a curved rail is followed in steps of at most 5 degrees of
        /// turning (at least the angle tolerance), the profile carried by frames that turn with
        /// the rail (or keep their Y axis towards up when up is valid), and joined from planar
        /// faces. With closed set the ends are capped. Null when the sweep fails.
        /// </summary>
        public static Brep SweepProfile(Curve rail, Curve profile, bool closed, Vector3d up, double tol, double angTol)
        {
            if (rail == null || profile == null || !rail.IsValid || !profile.IsValid)
                return null;
            if (!(tol > 0))
                tol = RhinoMath.ZeroTolerance;
            Brep rc;
            if (rail.IsLinear(tol))
            {
                Surface srf = Surface.CreateExtrusion(profile, rail.PointAtEnd - rail.PointAtStart);
                rc = srf?.ToBrep();
            }
            else
                rc = sweepCurved(rail, profile, up, tol, angTol);
            if (rc != null && closed)
                rc = rc.CapPlanarHoles(tol) ?? rc;
            return rc;
        }
        private static Brep sweepCurved(Curve rail, Curve profile, Vector3d up, double tol, double angTol)
        {
            List<Point3d> section = profilePoints(profile);
            if (section.Count < 2)
                return null;
            List<Plane> frames = railFrames(rail, up, Math.Max(angTol, Math.PI / 36));
            if (frames.Count < 2)
                return null;
            List<Point3d>[] sections = new List<Point3d>[frames.Count];
            for (int k = 0; k < frames.Count; k++)
            {
                Transform xf = Transform.PlaneToPlane(frames[0], frames[k]);
                sections[k] = section.Select(p => xf * p).ToList();
            }
            List<Brep> faces = new List<Brep>();
            for (int k = 0; k + 1 < frames.Count; k++)
            {
                for (int j = 0; j + 1 < section.Count; j++)
                {
                    Point3d a = sections[k][j], b = sections[k][j + 1], c = sections[k + 1][j + 1], d = sections[k + 1][j];
                    Brep quad = Brep.CreateFromCornerPoints(a, b, c, d, tol);
                    if (quad != null)
                    {
                        faces.Add(quad);
                        continue;
                    }
                    Brep t1 = Brep.CreateFromCornerPoints(a, b, c, tol), t2 = Brep.CreateFromCornerPoints(a, c, d, tol);
                    if (t1 != null)
                        faces.Add(t1);
                    if (t2 != null)
                        faces.Add(t2);
                }
            }
            Brep[] joined = Brep.JoinBreps(faces, tol);
            if (joined == null || joined.Length == 0)
                return null;
            return joined.OrderByDescending(b => b.Faces.Count).First();
        }
        /// <summary>
        /// The profile as points: polyline vertices, line ends, arcs in steps of 10 degrees, other
        /// curves in 16 steps.
        /// </summary>
        private static List<Point3d> profilePoints(Curve profile)
        {
            Polyline pl;
            if (profile.TryGetPolyline(out pl) && pl != null)
                return new List<Point3d>(pl);
            List<Curve> pieces = new List<Curve>();
            PolyCurve pc = profile as PolyCurve;
            if (pc != null)
                pieces.AddRange(pc.Explode());
            else
                pieces.Add(profile);
            List<Point3d> pts = new List<Point3d>();
            foreach (Curve piece in pieces)
            {
                int steps = 16;
                if (piece is LineCurve || piece.IsLinear(RhinoMath.ZeroTolerance))
                    steps = 1;
                else if (piece is ArcCurve)
                    steps = Math.Max(2, (int)Math.Ceiling(Math.Abs(((ArcCurve)piece).AngleRadians) / (Math.PI / 18)));
                for (int i = pts.Count == 0 ? 0 : 1; i <= steps; i++)
                    pts.Add(piece.PointAt(piece.Domain.ParameterAt(i / (double)steps)));
            }
            return pts;
        }
        /// <summary>
        /// Frames along the rail, X along the tangent. Each frame is the one before turned from
        /// the old tangent to the new one, or, with a valid up, has its Y axis towards up.
        /// </summary>
        private static List<Plane> railFrames(Curve rail, Vector3d up, double maxTurn)
        {
            List<double> ts = new List<double>();
            Polyline pl;
            bool polyline = rail.TryGetPolyline(out pl) && pl != null && pl.Count > 2;
            if (polyline)
            {
                for (int i = 0; i < pl.Count; i++)
                    ts.Add(i);
            }
            else
            {
                const int probes = 64;
                double turn = 0;
                Vector3d prev = rail.TangentAtStart;
                for (int i = 1; i <= probes; i++)
                {
                    Vector3d tan = rail.TangentAt(rail.Domain.ParameterAt(i / (double)probes));
                    turn += Vector3d.VectorAngle(prev, tan);
                    prev = tan;
                }
                int steps = Math.Max(2, Math.Min(256, (int)Math.Ceiling(turn / maxTurn)));
                for (int i = 0; i <= steps; i++)
                    ts.Add(rail.Domain.ParameterAt(i / (double)steps));
            }
            List<Plane> frames = new List<Plane>();
            Vector3d lastTangent = Vector3d.Unset;
            for (int i = 0; i < ts.Count; i++)
            {
                Point3d pt = polyline ? pl[i] : rail.PointAt(ts[i]);
                Vector3d tangent;
                if (polyline)
                {
                    // A corner takes the mean of the two edge directions, as a mitre.
                    Vector3d din = i > 0 ? pl[i] - pl[i - 1] : Vector3d.Zero, dout = i + 1 < pl.Count ? pl[i + 1] - pl[i] : Vector3d.Zero;
                    din.Unitize();
                    dout.Unitize();
                    tangent = din + dout;
                }
                else
                    tangent = rail.TangentAt(ts[i]);
                if (!tangent.Unitize())
                    continue;
                Plane frame;
                Vector3d y = up.IsValid ? up - (up * tangent) * tangent : Vector3d.Unset;
                if (y.IsValid && y.Unitize())
                    frame = new Plane(pt, tangent, y);
                else if (frames.Count == 0)
                {
                    Vector3d perp = Vector3d.Zero;
                    perp.PerpendicularTo(tangent);
                    frame = new Plane(pt, tangent, Vector3d.CrossProduct(tangent, perp));
                }
                else
                {
                    Plane last = frames[frames.Count - 1];
                    Transform rot = Transform.Rotation(lastTangent, tangent, Point3d.Origin);
                    frame = new Plane(pt, tangent, rot * last.YAxis);
                }
                frames.Add(frame);
                lastTangent = tangent;
            }
            return frames;
        }

        /// <summary>
        /// Makes a block definition named name from the object's geometry, on layer (when it is a
        /// layer index), with its base point at the world origin, and deletes the object. Returns
        /// the definition's index, or -1.
        /// </summary>
        public static int CreateInstanceDefinition(RhinoDoc doc, RhinoObject obj, string name, int layer)
        {
            if (doc == null || obj == null || obj.Geometry == null || string.IsNullOrEmpty(name))
                return -1;
            ObjectAttributes att = obj.Attributes != null ? obj.Attributes.Duplicate() : doc.CreateDefaultAttributes();
            if (layer >= 0 && layer < doc.Layers.Count)
                att.LayerIndex = layer;
            int index = doc.InstanceDefinitions.Add(name, "", Point3d.Origin, new GeometryBase[] { obj.Geometry }, new ObjectAttributes[] { att });
            if (index >= 0)
                doc.Objects.Delete(obj.Id, true);
            return index;
        }

        /// <summary>
        /// The layer named name (case ignored) under parent (a Layer or a layer id; null takes a
        /// layer of that name anywhere, a top-level one first). When there is none and create is
        /// set, it is added under parent. Null otherwise.
        /// </summary>
        public static Layer findLayer(RhinoDoc doc, string name, object parent, bool create)
        {
            if (doc == null || string.IsNullOrEmpty(name))
                return null;
            Guid parentId = Guid.Empty;
            if (parent is Layer)
                parentId = ((Layer)parent).Id;
            else if (parent is Guid)
                parentId = (Guid)parent;
            Layer found = null;
            foreach (Layer l in doc.Layers)
            {
                if (!string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (l.ParentLayerId == parentId)
                    return l;
                if (parent == null && found == null)
                    found = l;
            }
            if (found != null || !create)
                return found;
            int index = doc.Layers.Add(new Layer { Name = name, ParentLayerId = parentId });
            return index >= 0 ? doc.Layers[index] : null;
        }
    }
}
