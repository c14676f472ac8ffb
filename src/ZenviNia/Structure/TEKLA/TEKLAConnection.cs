/*
 * Holds Tekla connection and control-geometry definitions and writes them into a Tekla model.
 * TEKLAConnection builds one Tekla component from a name, a number, an optional attributes file
 * and its primary and secondary parts. Each control class looks up an existing Tekla control
 * object by this object's Guid in options.TeklaParts. If one is found it is updated, otherwise a
 * new one is inserted. Rhino coordinates and extensions are multiplied by 1000 on the way.
 */
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Catalogs;
using ZenviNia.Ifc;
using ZenviNia.SolviFen;
using ZenviNia.Structure;
using System;
using System.Collections.Generic;

using Rhino.Geometry;

namespace ZenviNia.Structure.TEKLA
{
    public class TEKLAConnection : StructObj
    {
        internal TEKLAPart PrimaryPart;
        internal List<TEKLAPart> SecondaryParts = new List<TEKLAPart>();
        internal int Number;
        /// <summary>
        /// An empty string skips loading any attributes file.
        /// </summary>
        internal string AttributesFile = "";
        public TEKLAConnection() { }
        internal TEKLAConnection(string name, int number, TEKLAPart primarypart, List<TEKLAPart> secondaryparts)
            : base(0, name)
        {
            PrimaryPart = primarypart;
            SecondaryParts = secondaryparts;
            Number = number;
        }
        internal void CreateConnection(TEKLAPart.GenerateOptions options)
        {
            // conn and connection refer to the same object as cadconn, so Name and Number land on
            // the one connection that is inserted.
            Tekla.Structures.Model.Connection cadconn = new Tekla.Structures.Model.Connection();
            Tekla.Structures.Model.Connection conn = cadconn;
            string n = Name;
            conn.Name = n;
            Tekla.Structures.Model.Connection connection = cadconn;
            int num = Number;
            connection.Number = num;
            if (!string.IsNullOrEmpty(AttributesFile))
                cadconn.LoadAttributesFromFile(AttributesFile);
            cadconn.SetPrimaryObject(PrimaryPart.GetModelPart(options));
            // Exactly one secondary uses the single-object setter; zero or several go through
            // SetSecondaryObjects as an ArrayList of model parts.
            if (SecondaryParts.Count == 1)
                cadconn.SetSecondaryObject(SecondaryParts[0].GetModelPart(options));
            else
            {
                cadconn.SetSecondaryObjects(new System.Collections.ArrayList(SecondaryParts.ConvertAll(delegate (TEKLAPart part) { return part.GetModelPart(options); })));
            }
            // Insert comes before Modify so the component exists in the model when it is modified.
            cadconn.Insert();
            cadconn.Modify();
        }

        /// <summary>
        /// By default every connection may export; subclasses can override this to refuse.
        /// </summary>
        internal virtual bool CanExportIfc(DatabaseIfc model, IfcProduct primaryifc, IfcElement primaryel)
        {
            return true;
        }
    }
    public class TEKLAControlGeometry : StructObj
    {
        public TEKLAControlGeometry() { }

        /// <summary>
        /// The base returns false, meaning nothing was applied; each subclass here overrides it and
        /// returns true.
        /// </summary>
        internal virtual bool ApplyToModel(TEKLAPart.GenerateOptions options) { return false; }
    }
    public class TeklaControlPoint : TEKLAControlGeometry
    {
        internal Rhino.Geometry.Point3d Location = Rhino.Geometry.Point3d.Unset;
        internal TeklaControlPoint(Point3d pt, string name)
        {
            Location = pt;
            Name = name;
        }
        internal override bool ApplyToModel(TEKLAPart.GenerateOptions options)
        {
            {
                Guid guid = Guid;
                // The string form is stored as the new point's ID user property.
                string str = guid.ToString();
                // An existing point with this Guid is moved rather than duplicated; otherwise a
                // new one is created under that Guid.
                if (options.TeklaParts.ControlPoints.ContainsKey(Guid))
                {
                    ControlPoint cp = options.TeklaParts.ControlPoints[Guid];
                    // Example: Location (2, 3, 0) becomes (2000, 3000, 0).
                    cp.Point = new Tekla.Structures.Geometry3d.Point(Location.X * 1000, Location.Y * 1000, Location.Z * 1000);
                    cp.Modify();
                }
                else
                {
                    Tekla.Structures.Model.ControlPoint cp = new Tekla.Structures.Model.ControlPoint() { Point = new Tekla.Structures.Geometry3d.Point(Location.X * 1000, Location.Y * 1000, Location.Z * 1000) };
                    cp.SetUserProperty("ID", str);
                    cp.Identifier = new Tekla.Structures.Identifier(Guid);
                    cp.Insert();
                }
            }
            return true;
        }
    }
    public class TEKLAControlCurve : TEKLAControlGeometry
    {
        internal double Extension;
        public TEKLAControlCurve() { }
    }
    public class TEKLAControlLine : TEKLAControlCurve
    {
        internal Rhino.Geometry.Line Line = Rhino.Geometry.Line.Unset;
        internal bool IsMagnetic;
        internal TEKLAControlLine(Rhino.Geometry.Line pl, string name, System.Drawing.Color color, bool magnetic, double extension)
        {
            Line = pl;
            Name = name;
            Color = color;
            IsMagnetic = magnetic;
            Extension = extension;
        }
        internal override bool ApplyToModel(TEKLAPart.GenerateOptions options)
        {
            {
                // Lines are matched by Guid like control points, so a repeat run updates the same
                // Tekla line instead of adding another.
                if (options.TeklaParts.ControlLines.ContainsKey(Guid))
                {
                    ControlLine cp = options.TeklaParts.ControlLines[Guid];
                    cp.Line = new Tekla.Structures.Geometry3d.LineSegment(new Tekla.Structures.Geometry3d.Point(Line.FromX * 1000, Line.FromY * 1000, Line.FromZ * 1000), new Tekla.Structures.Geometry3d.Point(Line.ToX * 1000, Line.ToY * 1000, Line.ToZ * 1000));
                    // The identifier is replaced only when Name is given, so an unnamed line keeps
                    // its Guid identifier.
                    if (!string.IsNullOrEmpty(Name))
                        cp.Identifier = new Identifier(Name);
                    // Enum.TryParse matches Color.Name against the enum member names,
                    // case-sensitively; a name with no matching member leaves the line's current
                    // color as it is.
                    ControlLine.ControlLineColorEnum colorEnum = default(ControlLine.ControlLineColorEnum);
                    if (Enum.TryParse<ControlLine.ControlLineColorEnum>(Color.Name, out colorEnum))
                        cp.Color = colorEnum;
                    // Extension is scaled like the geometry, so 0.5 becomes 500.
                    cp.Extension = Extension * 1000;
                    cp.IsMagnetic = IsMagnetic;
                    cp.Modify();
                }
                else
                {
                    Tekla.Structures.Model.ControlLine cp = new Tekla.Structures.Model.ControlLine();
                    // A new line is identified by Guid only, even when Name is set.
                    cp.Identifier = new Tekla.Structures.Identifier(Guid);
                    cp.Line = new Tekla.Structures.Geometry3d.LineSegment(new Tekla.Structures.Geometry3d.Point(Line.FromX * 1000, Line.FromY * 1000, Line.FromZ * 1000), new Tekla.Structures.Geometry3d.Point(Line.ToX * 1000, Line.ToY * 1000, Line.ToZ * 1000));
                    Tekla.Structures.Model.ControlLine.ControlLineColorEnum colorEnum = default(Tekla.Structures.Model.ControlLine.ControlLineColorEnum);
                    // If the color name does not parse, the new line keeps the enum's default
                    // color.
                    if (Enum.TryParse<Tekla.Structures.Model.ControlLine.ControlLineColorEnum>(Color.Name, out colorEnum))
                        cp.Color = colorEnum;
                    cp.Extension = Extension * 1000;
                    cp.IsMagnetic = IsMagnetic;

                    cp.Insert();
                }
            }
            return true;
        }
    }
    public class TEKLAControlCircle : TEKLAControlCurve
    {
        internal Rhino.Geometry.Circle Circle = Rhino.Geometry.Circle.Unset;
        internal TEKLAControlCircle(Rhino.Geometry.Circle circ, string name, System.Drawing.Color color, double extension)
        {
            Circle = circ;
            Name = name;
            Color = color;
            Extension = extension;
        }
        internal override bool ApplyToModel(TEKLAPart.GenerateOptions options)
        {
            {
                // Circle.PointAt takes an angle in radians, so 0, 0.5 and 1 give three distinct
                // points on the circle, about 28.6 degrees apart. Multiplying by 1000 scales each
                // point about the world origin. For a radius 1 circle centred at the origin in
                // world XY, the first point is (1000, 0, 0).
                Point3d pt = Circle.PointAt(0) * 1000;
                Tekla.Structures.Geometry3d.Point a = new Tekla.Structures.Geometry3d.Point(pt.X, pt.Y, pt.Z);
                pt = Circle.PointAt(0.5) * 1000;
                Tekla.Structures.Geometry3d.Point b = new Tekla.Structures.Geometry3d.Point(pt.X, pt.Y, pt.Z);
                pt = Circle.PointAt(1) * 1000;
                Tekla.Structures.Geometry3d.Point c = new Tekla.Structures.Geometry3d.Point(pt.X, pt.Y, pt.Z);
                // Circles are matched by Guid; an existing circle gets all three points, the Name
                // identifier when given, the color and the extension.
                if (options.TeklaParts.ControlCircles.ContainsKey(Guid))
                {
                    Tekla.Structures.Model.ControlCircle cp = options.TeklaParts.ControlCircles[Guid]; ;
                    cp.Point1 = a;
                    cp.Point2 = b;
                    cp.Point3 = c;
                    if (!string.IsNullOrEmpty(Name))
                        cp.Identifier = new Tekla.Structures.Identifier( Name);
                    Tekla.Structures.Model.ControlCircle.ControlCircleColorEnum colorEnum = default(Tekla.Structures.Model.ControlCircle.ControlCircleColorEnum);
                    if (Enum.TryParse<Tekla.Structures.Model.ControlCircle.ControlCircleColorEnum>(Color.Name, out colorEnum))
                        cp.Color = colorEnum;
                    cp.Extension = Extension * 1000;
                    cp.Modify();
                }
                else
                {
                    // A new circle gets the Guid as identifier and no Name, like new control
                    // lines.
                    Tekla.Structures.Model.ControlCircle cp = new Tekla.Structures.Model.ControlCircle();
                    cp.Identifier = new Tekla.Structures.Identifier(Guid);
                    cp.Point1 = a ;
                    cp.Point2 = b;
                    cp.Point3 = c;
                    Tekla.Structures.Model.ControlCircle.ControlCircleColorEnum colorEnum = default(Tekla.Structures.Model.ControlCircle.ControlCircleColorEnum);
                    if (Enum.TryParse<Tekla.Structures.Model.ControlCircle.ControlCircleColorEnum>(Color.Name, out colorEnum))
                        cp.Color = colorEnum;
                    cp.Extension = Extension * 1000;
                    cp.Insert();
                }
            }
            return true;
        }
    }
}
