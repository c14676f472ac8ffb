/*
 * Describes reinforcement bars and hooks in Rhino geometry and places them in a Tekla model as
 * SingleRebar objects. TeklaBarHook holds a hook's shape, angle, length and radius, and
 * TEKLASingleBar holds a bar's segment, size, grade, orientation and optional end hooks.
 * CreateRebar first resets the work plane and then sets a local plane at the segment start. It
 * builds a straight two-point polygon along the local x axis, copies the hooks and inserts the
 * bar. Rhino lengths are multiplied by 1000 before they reach Tekla.
 */
using System;
using Tekla.Structures.Model;

namespace ZenviNia.Structure.TEKLA
{
    public class TEKLARebar : StructObj
    {
        public TEKLARebar() : base() { }
        public TEKLARebar(int id, string name) : base(id, name) { }

        public class TeklaBarHook
        {
            /// <summary>
            /// The numeric order of these values is relied on when CreateRebar casts them to
            /// RebarHookData.RebarHookShapeEnum.
            /// </summary>
            public enum TeklaRebarHookShapeEnum
            {
                NO_HOOK = 0,
                HOOK_90_DEGREES,
                HOOK_135_DEGREES,
                HOOK_180_DEGREES,
                CUSTOM_HOOK
            }
            internal TeklaBarHook() { }
            internal TeklaBarHook(TeklaRebarHookShapeEnum hookShape, double hookAngle, double hookLength, double hookDiameter)
            {
                // The last argument is stored as Radius.
                this.Shape = hookShape;
                this.Angle = hookAngle;
                this.Length = hookLength;
                this.Radius = hookDiameter;
            }
            internal double Angle, Length, Radius;
            internal TeklaRebarHookShapeEnum Shape;
        }
    }
    public class TEKLASingleBar : TEKLARebar
    {
        public TEKLASingleBar() : base() { }
        /// <summary>
        /// The bar gets id 0 and the mark as its name; an integer size such as 16 is stored as the
        /// string "16".
        /// </summary>
        internal TEKLASingleBar(string mark, Rhino.Geometry.Line ln, Rhino.Geometry.Vector3d orient, int size, string grade, TeklaBarHook startHook, TeklaBarHook endHook) : base(0, mark)
        {
            this.Segment = ln;
            this.Size = size.ToString();
            this.Grade = grade;
            this.StartHook = startHook;
            this.EndHook = endHook;
            this.Orientation = orient;
            // Unitize works in place on the stored Orientation, so it becomes a unit vector.
            this.Orientation.Unitize();
        }
        internal Rhino.Geometry.Line Segment = Rhino.Geometry.Line.Unset;
        internal int Quantity = 1;
        internal string Size = "T16", Grade = "B500";
        internal Rhino.Geometry.Vector3d Orientation = Rhino.Geometry.Vector3d.ZAxis;

        internal TeklaBarHook StartHook, EndHook;
        internal Tekla.Structures.Model.NumberingSeries Numbering = new Tekla.Structures.Model.NumberingSeries();
        /// <summary>
        /// Plane-setting failures only print a message and the method goes on. A failed insert
        /// throws, so a normal return is always true.
        /// </summary>
        internal bool CreateRebar(Model model)
        {
            // A default TransformationPlane is used here to reset the current plane before the
            // local one is built.
            if (!model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane()))
                valleBex.printMessage("SetCurrentTransformationPlane to a local transformation plane was not successful.");
            Tekla.Structures.Geometry3d.Point start = new Tekla.Structures.Geometry3d.Point(Segment.FromX * 1000.0, Segment.FromY * 1000.0, Segment.FromZ * 1000.0);
            Rhino.Geometry.Vector3d xDir = Segment.To - Segment.From;
            xDir.Unitize();
            // Orientation must not be parallel to the segment, or the cross product is zero and
            // yDir gets no direction. For a segment from (0,0,0) to (2,0,0) with Orientation Z,
            // xDir is (1,0,0) and yDir is Z × X = (0,1,0).
            Rhino.Geometry.Vector3d yDir = Rhino.Geometry.Vector3d.CrossProduct(Orientation, xDir);
            yDir.Unitize();
            if (!model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane(start,
                new Tekla.Structures.Geometry3d.Vector(xDir.X, xDir.Y, xDir.Z), new Tekla.Structures.Geometry3d.Vector(yDir.X, yDir.Y, yDir.Z))))
                    valleBex.printMessage("SetCurrentTransformationPlane to a local transformation plane was not successful for point: " + start.ToString()
                    + "\nxDit: " + xDir.ToString() + "\nyDir: " + yDir.ToString());
            Polygon polygon = new Polygon();
            polygon.Points.Add(new Tekla.Structures.Geometry3d.Point(0.0, 0.0, 0.0));
            // In the local plane the bar runs from the origin along x; the 2-unit example segment
            // ends at (2000,0,0).
            polygon.Points.Add(new Tekla.Structures.Geometry3d.Point(Segment.Length * 1000.0, 0.0, 0.0));
            SingleRebar bar = new SingleRebar();
            bar.Polygon = polygon;
            bar.Name = "0000X";
            bar.Class = 9;
            bar.Size = Size;
            bar.NumberingSeries.StartNumber = 0;
            bar.NumberingSeries.Prefix = "XX";
            bar.Grade = Grade;
            if (StartHook != null)
            {
                // The angle is passed unscaled, while length and radius are multiplied by 1000
                // like the coordinates.
                bar.StartHook.Angle = StartHook.Angle;
                bar.StartHook.Length = StartHook.Length * 1000.0;
                bar.StartHook.Radius = StartHook.Radius * 1000.0;
                bar.StartHook.Shape = (RebarHookData.RebarHookShapeEnum)StartHook.Shape;
            }
            // A null hook leaves the SingleRebar's own default hook data.
            if (EndHook != null)
            {
                bar.EndHook.Angle = EndHook.Angle;
                bar.EndHook.Length = EndHook.Length * 1000.0;
                bar.EndHook.Radius = EndHook.Radius * 1000.0;
                bar.EndHook.Shape = (RebarHookData.RebarHookShapeEnum)EndHook.Shape;
            }

            if (!bar.Insert())
                throw new Exception("Insert bar was not successful");

            return true;
        }
    }

}
