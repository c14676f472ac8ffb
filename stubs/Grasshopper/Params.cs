// Stand-in for Grasshopper's parameters (the host program's API): typed data holders that collect
// data from wired sources or from their persistent data, and the standard parameter types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_DataMapping DataMapping { get; set; }
        GH_ParamKind Kind { get; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        void AddSource(IGH_Param source);
        IGH_Structure VolatileData { get; }
        void CollectData();
    }

    /// <summary>Conversions and data moves that the kernel needs without knowing the goo type.</summary>
    internal interface IGH_ParamData
    {
        GH_Component Owner { get; set; }
        void AddRecipient(IGH_Param recipient);
        bool AddVolatile(object data, GH_Path path);
        void EnsurePath(GH_Path path);
        void ApplyMapping();
        List<IGH_Goo> FlatData();
        bool Convert<Q>(IGH_Goo item, ref Q target);
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamData where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> m_sources = new List<IGH_Param>();
        private readonly List<IGH_Param> m_recipients = new List<IGH_Param>();
        private GH_Component m_owner;

        protected GH_Param(GH_InstanceDescription tag) : base(tag) { }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public GH_DataMapping DataMapping { get; set; }
        public virtual GH_ParamKind Kind => m_owner == null ? GH_ParamKind.floating : m_owner.Params.Input.Contains(this) ? GH_ParamKind.input : GH_ParamKind.output;
        public virtual GH_ParamData DataType => m_sources.Count > 0 ? GH_ParamData.remote : GH_ParamData.local;
        public IList<IGH_Param> Sources => m_sources.AsReadOnly();
        public IList<IGH_Param> Recipients => m_recipients.AsReadOnly();
        public GH_Structure<T> VolatileData => m_data;
        IGH_Structure IGH_Param.VolatileData => m_data;

        /// <summary>Wires source (an output or a floating parameter) into this parameter.</summary>
        public void AddSource(IGH_Param source)
        {
            if (source == null || source == this || m_sources.Contains(source)) return;
            m_sources.Add(source);
            (source as IGH_ParamData)?.AddRecipient(this);
            ExpireSolution(false);
        }
        void IGH_ParamData.AddRecipient(IGH_Param recipient) { if (!m_recipients.Contains(recipient)) m_recipients.Add(recipient); }

        GH_Component IGH_ParamData.Owner { get => m_owner; set => m_owner = value; }
        internal override GH_ActiveObject TopLevelObject => (GH_ActiveObject)m_owner ?? this;
        internal override IEnumerable<GH_ActiveObject> DownstreamObjects => m_recipients.OfType<GH_ActiveObject>().Select(r => r.TopLevelObject).Distinct();
        public override GH_Document OnPingDocument() => m_owner != null ? m_owner.OnPingDocument() : base.OnPingDocument();

        public override void CreateAttributes() => m_attributes = new GH_ParamAttributes(this);

        public override void ClearData()
        {
            base.ClearData();
            m_data.Clear();
        }

        /// <summary>Fills the volatile data from the sources (computing them first) or from local data.</summary>
        public virtual void CollectData()
        {
            m_data.Clear();
            if (m_sources.Count > 0) CollectVolatileData_FromSources();
            else CollectVolatileData_Custom();
            ApplyMapping(m_data, DataMapping);
        }

        protected virtual void CollectVolatileData_FromSources()
        {
            foreach (var source in m_sources)
            {
                var top = ((GH_ActiveObject)source).TopLevelObject;
                if (top.Phase != GH_SolutionPhase.Computed && top.Phase != GH_SolutionPhase.Computing) top.ComputeData();
                var data = source.VolatileData;
                foreach (var path in data.Paths)
                    foreach (var item in data.get_Branch(path))
                        ((IGH_ParamData)this).AddVolatile(item, path);
            }
        }

        protected virtual void CollectVolatileData_Custom() { }

        /// <summary>A floating parameter is its own solution: it collects its data.</summary>
        public override void ComputeData()
        {
            if (Phase == GH_SolutionPhase.Computed) return;
            ClearData();
            Phase = GH_SolutionPhase.Collecting;
            CollectData();
            Phase = GH_SolutionPhase.Computed;
        }

        /// <summary>
        /// Any mapping other than None grafts here: each item goes onto its own path, which is its
        /// old path with the item's index appended. Grasshopper does this only for Graft, and for
        /// Flatten puts all items together on one path instead.
        /// </summary>
        internal static void ApplyMapping(GH_Structure<T> data, GH_DataMapping mapping)
        {
            if (mapping == GH_DataMapping.None) return;
            var paths = data.Paths.ToList();
            var branches = data.Branches.Select(b => b.ToList()).ToList();
            data.Clear();
            for (int i = 0; i < paths.Count; i++)
                for (int j = 0; j < branches[i].Count; j++)
                    data.Append(branches[i][j], paths[i].AppendElement(j));
        }

        /// <summary>Named values and similar replacements before an item is converted to T.</summary>
        internal virtual IGH_Goo PreConvert(IGH_Goo item) => item;

        /// <summary>Converts incoming data (goo or a plain value) to T; false if it cannot be converted.</summary>
        internal bool ToParamType(object data, out T result)
        {
            result = null;
            if (data == null) return true;
            IGH_Goo goo = data as IGH_Goo ?? GH_Convert.ToGoo(data) ?? new GH_ObjectWrapper(data);
            goo = PreConvert(goo);
            if (goo is T same) { result = same; return true; }
            T t = null;
            if (goo.CastTo(out t) && t != null) { result = t; return true; }
            if (GH_Convert.TryTo(goo, ref t)) { result = t; return true; }
            return false;
        }

        bool IGH_ParamData.AddVolatile(object data, GH_Path path)
        {
            if (!ToParamType(data, out T item))
            {
                TopLevelObject.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + ((data as IGH_Goo)?.TypeName ?? data.GetType().Name) + " to " + typeof(T).Name);
                return false;
            }
            m_data.Append(item, path);
            return true;
        }

        void IGH_ParamData.EnsurePath(GH_Path path) => m_data.EnsurePath(path);
        void IGH_ParamData.ApplyMapping() => ApplyMapping(m_data, DataMapping);
        List<IGH_Goo> IGH_ParamData.FlatData() => m_data.Flatten().Cast<IGH_Goo>().ToList();

        bool IGH_ParamData.Convert<Q>(IGH_Goo item, ref Q target)
        {
            if (item == null) return false;
            if (item is Q same) { target = same; return true; }
            if (item.CastTo(out Q q)) { target = q; return true; }
            return GH_Convert.TryTo(item, ref target);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetBoolean("Optional", Optional);
            writer.SetInt32("Mapping", (int)DataMapping);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            bool optional = Optional; int mapping = (int)DataMapping;
            if (reader.TryGetBoolean("Optional", ref optional)) Optional = optional;
            if (reader.TryGetInt32("Mapping", ref mapping)) DataMapping = (GH_DataMapping)mapping;
            return true;
        }
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> m_persistent = new GH_Structure<T>();

        protected GH_PersistentParam(GH_InstanceDescription tag) : base(tag) { }

        public GH_Structure<T> PersistentData => m_persistent;

        /// <summary>Replaces the persistent data with the given values (goo or plain values) on path {0}.</summary>
        public void SetPersistentData(params object[] values)
        {
            m_persistent.Clear();
            m_persistent.EnsurePath(new GH_Path(0));
            foreach (var v in values ?? new object[0])
            {
                if (!ToParamType(v, out T item)) throw new InvalidCastException("Cannot convert " + v + " to " + typeof(T).Name);
                m_persistent.Append(item, new GH_Path(0));
            }
            ExpireSolution(false);
        }

        protected override void CollectVolatileData_Custom()
        {
            foreach (var path in m_persistent.Paths)
                foreach (var item in m_persistent.get_Branch(path))
                    m_data.Append(item, path);
        }

        /// <summary>
        /// Both prompts cancel here without asking for anything. In Grasshopper these two prompts
        /// are abstract, so each persistent parameter type supplies its own.
        /// </summary>
        protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
        protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;

        /// <summary>Persistent data: chunk "PersistentData" with a "Branch" chunk per path and an "Item" chunk per value.</summary>
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            var pd = writer.CreateChunk("PersistentData");
            pd.SetInt32("Count", m_persistent.PathCount);
            for (int k = 0; k < m_persistent.PathCount; k++)
            {
                var path = m_persistent.Paths[k];
                var branch = m_persistent.get_Branch(path);
                var bc = pd.CreateChunk("Branch", k);
                bc.SetString("Path", path.ToString());
                bc.SetInt32("Count", branch.Count);
                for (int l = 0; l < branch.Count; l++)
                {
                    if (branch[l] == null) continue;
                    var ic = bc.CreateChunk("Item", l);
                    ic.SetString("TypeName", branch[l].GetType().AssemblyQualifiedName);
                    branch[l].Write(ic);
                }
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            var pd = reader.FindChunk("PersistentData");
            if (pd == null) return true;
            m_persistent.Clear();
            int count = pd.GetInt32("Count");
            for (int k = 0; k < count; k++)
            {
                var bc = pd.FindChunk("Branch", k);
                if (bc == null) continue;
                var path = new GH_Path();
                path.FromString(bc.GetString("Path"));
                var branch = m_persistent.EnsurePath(path);
                int n = bc.GetInt32("Count");
                for (int l = 0; l < n; l++)
                {
                    var ic = bc.FindChunk("Item", l);
                    if (ic == null) { branch.Add(null); continue; }
                    Type type = Type.GetType(ic.GetString("TypeName")) ?? typeof(T);
                    bool creatable = !type.IsAbstract && type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
                    var goo = creatable ? (T)Activator.CreateInstance(type, true) : null;
                    branch.Add(goo != null && goo.Read(ic) ? goo : null);
                }
            }
            return true;
        }
    }

    /// <summary>The parameters of a component.</summary>
    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }
}

namespace Grasshopper.Kernel.Types
{
    /// <summary>Carries an object that has no goo of its own.</summary>
    internal sealed class GH_ObjectWrapper : GH_Goo<object>
    {
        internal GH_ObjectWrapper(object value) : base(value) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => m_value == null ? "Null" : m_value.GetType().Name;
        public override string TypeDescription => "Wraps an object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
        public override string ToString() => m_value?.ToString() ?? "Null";
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base(new GH_InstanceDescription("Generic Data", "Generic", "Contains a collection of generic data", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b01");
    }

    public class Param_Geometry : GH_PersistentParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base(new GH_InstanceDescription("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b02");
    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base(new GH_InstanceDescription("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b03");
    }

    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        private readonly List<KeyValuePair<string, int>> m_named = new List<KeyValuePair<string, int>>();
        public Param_Integer() : base(new GH_InstanceDescription("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b04");

        /// <summary>A text value equal to name (any case) stands for value.</summary>
        public void AddNamedValue(string name, int value) => m_named.Add(new KeyValuePair<string, int>(name, value));

        internal override IGH_Goo PreConvert(IGH_Goo item)
        {
            if (item is GH_String s && s.Value != null)
                foreach (var nv in m_named)
                    if (string.Equals(nv.Key, s.Value.Trim(), StringComparison.OrdinalIgnoreCase)) return new GH_Integer(nv.Value);
            return item;
        }
    }

    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base(new GH_InstanceDescription("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b05");
    }

    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base(new GH_InstanceDescription("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b06");
    }

    public class Param_Colour : GH_PersistentParam<GH_Colour>
    {
        public Param_Colour() : base(new GH_InstanceDescription("Colour", "Col", "Contains a collection of colours", "Params", "Primitive")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b07");
    }

    public class Param_Vector : GH_PersistentParam<GH_Vector>
    {
        public Param_Vector() : base(new GH_InstanceDescription("Vector", "Vec", "Contains a collection of vectors", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b08");
    }

    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        public Param_Point() : base(new GH_InstanceDescription("Point", "Pt", "Contains a collection of points", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b09");
    }

    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base(new GH_InstanceDescription("Plane", "Pln", "Contains a collection of planes", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b0a");
    }

    public class Param_Line : GH_PersistentParam<GH_Line>
    {
        public Param_Line() : base(new GH_InstanceDescription("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b0b");
    }

    public class Param_Circle : GH_PersistentParam<GH_Circle>
    {
        public Param_Circle() : base(new GH_InstanceDescription("Circle", "Circle", "Contains a collection of circles", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b0c");
    }

    public class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        public Param_Curve() : base(new GH_InstanceDescription("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b0d");
    }

    public class Param_Brep : GH_PersistentParam<GH_Brep>
    {
        public Param_Brep() : base(new GH_InstanceDescription("Brep", "Brep", "Contains a collection of Breps", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b0e");
    }

    public class Param_Mesh : GH_PersistentParam<GH_Mesh>
    {
        public Param_Mesh() : base(new GH_InstanceDescription("Mesh", "Mesh", "Contains a collection of polygon meshes", "Params", "Geometry")) { }
        public override Guid ComponentGuid => new Guid("3c7cf1a7-4a8a-4e0f-9a34-1f0d6a2c9b0f");
    }
}
