// Stand-in for the Tekla Structures Open API (Tekla.Structures.Model): one shared in-memory model
// that every Model instance attaches to, its work plane, phases, selectors and the ModelObject base.
// Coordinates are held in the frame they were last written or read in and are re-expressed in the
// current transformation plane whenever an object is selected or enumerated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    /// <summary>The shared in-memory model behind every <see cref="Model"/>.</summary>
    public static class InMemoryModel
    {
        internal static readonly List<ModelObject> Objects = new List<ModelObject>();
        internal static readonly List<Phase> Phases = new List<Phase>();
        internal static readonly List<ModelObject> Selected = new List<ModelObject>();
        internal static readonly List<Catalogs.UserPropertyItem> UserPropertyItems = new List<Catalogs.UserPropertyItem>();
        internal static readonly List<string> Macros = new List<string>();
        internal static Frame Current = Frame.Global;
        private static int sLastId;

        /// <summary>Empties the model: objects, phases, selection, catalog items, macros; the work plane becomes global.</summary>
        public static void Reset()
        {
            Objects.Clear(); Phases.Clear(); Selected.Clear(); UserPropertyItems.Clear(); Macros.Clear();
            Current = Frame.Global;
            sLastId = 0;
        }

        internal static int NextId() { return ++sLastId; }

        internal static ModelObject Find(Identifier id)
        {
            if (id == null)
                return null;
            if (id.GUID != Guid.Empty)
                return Objects.FirstOrDefault(o => o.Identifier.GUID == id.GUID);
            return id.ID > 0 ? Objects.FirstOrDefault(o => o.Identifier.ID == id.ID) : null;
        }

        internal static bool IsStored(ModelObject o) { return o != null && o.Stored != null; }

        /// <summary>The same instance, or two instances with one valid identifier.</summary>
        internal static bool Same(ModelObject a, ModelObject b)
        {
            if (a == null || b == null)
                return false;
            if (ReferenceEquals(a, b))
                return true;
            Identifier x = a.Identifier, y = b.Identifier;
            return x != null && y != null && (x.GUID != Guid.Empty ? x.GUID == y.GUID : x.ID > 0 && x.ID == y.ID);
        }

        /// <summary>Returns the object with its coordinates in the current work plane.</summary>
        internal static T Fetch<T>(T o) where T : ModelObject
        {
            o?.Express(Current);
            return o;
        }

        /// <summary>Removes an object with everything it owns (cuts, fittings, bolts, welds, connections) and its place in an assembly.</summary>
        internal static void Remove(ModelObject o)
        {
            if (!Objects.Remove(o))
                return;
            Selected.Remove(o);
            foreach (ModelObject child in Objects.Where(c => Same(c.Owner, o)).ToList())
                Remove(child);
            if (o is Part p)
                DetachFromAssembly(p, null);
        }

        /// <summary>Takes a part out of the assembly holding it (other than keep); an assembly left without parts goes.</summary>
        internal static void DetachFromAssembly(Part part, Assembly keep)
        {
            Assembly a = Objects.OfType<Assembly>().FirstOrDefault(x => !ReferenceEquals(x, keep) && x.Holds(part));
            if (a == null)
                return;
            if (!ReferenceEquals(a.mMain, part))
                a.mSecondaries.Remove(part);
            else if (a.mSecondaries.Count > 0)
            {
                a.mMain = a.mSecondaries[0];
                a.mSecondaries.RemoveAt(0);
            }
            else
            {
                a.mMain = null;
                Remove(a);
            }
        }
    }

    public class Model
    {
        public WorkPlaneHandler GetWorkPlaneHandler() { return new WorkPlaneHandler(); }
        public ModelInfo GetInfo() { return new ModelInfo(); }
        public ModelObjectSelector GetModelObjectSelector() { return new ModelObjectSelector(); }
        public IEnumerable<Phase> GetPhases() { return InMemoryModel.Phases.ToList(); }
        /// <summary>The in-memory model holds every change as it is made.</summary>
        public bool CommitChanges() { return true; }
    }

    public class ModelInfo
    {
        /// <summary>The folder named by the TEKLA_MODEL_PATH environment variable, else a folder under the
        /// system temp path; created when missing.</summary>
        public string ModelPath { get; }
        internal ModelInfo()
        {
            string path = Environment.GetEnvironmentVariable("TEKLA_MODEL_PATH");
            if (string.IsNullOrWhiteSpace(path))
                path = Path.Combine(Path.GetTempPath(), "TeklaStandInModel");
            Directory.CreateDirectory(path);
            ModelPath = path;
        }
    }

    public class WorkPlaneHandler
    {
        internal WorkPlaneHandler() { }
        public TransformationPlane GetCurrentTransformationPlane() { return new TransformationPlane(InMemoryModel.Current); }
        /// <summary>False when the plane's axes do not span a plane.</summary>
        public bool SetCurrentTransformationPlane(TransformationPlane plane)
        {
            if (plane?.mFrame == null)
                return false;
            InMemoryModel.Current = plane.mFrame;
            return true;
        }
    }

    /// <summary>A work plane given in global coordinates; the default is the global plane.</summary>
    public class TransformationPlane
    {
        internal readonly Frame mFrame;
        internal TransformationPlane(Frame frame) { mFrame = frame; }
        public TransformationPlane() : this(Frame.Global) { }
        public TransformationPlane(CoordinateSystem cs) : this(cs == null ? null : Frame.From(cs.Origin, cs.AxisX, cs.AxisY)) { }
        public TransformationPlane(Point origin, Vector axisX, Vector axisY) : this(Frame.From(origin, axisX, axisY)) { }
    }

    public class ModelObjectSelector
    {
        internal ModelObjectSelector() { }
        public ModelObjectEnumerator GetAllObjectsWithType(ModelObject.ModelObjectEnum type)
        {
            return new ModelObjectEnumerator(InMemoryModel.Objects.Where(o => o.Kind == type && type != ModelObject.ModelObjectEnum.UNKNOWN));
        }
    }

    /// <summary>Walks a snapshot of model objects; each comes back in the current work plane.</summary>
    public class ModelObjectEnumerator
    {
        private readonly List<ModelObject> mItems;
        private int mIndex = -1;
        internal ModelObjectEnumerator(IEnumerable<ModelObject> items) { mItems = items.ToList(); }
        public bool MoveNext() { return ++mIndex < mItems.Count; }
        public ModelObject Current { get { return mIndex >= 0 && mIndex < mItems.Count ? InMemoryModel.Fetch(mItems[mIndex]) : null; } }
        public int GetSize() { return mItems.Count; }
    }

    public class Phase
    {
        public int PhaseNumber;
        public string PhaseName, PhaseComment;
        private int mCurrent;
        public Phase(int phaseNumber, string phaseName, string phaseComment, int current)
        {
            PhaseNumber = phaseNumber; PhaseName = phaseName ?? ""; PhaseComment = phaseComment ?? ""; mCurrent = current;
        }
        /// <summary>False when the model already has a phase with this number.</summary>
        public bool Insert()
        {
            if (InMemoryModel.Phases.Any(p => p.PhaseNumber == PhaseNumber))
                return false;
            InMemoryModel.Phases.Add(this);
            return true;
        }
        /// <summary>Writes this phase over the model's phase with the same number.</summary>
        public bool Modify()
        {
            int i = InMemoryModel.Phases.FindIndex(p => p.PhaseNumber == PhaseNumber);
            if (i < 0)
                return false;
            InMemoryModel.Phases[i] = this;
            return true;
        }
    }

    public abstract class ModelObject
    {
        public enum ModelObjectEnum { UNKNOWN, BEAM, POLYBEAM, CONTOURPLATE, BREP, ASSEMBLY, COMPONENT, CONTROL_POINT, CONTROL_CIRCLE, CONTROL_LINE, CONTROL_PLANE, SINGLEREBAR, WELD, CONNECTION }

        public Identifier Identifier { get; set; } = new Identifier();
        /// <summary>The frame the coordinate fields are written in, and the work plane at insert (which orients the object).</summary>
        internal Frame mFrame, mPlacement;
        private readonly Dictionary<string, object> mUserProperties = new Dictionary<string, object>();
        private int? mPhase;
        private string mLabel;

        internal virtual ModelObjectEnum Kind { get { return ModelObjectEnum.UNKNOWN; } }
        /// <summary>The object this one belongs to and is deleted with.</summary>
        internal virtual ModelObject Owner { get { return null; } }
        internal virtual bool CanInsert() { return true; }
        internal virtual void OnInserted() { }
        /// <summary>Rewrites every coordinate field with the given point and vector maps.</summary>
        internal virtual void MapCoordinates(Func<V3, V3> point, Func<V3, V3> vector) { }

        /// <summary>The stored instance this object stands for, or null when it is not in the model.</summary>
        internal ModelObject Stored
        {
            get
            {
                if (InMemoryModel.Objects.Contains(this))
                    return this;
                ModelObject s = Identifier != null && Identifier.IsValid() ? InMemoryModel.Find(Identifier) : null;
                return s != null && s.GetType() == GetType() ? s : null;
            }
        }
        internal ModelObject Resolve() { return Stored ?? this; }

        internal void Express(Frame to)
        {
            if (mFrame == null || to == null || mFrame.SameAs(to))
                return;
            Frame from = mFrame;
            MapCoordinates(p => to.ToLocal(from.ToGlobal(p)), v => to.VectorToLocal(from.VectorToGlobal(v)));
            mFrame = to;
        }

        public bool Insert()
        {
            if (InMemoryModel.Objects.Contains(this) || !CanInsert())
                return false;
            Guid g = Identifier != null ? Identifier.GUID : Guid.Empty;
            if (g == Guid.Empty || InMemoryModel.Find(new Identifier(g)) != null)
                g = Guid.NewGuid();
            Identifier = new Identifier(g) { ID = InMemoryModel.NextId() };
            mFrame = mPlacement = InMemoryModel.Current;
            InMemoryModel.Objects.Add(this);
            OnInserted();
            return true;
        }

        /// <summary>Writes this object, read in the current work plane, over the stored object with its identifier.</summary>
        public bool Modify()
        {
            ModelObject stored = Stored;
            if (stored == null || !CanInsert())
                return false;
            if (!ReferenceEquals(stored, this))
            {
                CopyFields(this, stored);
                stored.mFrame = InMemoryModel.Current;
            }
            mFrame = InMemoryModel.Current;
            if (mPlacement == null)
                mPlacement = stored.mPlacement;
            return true;
        }

        public bool Delete()
        {
            ModelObject stored = Stored;
            if (stored == null)
                return false;
            InMemoryModel.Remove(stored);
            return true;
        }

        /// <summary>Reads the stored object into this one, in the current work plane.</summary>
        public bool Select()
        {
            ModelObject stored = Stored;
            if (stored != null && !ReferenceEquals(stored, this))
            {
                CopyFields(stored, this);
                mFrame = stored.mFrame;
                mPlacement = stored.mPlacement;
            }
            Express(InMemoryModel.Current);
            // The operative part of a boolean stays readable after the part itself is deleted.
            return stored != null || InMemoryModel.Objects.OfType<BooleanPart>().Any(b => ReferenceEquals(b.OperativePart, this));
        }

        private static void CopyFields(ModelObject from, ModelObject to)
        {
            for (Type t = from.GetType(); t != typeof(ModelObject); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, f.GetValue(from));
        }

        /// <summary>The object's frame in the current work plane.</summary>
        public CoordinateSystem GetCoordinateSystem()
        {
            Frame current = InMemoryModel.Current, own = mFrame ?? current;
            LocalSystem(own, out V3 o, out V3 x, out V3 y);
            return new CoordinateSystem(current.ToLocal(own.ToGlobal(o)).ToPoint(), current.VectorToLocal(own.VectorToGlobal(x)).ToVector(), current.VectorToLocal(own.VectorToGlobal(y)).ToVector());
        }

        /// <summary>Origin and axes in the frame own; by default the work plane the object was inserted in.</summary>
        internal virtual void LocalSystem(Frame own, out V3 origin, out V3 axisX, out V3 axisY)
        {
            PlacementSystem(own, out origin, out axisX, out axisY);
        }

        private void PlacementSystem(Frame own, out V3 origin, out V3 axisX, out V3 axisY)
        {
            Frame placed = mPlacement ?? own;
            origin = own.ToLocal(placed.O); axisX = own.VectorToLocal(placed.X); axisY = own.VectorToLocal(placed.Y);
        }

        /// <summary>Frame along start → end, with Y the inserting work plane's Y (or Z) square to it.</summary>
        internal void AxisSystem(Frame own, V3 start, V3 end, out V3 origin, out V3 axisX, out V3 axisY)
        {
            PlacementSystem(own, out V3 o, out V3 x, out V3 y);
            origin = start;
            axisX = (end - start).IsTiny ? x : (end - start).Unit;
            axisY = y.PerpendicularTo(axisX);
            if (axisY.IsTiny)
                axisY = x.Cross(y).PerpendicularTo(axisX);
            axisY = axisY.Unit;
        }

        public bool SetUserProperty(string name, string value) { return SetProperty(name, value); }
        public bool SetUserProperty(string name, double value) { return SetProperty(name, value); }
        public bool SetUserProperty(string name, int value) { return SetProperty(name, value); }
        public bool GetUserProperty(string name, ref string value) { return GetProperty(name, ref value); }
        public bool GetUserProperty(string name, ref double value) { return GetProperty(name, ref value); }
        public bool GetUserProperty(string name, ref int value) { return GetProperty(name, ref value); }

        private bool SetProperty(string name, object value)
        {
            if (string.IsNullOrEmpty(name) || value == null)
                return false;
            Resolve().mUserProperties[name] = value;
            return true;
        }

        private bool GetProperty<T>(string name, ref T value)
        {
            if (name != null && Resolve().mUserProperties.TryGetValue(name, out object v) && v is T t)
            {
                value = t;
                return true;
            }
            return false;
        }

        /// <summary>Report properties: the object's own values (see ReportValue), then its user properties.</summary>
        public bool GetReportProperty(string name, ref string value)
        {
            ModelObject o = Resolve();
            string v = name == null ? null : o.ReportValue(name);
            if (v == null && name != null && o.mUserProperties.TryGetValue(name, out object u))
                v = Convert.ToString(u, System.Globalization.CultureInfo.InvariantCulture);
            if (v == null)
                return false;
            value = v;
            return true;
        }

        internal virtual string ReportValue(string name)
        {
            switch (name)
            {
                case "GUID": return Identifier.GUID.ToString();
                case "ID": return Identifier.ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case "PHASE": return mPhase?.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case "LABEL": return mLabel;
                default: return null;
            }
        }

        /// <summary>False when the model has no phase with the given number.</summary>
        public bool SetPhase(Phase phase)
        {
            if (phase == null || !InMemoryModel.Phases.Any(p => p.PhaseNumber == phase.PhaseNumber))
                return false;
            Resolve().mPhase = phase.PhaseNumber;
            return true;
        }

        public bool GetPhase(out Phase phase)
        {
            int? number = Resolve().mPhase;
            phase = number == null ? null : InMemoryModel.Phases.FirstOrDefault(p => p.PhaseNumber == number.Value);
            return phase != null;
        }

        public bool SetLabel(string label)
        {
            Resolve().mLabel = label;
            return true;
        }

        /// <summary>The stored objects that belong to this one.</summary>
        public ModelObjectEnumerator GetChildren()
        {
            return new ModelObjectEnumerator(InMemoryModel.Objects.Where(c => InMemoryModel.Same(c.Owner, this)));
        }

        public ModelObjectEnumerator GetBooleans()
        {
            return new ModelObjectEnumerator(InMemoryModel.Objects.Where(c => (c is BooleanPart || c is CutPlane || c is Fitting) && InMemoryModel.Same(c.Owner, this)));
        }
    }
}
