// Stand-in for Grasshopper's goo (the host program's API): the wrappers that carry data between
// parameters, the standard value and geometry goo, and the conversions between them.
using System;
using System.Drawing;
using System.Globalization;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// Defines goo that wrap a value in m_value, and conversions in GH_Convert that all casts go
    /// through. CastFrom and CastTo call GH_Convert.TryTo, which tries these in turn: the object
    /// itself, its unwrapped ScriptVariable, a goo built by ToGoo or by a parameterless constructor
    /// plus CastFrom, and then ConvertValue for the target type. At the Secondary level, a Guid or
    /// id string can also resolve to the geometry of an object in RhinoDoc.ActiveDoc.
    /// </summary>
    public interface IGH_Goo : GH_ISerializable
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
        string ToString();
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo DuplicateGeometry();
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
        bool IsReferencedGeometry { get; }
        bool IsGeometryLoaded { get; }
        Guid ReferenceID { get; set; }
        bool LoadGeometry();
        bool LoadGeometry(RhinoDoc doc);
        void ClearCaches();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;
        protected GH_Goo() { }
        protected GH_Goo(T internal_data) { m_value = internal_data; }

        public virtual T Value { get => m_value; set => m_value = value; }
        public abstract bool IsValid { get; }
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public abstract override string ToString();
        public virtual object ScriptVariable() => m_value;

        public virtual bool CastFrom(object source) => GH_Convert.TryTo(source, ref m_value);
        public virtual bool CastTo<Q>(ref Q target) => GH_Convert.TryTo(this, ref target);

        bool IGH_Goo.CastTo<Q>(out Q target)
        {
            target = default(Q);
            return CastTo(ref target);
        }

        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo() { }
        protected GH_GeometricGoo(T internal_data) : base(internal_data) { }

        public override bool IsValid => m_value != null;
        public override IGH_Goo Duplicate() => DuplicateGeometry();
        public abstract BoundingBox Boundingbox { get; }
        public abstract BoundingBox GetBoundingBox(Transform xform);
        public abstract IGH_GeometricGoo DuplicateGeometry();
        public abstract IGH_GeometricGoo Transform(Transform xform);
        public abstract IGH_GeometricGoo Morph(SpaceMorph xmorph);

        public virtual Guid ReferenceID { get; set; } = Guid.Empty;
        public virtual bool IsReferencedGeometry => ReferenceID != Guid.Empty;
        public virtual bool IsGeometryLoaded => m_value != null;
        public virtual bool LoadGeometry() => LoadGeometry(RhinoDoc.ActiveDoc);
        public virtual bool LoadGeometry(RhinoDoc doc)
        {
            if (!IsReferencedGeometry || doc == null) return IsGeometryLoaded;
            var obj = doc.Objects.Find(ReferenceID);
            return obj != null && CastFrom(obj.Geometry);
        }
        public virtual void ClearCaches() { }

        public virtual bool CastTo<Q>(out Q target)
        {
            target = default(Q);
            return GH_Convert.TryTo(this, ref target);
        }
    }

    // Value goo.

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "Represents an integer number";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
        public override bool Write(GH_IWriter writer) { writer.SetInt32("number", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetInt32("number"); return true; }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }
        public override bool IsValid => RhinoMath.IsValidDouble(m_value);
        public override string TypeName => "Number";
        public override string TypeDescription => "Represents a floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
        public override bool Write(GH_IWriter writer) { writer.SetDouble("number", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetDouble("number"); return true; }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { m_value = ""; }
        public GH_String(string value) : base(value) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "Represents a text string";
        public override IGH_Goo Duplicate() => new GH_String(m_value);
        public override string ToString() => m_value ?? "";
        public override bool Write(GH_IWriter writer) { writer.SetString("string", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetString("string"); return true; }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "Represents a boolean state";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
        public override string ToString() => m_value ? "True" : "False";
        public override bool Write(GH_IWriter writer) { writer.SetBoolean("boolean", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetBoolean("boolean"); return true; }
    }

    public class GH_Guid : GH_Goo<Guid>
    {
        public GH_Guid() { }
        public GH_Guid(Guid value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Guid";
        public override string TypeDescription => "Represents a globally unique identifier";
        public override IGH_Goo Duplicate() => new GH_Guid(m_value);
        public override string ToString() => m_value.ToString();
        public override bool Write(GH_IWriter writer) { writer.SetGuid("guid", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetGuid("guid"); return true; }
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { }
        public GH_Colour(Color value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Colour";
        public override string TypeDescription => "Represents an ARGB colour";
        public override IGH_Goo Duplicate() => new GH_Colour(m_value);
        public override string ToString() => m_value.A + "," + m_value.R + "," + m_value.G + "," + m_value.B;
        public override bool Write(GH_IWriter writer) { writer.SetInt32("argb", m_value.ToArgb()); return true; }
        public override bool Read(GH_IReader reader) { m_value = Color.FromArgb(reader.GetInt32("argb")); return true; }
    }

    // Geometry goo: transforms work on a duplicate; morphing is not supported (null).

    public class GH_Point : GH_GeometricGoo<Point3d>
    {
        public GH_Point() { m_value = Point3d.Unset; }
        public GH_Point(Point3d value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Point";
        public override string TypeDescription => "Contains a collection of three-dimensional points";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Point(m_value) { ReferenceID = ReferenceID };
        public override string ToString() => m_value.ToString();
        public override BoundingBox Boundingbox => GetBoundingBox(Rhino.Geometry.Transform.Identity);
        public override BoundingBox GetBoundingBox(Transform xform) => new BoundingBox(new[] { xform * m_value });
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Point(xform * m_value);
        /// <summary>
        /// Grasshopper's own GH_Point moves its location through the space morph; this stub gives
        /// null, as do the other geometry goo here.
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;
    }

    public class GH_Vector : GH_GeometricGoo<Vector3d>
    {
        public GH_Vector() { m_value = Vector3d.Zero; }
        public GH_Vector(Vector3d value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Vector";
        public override string TypeDescription => "Contains a collection of three-dimensional vectors";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Vector(m_value);
        public override string ToString() => m_value.ToString();
        public override BoundingBox Boundingbox => GetBoundingBox(Rhino.Geometry.Transform.Identity);
        public override BoundingBox GetBoundingBox(Transform xform) => new BoundingBox(new[] { Point3d.Origin, new Point3d(xform * m_value) });
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Vector(xform * m_value);
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;
    }

    public class GH_Plane : GH_GeometricGoo<Plane>
    {
        public GH_Plane() { m_value = Plane.WorldXY; }
        public GH_Plane(Plane value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Plane";
        public override string TypeDescription => "Contains a collection of three-dimensional axis-systems";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Plane(m_value);
        public override string ToString() => "O(" + m_value.Origin + ") Z(" + m_value.ZAxis + ")";
        public override BoundingBox Boundingbox => GetBoundingBox(Rhino.Geometry.Transform.Identity);
        public override BoundingBox GetBoundingBox(Transform xform) => new BoundingBox(new[] { xform * m_value.Origin });
        public override IGH_GeometricGoo Transform(Transform xform) { var p = m_value; return p.Transform(xform) ? new GH_Plane(p) : null; }
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;
    }

    public class GH_Line : GH_GeometricGoo<Line>
    {
        public GH_Line() { m_value = Line.Unset; }
        public GH_Line(Line value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Line";
        public override string TypeDescription => "Contains a collection of line segments";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Line(m_value) { ReferenceID = ReferenceID };
        public override string ToString() => "Line (L:" + m_value.Length.ToString("0.####", CultureInfo.InvariantCulture) + ")";
        public override BoundingBox Boundingbox => GetBoundingBox(Rhino.Geometry.Transform.Identity);
        public override BoundingBox GetBoundingBox(Transform xform) => new BoundingBox(new[] { xform * m_value.From, xform * m_value.To });
        public override IGH_GeometricGoo Transform(Transform xform) { var l = m_value; return l.Transform(xform) ? new GH_Line(l) : null; }
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;
    }

    public class GH_Circle : GH_GeometricGoo<Circle>
    {
        public GH_Circle() { m_value = Circle.Unset; }
        public GH_Circle(Circle value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Circle";
        public override string TypeDescription => "Contains a collection of circles";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Circle(m_value) { ReferenceID = ReferenceID };
        public override string ToString() => "Circle (R:" + m_value.Radius.ToString("0.####", CultureInfo.InvariantCulture) + ")";
        public override BoundingBox Boundingbox => GetBoundingBox(Rhino.Geometry.Transform.Identity);
        public override BoundingBox GetBoundingBox(Transform xform) { var c = m_value; c.Transform(xform); return c.BoundingBox; }
        public override IGH_GeometricGoo Transform(Transform xform) { var c = m_value; return c.Transform(xform) ? new GH_Circle(c) : null; }
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;
    }

    public class GH_Curve : GH_GeometricGoo<Curve>
    {
        public GH_Curve() { }
        public GH_Curve(Curve value) : base(value) { }
        public override string TypeName => "Curve";
        public override string TypeDescription => "Contains a collection of generic curves";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Curve(m_value?.DuplicateCurve()) { ReferenceID = ReferenceID };
        public override string ToString() => m_value == null ? "Null Curve" : (m_value.IsClosed ? "Closed Curve" : "Curve");
        public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(true);
        public override BoundingBox GetBoundingBox(Transform xform) => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(xform);
        public override IGH_GeometricGoo Transform(Transform xform) { var c = m_value?.DuplicateCurve(); return c != null && c.Transform(xform) ? new GH_Curve(c) : null; }
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;
    }

    public class GH_Brep : GH_GeometricGoo<Brep>
    {
        public GH_Brep() { }
        public GH_Brep(Brep value) : base(value) { }
        public override string TypeName => "Brep";
        public override string TypeDescription => "Contains a collection of Breps (Boundary REPresentations)";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Brep(m_value?.DuplicateBrep()) { ReferenceID = ReferenceID };
        public override string ToString() => m_value == null ? "Null Brep" : (m_value.IsSolid ? "Closed Brep" : "Open Brep");
        public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(true);
        public override BoundingBox GetBoundingBox(Transform xform) => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(xform);
        public override IGH_GeometricGoo Transform(Transform xform) { var b = m_value?.DuplicateBrep(); return b != null && b.Transform(xform) ? new GH_Brep(b) : null; }
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;
    }

    public class GH_Mesh : GH_GeometricGoo<Mesh>
    {
        public GH_Mesh() { }
        public GH_Mesh(Mesh value) : base(value) { }
        public override string TypeName => "Mesh";
        public override string TypeDescription => "Contains a collection of polygon meshes";
        public override IGH_GeometricGoo DuplicateGeometry() => new GH_Mesh(m_value?.DuplicateMesh()) { ReferenceID = ReferenceID };
        public override string ToString() => m_value == null ? "Null Mesh" : "Mesh (V:" + m_value.Vertices.Count + " F:" + m_value.Faces.Count + ")";
        public override BoundingBox Boundingbox => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(true);
        public override BoundingBox GetBoundingBox(Transform xform) => m_value == null ? BoundingBox.Empty : m_value.GetBoundingBox(xform);
        public override IGH_GeometricGoo Transform(Transform xform) { var m = m_value?.DuplicateMesh(); return m != null && m.Transform(xform) ? new GH_Mesh(m) : null; }
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(DisplayPipeline pipeline, Color color, int thickness) { Pipeline = pipeline; Color = color; Thickness = thickness; }
        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(DisplayPipeline pipeline, DisplayMaterial material) { Pipeline = pipeline; Material = material; }
        public DisplayPipeline Pipeline { get; }
        public DisplayMaterial Material { get; }
    }

    public enum GH_Conversion { Primary = 1, Secondary = 2, Both = 3 }

    /// <summary>
    /// Only these type handles exist in this stub; Grasshopper's GH_TypeLib defines many more, such
    /// as those for numbers and text.
    /// </summary>
    public static class GH_TypeLib
    {
        public static readonly Type t_gh_point = typeof(GH_Point), t_rc_point3d = typeof(Point3d);
        public static readonly Type t_gh_int = typeof(GH_Integer), t_int32 = typeof(int);
        public static readonly Type t_gh_circle = typeof(GH_Circle), t_rc_circle = typeof(Circle);
        public static readonly Type t_gh_plane = typeof(GH_Plane), t_rc_plane = typeof(Plane);
        public static readonly Type t_gh_line = typeof(GH_Line), t_rc_line = typeof(Line);
        public static readonly Type t_gh_curve = typeof(GH_Curve), t_rc_curve = typeof(Curve);
        public static readonly Type t_gh_brep = typeof(GH_Brep), t_rc_brep = typeof(Brep);
        public static readonly Type t_gh_mesh = typeof(GH_Mesh), t_rc_mesh = typeof(Mesh);
        public static readonly Type t_guid = typeof(Guid);
    }

    public static class GH_Convert
    {
        public static bool ToBrep(object data, ref Brep rc, GH_Conversion conversion_level)
        {
            Brep b = null;
            if (!TryTo(data, ref b, conversion_level)) return false;
            rc = b;
            return true;
        }

        /// <summary>Referenced geometry converts to the id of the object it refers to.</summary>
        public static bool ToString(object data, out string destination, GH_Conversion conversion_level)
        {
            destination = null;
            if (data is IGH_GeometricGoo g && g.IsReferencedGeometry) { destination = g.ReferenceID.ToString(); return true; }
            return TryTo(data, ref destination, conversion_level);
        }

        public static bool ToGHPoint(object data, GH_Conversion conversion_level, ref GH_Point destination) => ToGoo(data, conversion_level, ref destination);
        public static bool ToGHLine(object data, GH_Conversion conversion_level, ref GH_Line destination) => ToGoo(data, conversion_level, ref destination);
        public static bool ToGHCircle(object data, GH_Conversion conversion_level, ref GH_Circle destination) => ToGoo(data, conversion_level, ref destination);
        public static bool ToGHCurve(object data, GH_Conversion conversion_level, ref GH_Curve destination) => ToGoo(data, conversion_level, ref destination);

        public static Rectangle ToRectangle(RectangleF rec) => Rectangle.Round(rec);

        private static bool ToGoo<G>(object data, GH_Conversion level, ref G destination) where G : class, IGH_Goo, new()
        {
            if (data is G same) { destination = (G)same.Duplicate(); return true; }
            var g = new G();
            if (!g.CastFrom(data)) return false;
            destination = g;
            return true;
        }

        internal static object Unwrap(object data) => data is IGH_Goo goo ? goo.ScriptVariable() : data;

        /// <summary>Wraps a plain value in the standard goo for its type (null if there is none).</summary>
        internal static IGH_Goo ToGoo(object value)
        {
            switch (value)
            {
                case null: return null;
                case IGH_Goo g: return g;
                case int i: return new GH_Integer(i);
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case string s: return new GH_String(s);
                case bool b: return new GH_Boolean(b);
                case Guid id: return new GH_Guid(id);
                case Color c: return new GH_Colour(c);
                case Point3d p: return new GH_Point(p);
                case Vector3d v: return new GH_Vector(v);
                case Plane pl: return new GH_Plane(pl);
                case Line l: return new GH_Line(l);
                case Circle ci: return new GH_Circle(ci);
                case Curve cu: return new GH_Curve(cu);
                case Brep br: return new GH_Brep(br);
                case Surface su: return new GH_Brep(su.ToBrep());
                case Mesh m: return new GH_Mesh(m);
            }
            return null;
        }

        internal static bool TryTo<Q>(object data, ref Q target) => TryTo(data, ref target, GH_Conversion.Both);

        /// <summary>
        /// Converts goo or a plain value to Q: the object itself, its wrapped value, a standard goo,
        /// a number, text, a Rhino value or geometry, or (secondary) the geometry of a Rhino object id.
        /// </summary>
        internal static bool TryTo<Q>(object data, ref Q target, GH_Conversion level)
        {
            if (data == null) return false;
            if (data is Q same) { target = same; return true; }
            object v = Unwrap(data);
            if (v == null) return false;
            if (v is Q val) { target = val; return true; }
            Type t = typeof(Q);
            if (typeof(IGH_Goo).IsAssignableFrom(t))
            {
                if (t.IsAbstract || t.IsInterface)
                {
                    var g = ToGoo(v);
                    if (g is Q gq) { target = gq; return true; }
                    return false;
                }
                if (t.GetConstructor(Type.EmptyTypes) == null) return false;
                var goo = (IGH_Goo)Activator.CreateInstance(t);
                if (!goo.CastFrom(data)) return false;
                target = (Q)goo;
                return true;
            }
            if (ConvertValue(v, t, level, out object r)) { target = (Q)r; return true; }
            return false;
        }

        private static bool ConvertValue(object v, Type t, GH_Conversion level, out object r)
        {
            r = null;
            var inv = CultureInfo.InvariantCulture;
            bool secondary = (level & GH_Conversion.Secondary) != 0;
            if (t == typeof(int))
            {
                if (v is double d && RhinoMath.IsValidDouble(d)) r = (int)Math.Round(d);
                else if (v is bool b) r = b ? 1 : 0;
                else if (v is string s && int.TryParse(s.Trim(), NumberStyles.Integer, inv, out int i)) r = i;
                else if (v is string s2 && double.TryParse(s2.Trim(), NumberStyles.Float, inv, out double d2)) r = (int)Math.Round(d2);
            }
            else if (t == typeof(double))
            {
                if (v is int i) r = (double)i;
                else if (v is bool b) r = b ? 1.0 : 0.0;
                else if (v is string s && double.TryParse(s.Trim(), NumberStyles.Float, inv, out double d)) r = d;
            }
            else if (t == typeof(bool))
            {
                if (v is int i) r = i != 0;
                else if (v is double d) r = d != 0;
                else if (v is string s)
                {
                    s = s.Trim().ToLowerInvariant();
                    if (s == "true" || s == "yes" || s == "1") r = true;
                    else if (s == "false" || s == "no" || s == "0") r = false;
                }
            }
            else if (t == typeof(string))
            {
                if (v is IFormattable f) r = f.ToString(null, inv);
                else if (v is string || v is bool || v is Guid) r = v.ToString();
                else if (secondary) r = v.ToString();
            }
            else if (t == typeof(Guid))
            {
                if (v is string s && Guid.TryParse(s, out Guid g)) r = g;
            }
            else if (t == typeof(Color))
            {
                // Only an integer ARGB value converts to a colour here; Grasshopper also turns
                // text, such as colour names or comma-separated channel values, into colours.
                if (v is int i) r = Color.FromArgb(i);
            }
            else if (t == typeof(Point3d))
            {
                if (v is Vector3d vec) r = new Point3d(vec);
                else if (v is Plane pl) r = pl.Origin;
                else if (v is Circle c) r = c.Center;
            }
            else if (t == typeof(Vector3d))
            {
                if (v is Point3d p) r = new Vector3d(p);
                else if (v is Line l) r = l.Direction;
                else if (v is Plane pl) r = pl.ZAxis;
            }
            else if (t == typeof(Plane))
            {
                if (v is Circle c) r = c.Plane;
                else if (v is Point3d p) { var pl = Plane.WorldXY; pl.Origin = p; r = pl; }
                else if (v is Curve cu && cu.TryGetPlane(out Plane cpl)) r = cpl;
            }
            else if (t == typeof(Line))
            {
                if (v is Curve cu && cu.IsLinear()) r = new Line(cu.PointAtStart, cu.PointAtEnd);
            }
            else if (t == typeof(Circle))
            {
                if (v is Curve cu && cu.TryGetCircle(out Circle c)) r = c;
            }
            else if (t.IsAssignableFrom(typeof(LineCurve)) && v is Line l) r = new LineCurve(l);
            else if (t.IsAssignableFrom(typeof(ArcCurve)) && v is Circle c) r = new ArcCurve(c);
            else if (t == typeof(Brep))
            {
                if (v is Surface s) r = s.ToBrep();
                else if (secondary && (v is Guid || v is string))
                {
                    var gb = GeometryOf(v);
                    if (gb is Brep br) r = br;
                    else if (gb != null && ConvertValue(gb, t, GH_Conversion.Primary, out object rb)) r = rb;
                }
            }
            else if (t == typeof(Surface))
            {
                if (v is Brep b && b.Faces.Count == 1) r = b.Faces[0];
            }
            else if (t == typeof(Mesh))
            {
                if (v is Brep b) { var ms = Mesh.CreateFromBrep(b, MeshingParameters.Coarse); if (ms != null && ms.Length > 0) { var m = new Mesh(); foreach (var x in ms) m.Append(x); r = m; } }
            }
            if (r == null && secondary && (v is Guid || v is string) && t != typeof(string) && t != typeof(Guid) && GeometryOf(v) is object geo && t.IsInstanceOfType(geo))
                r = geo;
            return r != null;
        }

        private static GeometryBase GeometryOf(object id)
        {
            Guid g = id is Guid gg ? gg : Guid.TryParse(id as string, out Guid p) ? p : Guid.Empty;
            if (g == Guid.Empty || RhinoDoc.ActiveDoc == null) return null;
            return RhinoDoc.ActiveDoc.Objects.Find(g)?.Geometry;
        }
    }
}
