// Stand-in for the Tekla Structures Open API (Tekla.Structures.Model): parts and their attributes,
// contours and assemblies, kept in the in-memory model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public class Profile { public string ProfileString = ""; }
    public class Material { public string MaterialString = ""; }
    public class Offset { public double Dx, Dy, Dz; }
    public class DeformingData { public double Shortening, Cambering; }

    public class NumberingSeries
    {
        public string Prefix = "";
        public int StartNumber;
        public NumberingSeries() { }
        public NumberingSeries(string prefix, int startNumber) { Prefix = prefix; StartNumber = startNumber; }
    }

    public class Position
    {
        public enum DepthEnum { MIDDLE, FRONT, BEHIND }
        public enum PlaneEnum { MIDDLE, LEFT, RIGHT }
        public enum RotationEnum { TOP }
        public DepthEnum Depth;
        public PlaneEnum Plane;
        public RotationEnum Rotation;
        public double DepthOffset, PlaneOffset;
    }

    public class Chamfer
    {
        public enum ChamferTypeEnum { CHAMFER_NONE, CHAMFER_LINE, CHAMFER_ROUNDING, CHAMFER_ARC_POINT }
        public ChamferTypeEnum Type;
        public double X, Y, DZ1, DZ2;
        public Chamfer() { }
        public Chamfer(double x, double y, ChamferTypeEnum type) { X = x; Y = y; Type = type; }
    }

    public class ContourPoint : Point
    {
        public Chamfer Chamfer;
        public ContourPoint(Point point, Chamfer chamfer) : base(point.X, point.Y, point.Z) { Chamfer = chamfer ?? new Chamfer(); }
    }

    public class Contour
    {
        public ArrayList ContourPoints = new ArrayList();
        public void AddContourPoint(ContourPoint point) { ContourPoints.Add(point); }

        internal void Map(Func<V3, V3> point)
        {
            for (int i = 0; i < ContourPoints.Count; i++)
                if (ContourPoints[i] is ContourPoint cp)
                    ContourPoints[i] = new ContourPoint(point(new V3(cp)).ToPoint(), cp.Chamfer);
        }
        internal V3 this[int i] { get { return new V3((Point)ContourPoints[i]); } }
    }

    public abstract class Part : ModelObject
    {
        public enum CastUnitTypeEnum { PRECAST, CAST_IN_PLACE }
        public string Name = "", Class = "", Finish = "";
        public Profile Profile = new Profile();
        public Material Material = new Material();
        public Position Position = new Position();
        public NumberingSeries AssemblyNumber = new NumberingSeries(), PartNumber = new NumberingSeries();
        public CastUnitTypeEnum CastUnitType;
        public DeformingData DeformingData = new DeformingData();

        /// <summary>Each inserted part starts as the main part of an assembly of its own.</summary>
        internal override void OnInserted()
        {
            Assembly a = new Assembly { Name = Name };
            a.mMain = this;
            a.Insert();
        }

        internal override string ReportValue(string name)
        {
            // Only these report names are answered here, and MATERIAL and GRADE both give the
            // material string. The Tekla part answers many more names through GetReportProperty,
            // such as LENGTH and WEIGHT.
            switch (name)
            {
                case "NAME": return Name;
                case "PROFILE": return Profile.ProfileString;
                case "MATERIAL":
                case "GRADE": return Material.MaterialString;
                case "CLASS": return Class;
                case "FINISH": return Finish;
                default: return base.ReportValue(name);
            }
        }

        /// <summary>The bolt groups that bolt this part.</summary>
        public ModelObjectEnumerator GetBolts()
        {
            return new ModelObjectEnumerator(InMemoryModel.Objects.OfType<BoltGroup>().Where(b => b.Bolts(this)));
        }

        public Assembly GetAssembly()
        {
            ModelObject me = Resolve();
            return InMemoryModel.Objects.OfType<Assembly>().FirstOrDefault(a => a.Holds(me));
        }
    }

    public class Beam : Part
    {
        public enum BeamTypeEnum { BEAM, PANEL, STRIP_FOOTING, PAD_FOOTING, COLUMN }
        public BeamTypeEnum Type { get; private set; }
        public Point StartPoint = new Point(0, 0, 0), EndPoint = new Point(0, 0, 0);
        public Offset StartPointOffset = new Offset(), EndPointOffset = new Offset();
        public Beam(BeamTypeEnum type) { Type = type; }

        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.BEAM; } }
        internal override bool CanInsert() { return !(new V3(EndPoint) - new V3(StartPoint)).IsTiny; }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector)
        {
            StartPoint = point(new V3(StartPoint)).ToPoint(); EndPoint = point(new V3(EndPoint)).ToPoint();
        }
        internal override void LocalSystem(Frame own, out V3 origin, out V3 axisX, out V3 axisY)
        {
            AxisSystem(own, new V3(StartPoint), new V3(EndPoint), out origin, out axisX, out axisY);
        }
    }

    public class PolyBeam : Part
    {
        public enum PolyBeamTypeEnum { BEAM }
        private PolyBeamTypeEnum mType;
        public Contour Contour = new Contour();
        public PolyBeam(PolyBeamTypeEnum type) { mType = type; }

        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.POLYBEAM; } }
        internal override bool CanInsert() { return Contour != null && Contour.ContourPoints.Count >= 2; }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector) { Contour.Map(point); }
        internal override void LocalSystem(Frame own, out V3 origin, out V3 axisX, out V3 axisY)
        {
            if (Contour.ContourPoints.Count >= 2)
                AxisSystem(own, Contour[0], Contour[1], out origin, out axisX, out axisY);
            else
                base.LocalSystem(own, out origin, out axisX, out axisY);
        }
    }

    public class ContourPlate : Part
    {
        public Contour Contour = new Contour();
        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.CONTOURPLATE; } }
        internal override bool CanInsert() { return Contour != null && Contour.ContourPoints.Count >= 3; }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector) { Contour.Map(point); }
    }

    /// <summary>A part whose shape comes from a stored shape (the profile string), placed by two points.</summary>
    public class Brep : Part
    {
        public Point StartPoint = new Point(0, 0, 0), EndPoint = new Point(0, 0, 0);
        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.BREP; } }
        internal override bool CanInsert() { return !(new V3(EndPoint) - new V3(StartPoint)).IsTiny; }
        internal override void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector)
        {
            StartPoint = point(new V3(StartPoint)).ToPoint(); EndPoint = point(new V3(EndPoint)).ToPoint();
        }
        internal override void LocalSystem(Frame own, out V3 origin, out V3 axisX, out V3 axisY)
        {
            AxisSystem(own, new V3(StartPoint), new V3(EndPoint), out origin, out axisX, out axisY);
        }
    }

    /// <summary>A main part with its secondaries; a part belongs to one assembly at a time.</summary>
    public class Assembly : ModelObject
    {
        public string Name = "";
        internal Part mMain;
        internal List<Part> mSecondaries = new List<Part>();

        internal override ModelObjectEnum Kind { get { return ModelObjectEnum.ASSEMBLY; } }
        internal bool Holds(ModelObject part)
        {
            return InMemoryModel.Same(mMain, part) || mSecondaries.Any(p => InMemoryModel.Same(p, part));
        }

        public ModelObject GetMainPart() { return InMemoryModel.Fetch(mMain); }

        public ArrayList GetSecondaries() { return new ArrayList(mSecondaries.Select(InMemoryModel.Fetch).ToList()); }

        /// <summary>Makes a part in the model the main part; the former main part becomes a secondary.</summary>
        public bool SetMainPart(Part part)
        {
            // SetMainPart and Add change the assembly at once in this stub. In Tekla, these
            // changes take effect only after the assembly's Modify is called.
            Part p = part?.Stored as Part;
            if (p == null)
                return false;
            if (ReferenceEquals(p, mMain))
                return true;
            if (!mSecondaries.Remove(p))
                InMemoryModel.DetachFromAssembly(p, this);
            if (mMain != null)
                mSecondaries.Add(mMain);
            mMain = p;
            return true;
        }

        /// <summary>Moves a part in the model into this assembly as a secondary.</summary>
        public bool Add(Part part)
        {
            Part p = part?.Stored as Part;
            if (p == null)
                return false;
            if (Holds(p))
                return true;
            InMemoryModel.DetachFromAssembly(p, this);
            mSecondaries.Add(p);
            return true;
        }
    }
}
