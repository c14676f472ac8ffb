// Stand-in for the Tekla Structures Open API (Tekla.Structures.Model): cuts and fittings, boolean
// parts, bolt groups, welds, single rebars, connections, grids and control objects, kept in the
// in-memory model with the values they were given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    /// <summary>A plane through Origin spanned by AxisX and AxisY.</summary>
    public class Plane
    {
        public Point Origin = new Point(0, 0, 0);
        public Vector AxisX = new Vector(1, 0, 0), AxisY = new Vector(0, 1, 0);

        internal static Plane Map(Plane p, Func<V3, V3> point, Func<V3, V3> vector)
        {
            return p == null ? null : new Plane { Origin = point(new V3(p.Origin)).ToPoint(), AxisX = vector(new V3(p.AxisX)).ToVector(), AxisY = vector(new V3(p.AxisY)).ToVector() };
        }
        internal bool IsValid { get { return Frame.From(Origin, AxisX, AxisY) != null; } }
    }

    public class CutPlane : ModelObject
    {
        public Plane Plane = new Plane();
        public ModelObject Father;
        internal override ModelObject Owner { get { return Father; } }
        internal override bool CanInsert() { return InMemoryModel.IsStored(Father) && Plane != null && Plane.IsValid; }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector) { Plane = Plane.Map(Plane, point, vector); }
        internal override void LocalSystem(Frame own, out V3 origin, out V3 axisX, out V3 axisY)
        {
            origin = new V3(Plane.Origin); axisX = new V3(Plane.AxisX); axisY = new V3(Plane.AxisY);
        }
    }

    public class Fitting : ModelObject
    {
        public Plane Plane = new Plane();
        public ModelObject Father;
        internal override ModelObject Owner { get { return Father; } }
        internal override bool CanInsert() { return InMemoryModel.IsStored(Father) && Plane != null && Plane.IsValid; }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector) { Plane = Plane.Map(Plane, point, vector); }
        internal override void LocalSystem(Frame own, out V3 origin, out V3 axisX, out V3 axisY)
        {
            origin = new V3(Plane.Origin); axisX = new V3(Plane.AxisX); axisY = new V3(Plane.AxisY);
        }
    }

    /// <summary>Adds or cuts the operative part to or from its father; the operative part may be deleted afterwards.</summary>
    public class BooleanPart : ModelObject
    {
        public enum BooleanTypeEnum { BOOLEAN_ADD, BOOLEAN_CUT }
        public ModelObject Father;
        public BooleanTypeEnum Type;
        public Part OperativePart { get; private set; }
        public bool SetOperativePart(Part part)
        {
            if (part == null)
                return false;
            OperativePart = part;
            return true;
        }
        internal override ModelObject Owner { get { return Father; } }
        internal override bool CanInsert() { return InMemoryModel.IsStored(Father) && OperativePart != null; }
    }

    /// <summary>
    /// EdgeChamfer has no members of its own in this stub and inserts with no checks, whereas the
    /// Tekla class has a father part, chamfer data and edge end points.
    /// </summary>
    public class EdgeChamfer : ModelObject { }

    public abstract class BoltGroup : ModelObject
    {
        public enum BoltTypeEnum { BOLT_TYPE_SITE, BOLT_TYPE_WORKSHOP }
        public enum BoltHoleTypeEnum { HOLE_TYPE_OVERSIZED, HOLE_TYPE_SLOTTED }
        public enum BoltRotateSlotsEnum { ODD, EVEN, PARALLEL }
        public enum BoltThreadInMaterialEnum { THREAD_IN_MATERIAL_YES, THREAD_IN_MATERIAL_NO }
        public bool Bolt = true;
        public string BoltStandard = "";
        public double BoltSize, CutLength, ExtraLength, Length, Tolerance, SlottedHoleX, SlottedHoleY;
        public BoltTypeEnum BoltType;
        public BoltHoleTypeEnum HoleType;
        public BoltRotateSlotsEnum RotateSlots;
        public BoltThreadInMaterialEnum ThreadInMaterial;
        public bool Nut1, Nut2, Hole1, Hole2, Hole3, Hole4, Hole5, Washer1, Washer2, Washer3;
        public Point FirstPosition = new Point(0, 0, 0), SecondPosition = new Point(0, 0, 0);
        public Part PartToBeBolted, PartToBoltTo;
        private List<Part> mOtherParts = new List<Part>();

        public bool AddOtherPartToBolt(Part part)
        {
            if (part == null)
                return false;
            mOtherParts.Add(part);
            return true;
        }

        internal bool Bolts(ModelObject part)
        {
            return InMemoryModel.Same(PartToBeBolted, part) || InMemoryModel.Same(PartToBoltTo, part) || mOtherParts.Any(p => InMemoryModel.Same(p, part));
        }

        /// <summary>Bolt offsets (x along first → second position, y square to it) in the group's frame.</summary>
        internal abstract List<double[]> Offsets();

        /// <summary>The bolt points in the current work plane.</summary>
        public ArrayList BoltPositions
        {
            get
            {
                Frame current = InMemoryModel.Current, own = mFrame ?? current;
                LocalSystem(own, out V3 o, out V3 x, out V3 y);
                ArrayList points = new ArrayList();
                foreach (double[] d in Offsets())
                    points.Add(current.ToLocal(own.ToGlobal(o + x * d[0] + y * d[1])).ToPoint());
                return points;
            }
        }

        internal override ModelObject Owner { get { return PartToBeBolted; } }
        internal override bool CanInsert()
        {
            return InMemoryModel.IsStored(PartToBeBolted) && InMemoryModel.IsStored(PartToBoltTo) && mOtherParts.All(InMemoryModel.IsStored)
                && !(new V3(SecondPosition) - new V3(FirstPosition)).IsTiny && Offsets().Count > 0;
        }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector)
        {
            FirstPosition = point(new V3(FirstPosition)).ToPoint(); SecondPosition = point(new V3(SecondPosition)).ToPoint();
        }
        internal override void LocalSystem(Frame own, out V3 origin, out V3 axisX, out V3 axisY)
        {
            AxisSystem(own, new V3(FirstPosition), new V3(SecondPosition), out origin, out axisX, out axisY);
        }
    }

    /// <summary>Bolts at listed x and y distances; a list shorter than the other counts as zero.</summary>
    public class BoltXYList : BoltGroup
    {
        private List<double> mX = new List<double>(), mY = new List<double>();
        public void AddBoltDistX(double x) { mX.Add(x); }
        public void AddBoltDistY(double y) { mY.Add(y); }
        internal override List<double[]> Offsets()
        {
            return Enumerable.Range(0, Math.Max(mX.Count, mY.Count)).Select(i => new[] { i < mX.Count ? mX[i] : 0, i < mY.Count ? mY[i] : 0 }).ToList();
        }
    }

    public abstract class BaseWeld : ModelObject
    {
        public enum WeldTypeEnum
        {
            NONE, EDGE_FLANGE, SQUARE_GROOVE_SQUARE_BUTT, BEVEL_GROOVE_SINGLE_V_BUTT, BEVEL_GROOVE_SINGLE_BEVEL_BUTT,
            SINGLE_V_BUTT_WITH_BROAD_ROOT_FACE, SINGLE_BEVEL_BUTT_WITH_BROAD_ROOT_FACE, U_GROOVE_SINGLE_U_BUTT,
            J_GROOVE_J_BUTT, BEVEL_BACKING, FILLET, PLUG, SPOT, SEAM, SLOT, FLARE_BEVEL_GROOVE, FLARE_V_GROOVE, CORNER_FLANGE,
            PARTIAL_PENETRATION_SINGLE_BEVEL_BUTT_PLUS_FILLET, PARTIAL_PENETRATION_SQUARE_GROOVE_PLUS_FILLET,
            MELT_THROUGH, STEEP_FLANKED_BEVEL_GROOVE_SINGLE_V_BUTT, STEEP_FLANKED_BEVEL_GROOVE_SINGLE_BEVEL_BUTT,
            EDGE, ISO_SURFACING, FOLD, INCLINED
        }
        public enum WeldContourEnum { NONE, FLUSH, CONVEX, CONCAVE }
        public enum WeldFinishEnum { NONE, GRIND, MACHINE, CHIP, FINISHED_WELD, SMOOTH_TRANSITION }
        public enum WeldNDTInspectionEnum { NONE, A, B, C, D, E }
        public enum WeldElectrodeClassificationEnum { NONE, ELECTRODE_35, ELECTRODE_42, ELECTRODE_50, ELECTRODE_E60XX, ELECTRODE_E70XX, ELECTRODE_E80XX, ELECTRODE_E90XX }
        public enum WeldProcessTypeEnum { NONE, SMAW, SAW, GMAW, FCAW, ESW, EGW }
        public enum WeldPlacementTypeEnum { AUTO, MAIN, SECONDARY }

        public ModelObject MainObject, SecondaryObject;
        public string Standard = "", ReferenceText = "", PrefixAboveLine = "", PrefixBelowLine = "";
        public bool AroundWeld, ShopWeld, ConnectAssemblies;
        public double ElectrodeStrength, ElectrodeCoefficient;
        public WeldNDTInspectionEnum NDTInspection;
        public WeldElectrodeClassificationEnum ElectrodeClassification;
        public WeldProcessTypeEnum ProcessType;
        public WeldPlacementTypeEnum Placement;
        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.WELD; } }
        public double SizeAbove, AngleAbove, LengthAbove, PitchAbove, RootFaceAbove, EffectiveThroatAbove, RootOpeningAbove;
        public double SizeBelow, AngleBelow, LengthBelow, PitchBelow, RootFaceBelow, EffectiveThroatBelow, RootOpeningBelow;
        public WeldTypeEnum TypeAbove, TypeBelow;
        public WeldContourEnum ContourAbove, ContourBelow;
        public WeldFinishEnum FinishAbove, FinishBelow;

        internal override ModelObject Owner { get { return MainObject; } }
        internal override bool CanInsert() { return InMemoryModel.IsStored(MainObject) && InMemoryModel.IsStored(SecondaryObject); }
    }

    public class Weld : BaseWeld
    {
        public enum WeldPositionEnum { PLUS_X = 1, MINUS_X, PLUS_Y, MINUS_Y, PLUS_Z, MINUS_Z }
        public WeldPositionEnum Position = WeldPositionEnum.PLUS_X;
    }

    public class Polygon
    {
        public ArrayList Points = new ArrayList();
        internal void Map(Func<V3, V3> point)
        {
            for (int i = 0; i < Points.Count; i++)
                if (Points[i] is Point p)
                    Points[i] = point(new V3(p)).ToPoint();
        }
        /// <summary>At least two points, the first and last apart.</summary>
        internal bool IsLine { get { return Points.Count >= 2 && Points[0] is Point a && Points[Points.Count - 1] is Point b && !(new V3(b) - new V3(a)).IsTiny; } }
    }

    public class PolygonWeld : BaseWeld
    {
        public Polygon Polygon = new Polygon();
        internal override bool CanInsert() { return base.CanInsert() && Polygon != null && Polygon.IsLine; }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector) { Polygon?.Map(point); }
    }

    public class RebarHookData
    {
        public enum RebarHookShapeEnum { NO_HOOK, HOOK_90_DEGREES, HOOK_135_DEGREES, HOOK_180_DEGREES, CUSTOM_HOOK }
        public double Angle, Length, Radius;
        public RebarHookShapeEnum Shape;
    }

    public class SingleRebar : ModelObject
    {
        public Polygon Polygon = new Polygon();
        public string Name = "", Size = "", Grade = "";
        public int Class;
        public NumberingSeries NumberingSeries = new NumberingSeries();
        public RebarHookData StartHook = new RebarHookData(), EndHook = new RebarHookData();
        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.SINGLEREBAR; } }
        internal override bool CanInsert() { return Polygon != null && Polygon.IsLine; }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector) { Polygon?.Map(point); }
    }

    /// <summary>A connection between a primary and secondary objects; its attributes file is kept by name.</summary>
    public class Connection : ModelObject
    {
        public string Name = "";
        public int Number;
        private string mAttributesFile = "";
        private ModelObject mPrimary;
        private List<ModelObject> mSecondaries = new List<ModelObject>();

        public bool LoadAttributesFromFile(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            mAttributesFile = name;
            return true;
        }
        public bool SetPrimaryObject(ModelObject primary)
        {
            if (primary == null)
                return false;
            mPrimary = primary;
            return true;
        }
        public bool SetSecondaryObject(ModelObject secondary)
        {
            if (secondary == null)
                return false;
            mSecondaries = new List<ModelObject> { secondary };
            return true;
        }
        public bool SetSecondaryObjects(ArrayList secondaries)
        {
            if (secondaries == null || secondaries.Cast<object>().Any(o => !(o is ModelObject)))
                return false;
            mSecondaries = secondaries.Cast<ModelObject>().ToList();
            return true;
        }
        public ModelObject GetPrimaryObject() { return InMemoryModel.Fetch(mPrimary); }
        public ArrayList GetSecondaryObjects() { return new ArrayList(mSecondaries.Select(InMemoryModel.Fetch).ToList()); }

        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.CONNECTION; } }
        internal override ModelObject Owner { get { return mPrimary; } }
        internal override bool CanInsert() { return InMemoryModel.IsStored(mPrimary) && mSecondaries.All(InMemoryModel.IsStored); }
    }

    /// <summary>
    /// Component has only its kind in this stub, with no name, number, attributes or input objects,
    /// whereas a Tekla component has a name and number and takes attributes and inputs.
    /// </summary>
    public class Component : ModelObject
    {
        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.COMPONENT; } }
    }

    /// <summary>
    /// CustomPart has no members in this stub, so it has no name, number or input positions, which
    /// the Tekla class has.
    /// </summary>
    public class CustomPart : ModelObject { }

    /// <summary>Grid lines given as space-separated coordinate and label lists.</summary>
    public class Grid : ModelObject
    {
        public string Name = "", CoordinateX = "", CoordinateY = "", CoordinateZ = "", LabelX = "", LabelY = "", LabelZ = "";
        public int Color;
        public double ExtensionLeftX, ExtensionLeftY, ExtensionLeftZ, ExtensionRightX, ExtensionRightY, ExtensionRightZ;
        public bool IsMagnetic;
    }

    /// <summary>
    /// GridPlane has no members in this stub, whereas the Tekla class has a plane, a label and a
    /// father grid.
    /// </summary>
    public class GridPlane : ModelObject { }

    public class ControlPoint : ModelObject
    {
        public Point Point = new Point(0, 0, 0);
        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.CONTROL_POINT; } }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector) { Point = Point == null ? null : point(new V3(Point)).ToPoint(); }
    }

    public class ControlLine : ModelObject
    {
        /// <summary>Named as System.Drawing colours, so a colour's Name parses to its member.</summary>
        public enum ControlLineColorEnum { Black, White, Red, Green, Blue, Cyan, Yellow, Magenta }
        public LineSegment Line = new LineSegment(new Point(0, 0, 0), new Point(0, 0, 0));
        public ControlLineColorEnum Color;
        public double Extension;
        public bool IsMagnetic;
        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.CONTROL_LINE; } }
        internal override bool CanInsert() { return Line?.Point1 != null && Line.Point2 != null && !(new V3(Line.Point2) - new V3(Line.Point1)).IsTiny; }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector)
        {
            if (Line?.Point1 != null && Line.Point2 != null)
                Line = new LineSegment(point(new V3(Line.Point1)).ToPoint(), point(new V3(Line.Point2)).ToPoint());
        }
    }

    public class ControlCircle : ModelObject
    {
        /// <summary>Named as System.Drawing colours, so a colour's Name parses to its member.</summary>
        public enum ControlCircleColorEnum { Black, White, Red, Green, Blue, Cyan, Yellow, Magenta }
        public Point Point1 = new Point(0, 0, 0), Point2 = new Point(0, 0, 0), Point3 = new Point(0, 0, 0);
        public ControlCircleColorEnum Color;
        public double Extension;
        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.CONTROL_CIRCLE; } }
        /// <summary>A circle needs three points off one line.</summary>
        internal override bool CanInsert()
        {
            if (Point1 == null || Point2 == null || Point3 == null)
                return false;
            V3 a = new V3(Point2) - new V3(Point1), b = new V3(Point3) - new V3(Point1);
            return Frame.From(new V3(Point1), a, b) != null;
        }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector)
        {
            Point1 = Point1 == null ? null : point(new V3(Point1)).ToPoint();
            Point2 = Point2 == null ? null : point(new V3(Point2)).ToPoint();
            Point3 = Point3 == null ? null : point(new V3(Point3)).ToPoint();
        }
    }

    public class ControlPlane : ModelObject
    {
        public Plane Plane = new Plane();
        public bool IsMagnetic;
        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.CONTROL_PLANE; } }
        internal override bool CanInsert() { return Plane != null && Plane.IsValid; }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector) { Plane = Plane.Map(Plane, point, vector); }
        internal override void LocalSystem(Frame own, out V3 origin, out V3 axisX, out V3 axisY)
        {
            origin = new V3(Plane.Origin); axisX = new V3(Plane.AxisX); axisY = new V3(Plane.AxisY);
        }
    }
}
