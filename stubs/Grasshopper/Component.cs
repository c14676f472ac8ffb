// Stand-in for Grasshopper's components (the host program's API): parameter registration, the
// solve through IGH_DataAccess (one SolveInstance per item of the longest input), baking.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int paramIndex, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component
    {
        private readonly GH_ComponentParamServer m_params = new GH_ComponentParamServer();
        private bool m_registered;

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        /// <summary>The parameters; registered on first use.</summary>
        public GH_ComponentParamServer Params
        {
            // Parameters register on first access to Params here, while Grasshopper registers them
            // when the component is constructed.
            get
            {
                if (!m_registered)
                {
                    m_registered = true;
                    RegisterInputParams(new GH_InputParamManager(this));
                    RegisterOutputParams(new GH_OutputParamManager(this));
                }
                return m_params;
            }
        }

        public bool Hidden { get; set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        internal override IEnumerable<GH_ActiveObject> DownstreamObjects =>
            Params.Output.SelectMany(p => p.Recipients).OfType<GH_ActiveObject>().Select(r => r.TopLevelObject).Distinct();

        public override void ClearData()
        {
            base.ClearData();
            foreach (var p in Params.Input.Concat(Params.Output)) p.ClearData();
        }

        /// <summary>
        /// ClearData, collect every input, then SolveInstance once per item of the longest item input
        /// (shorter inputs repeat their last item). A non-optional input without data stops the solve.
        /// </summary>
        public override void ComputeData()
        {
            if (Phase == GH_SolutionPhase.Computed || Phase == GH_SolutionPhase.Computing) return;
            ClearData();
            Phase = GH_SolutionPhase.Collecting;
            foreach (var p in Params.Input) p.CollectData();
            Phase = GH_SolutionPhase.Computing;
            int iterations = 1;
            bool solve = !Locked;
            foreach (var p in Params.Input)
            {
                int n = p.VolatileData.DataCount;
                if (n == 0 && !p.Optional)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + p.NickName + " failed to collect data");
                    solve = false;
                }
                // Only the flattened item count of item inputs sets the iteration count.
                // Grasshopper instead matches inputs branch by branch on their paths, so a tree of
                // 2 branches × 3 items gives 6 iterations here.
                if (p.Access == GH_ParamAccess.item) iterations = Math.Max(iterations, n);
            }
            if (solve)
            {
                for (int i = 0; i < iterations; i++)
                {
                    try { SolveInstance(new GH_DataAccess(this, i, iterations)); }
                    catch (Exception ex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message); }
                }
                foreach (var p in Params.Output) ((IGH_ParamData)p).ApplyMapping();
            }
            Phase = GH_SolutionPhase.Computed;
        }

        public virtual void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            if (doc == null) return;
            foreach (var p in Params.Output)
                foreach (var goo in p.VolatileData.AllData(true))
                    if (goo is IGH_BakeAwareData b && b.BakeGeometry(doc, doc.CreateDefaultAttributes(), out Guid id) && obj_ids != null)
                        obj_ids.Add(id);
        }

        /// <summary>Also writes each parameter in a "param_input"/"param_output" chunk.</summary>
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetBoolean("Enabled", !Locked);
            writer.SetBoolean("Hidden", Hidden);
            for (int i = 0; i < Params.Input.Count; i++) Params.Input[i].Write(writer.CreateChunk("param_input", i));
            for (int i = 0; i < Params.Output.Count; i++) Params.Output[i].Write(writer.CreateChunk("param_output", i));
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            bool enabled = !Locked, hidden = Hidden;
            if (reader.TryGetBoolean("Enabled", ref enabled)) Locked = !enabled;
            if (reader.TryGetBoolean("Hidden", ref hidden)) Hidden = hidden;
            for (int i = 0; i < Params.Input.Count; i++) { var c = reader.FindChunk("param_input", i); if (c != null) Params.Input[i].Read(c); }
            for (int i = 0; i < Params.Output.Count; i++) { var c = reader.FindChunk("param_output", i); if (c != null) Params.Output[i].Read(c); }
            return true;
        }

        private int AddParam(List<IGH_Param> list, IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
        {
            param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
            ((IGH_ParamData)param).Owner = this;
            list.Add(param);
            return list.Count - 1;
        }

        public class GH_InputParamManager
        {
            private readonly GH_Component m_owner;
            internal GH_InputParamManager(GH_Component owner) { m_owner = owner; }
            public IGH_Param this[int index] => m_owner.m_params.Input[index];

            public int AddParameter(IGH_Param param) => AddParameter(param, param.Name, param.NickName, param.Description, param.Access);
            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access) =>
                m_owner.AddParam(m_owner.m_params.Input, param, name, nickname, description, access);

            private int Add(IGH_Param p, string n, string nn, string d, GH_ParamAccess a) => AddParameter(p, n, nn, d, a);
            private int Add<P, G>(P p, string n, string nn, string d, GH_ParamAccess a, object def) where P : GH_PersistentParam<G> where G : class, IGH_Goo
            {
                p.SetPersistentData(def);
                return AddParameter(p, n, nn, d, a);
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Boolean(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add<Param_Boolean, GH_Boolean>(new Param_Boolean(), name, nickname, description, access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add<Param_Integer, GH_Integer>(new Param_Integer(), name, nickname, description, access, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add<Param_Number, GH_Number>(new Param_Number(), name, nickname, description, access, @default);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add<Param_String, GH_String>(new Param_String(), name, nickname, description, access, @default);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Vector(), name, nickname, description, access);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d @default) => Add<Param_Vector, GH_Vector>(new Param_Vector(), name, nickname, description, access, @default);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Colour(), name, nickname, description, access);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Geometry(), name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Point(), name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Line(), name, nickname, description, access);
            public int AddCircleParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Circle(), name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Brep(), name, nickname, description, access);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Mesh(), name, nickname, description, access);
        }

        public class GH_OutputParamManager
        {
            private readonly GH_Component m_owner;
            internal GH_OutputParamManager(GH_Component owner) { m_owner = owner; }
            public IGH_Param this[int index] => m_owner.m_params.Output[index];

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access) =>
                m_owner.AddParam(m_owner.m_params.Output, param, name, nickname, description, access);

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_GenericObject(), name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Geometry(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_String(), name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Curve(), name, nickname, description, access);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Vector(), name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Plane(), name, nickname, description, access);

            public void Register_GenericParam(string name, string nickname, string description) => AddGenericParameter(name, nickname, description, GH_ParamAccess.item);
            public void Register_GenericParam(string name, string nickname, string description, GH_ParamAccess access) => AddGenericParameter(name, nickname, description, access);
            public void Register_GeometryParam(string name, string nickname, string description) => AddGeometryParameter(name, nickname, description, GH_ParamAccess.item);
            public void Register_GeometryParam(string name, string nickname, string description, GH_ParamAccess access) => AddGeometryParameter(name, nickname, description, access);
            public void Register_StringParam(string name, string nickname, string description) => AddTextParameter(name, nickname, description, GH_ParamAccess.item);
            public void Register_CurveParam(string name, string nickname, string description) => AddCurveParameter(name, nickname, description, GH_ParamAccess.item);
            public void Register_VectorParam(string name, string nickname, string description) => AddVectorParameter(name, nickname, description, GH_ParamAccess.item);
            public void Register_PlaneParam(string name, string nickname, string description) => AddPlaneParameter(name, nickname, description, GH_ParamAccess.item);
            public void Register_IntegerParam(string name, string nickname, string description) => AddParameter(new Param_Integer(), name, nickname, description, GH_ParamAccess.item);
            public void Register_DoubleParam(string name, string nickname, string description) => AddParameter(new Param_Number(), name, nickname, description, GH_ParamAccess.item);
            public void Register_PointParam(string name, string nickname, string description) => AddParameter(new Param_Point(), name, nickname, description, GH_ParamAccess.item);
        }
    }

    /// <summary>One iteration of a solve: reads the inputs' items and writes the outputs.</summary>
    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component m_owner;
        private readonly int m_iterations;

        internal GH_DataAccess(GH_Component owner, int iteration, int iterations) { m_owner = owner; Iteration = iteration; m_iterations = iterations; }
        private int Iteration { get; }

        private IGH_Param Input(int index) => m_owner.Params.Input[index];
        private IGH_Param Output(int index) => m_owner.Params.Output[index];
        /// <summary>
        /// Outputs go to {0}, or to {0;i} for list and tree outputs when there are several
        /// iterations, not to paths taken from the inputs as in Grasshopper.
        /// </summary>
        private GH_Path OutPath(IGH_Param p) => p.Access != GH_ParamAccess.item && m_iterations > 1 ? new GH_Path(0, Iteration) : new GH_Path(0);

        private bool Convert<T>(IGH_Param p, IGH_Goo goo, ref T destination)
        {
            if (((IGH_ParamData)p).Convert(goo, ref destination)) return true;
            m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input parameter " + p.NickName + " failed to convert " + goo.TypeName + " to " + typeof(T).Name);
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var p = Input(index);
            var data = ((IGH_ParamData)p).FlatData();
            if (data.Count == 0) return false;
            // Item access indexes the flattened data of all branches, and a shorter input repeats
            // its last item.
            var goo = p.Access == GH_ParamAccess.item ? data[Math.Min(Iteration, data.Count - 1)] : data[0];
            return goo != null && Convert(p, goo, ref destination);
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var p = Input(index);
            // A list input yields every item of every branch on each iteration, while Grasshopper
            // passes only the branch of the current iteration.
            var data = ((IGH_ParamData)p).FlatData();
            if (data.Count == 0) return false;
            foreach (var goo in data)
            {
                T item = default(T);
                if (goo != null && Convert(p, goo, ref item)) list.Add(item);
            }
            return true;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            var p = Input(index);
            tree = new GH_Structure<T>();
            foreach (var path in p.VolatileData.Paths)
            {
                var branch = tree.EnsurePath(path);
                foreach (IGH_Goo goo in p.VolatileData.get_Branch(path))
                {
                    T item = default(T);
                    branch.Add(goo != null && Convert(p, goo, ref item) ? item : default(T));
                }
            }
            return true;
        }

        public bool SetData(int paramIndex, object data)
        {
            var p = Output(paramIndex);
            return ((IGH_ParamData)p).AddVolatile(data, OutPath(p));
        }

        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            var p = Output(paramIndex);
            var path = OutPath(p);
            ((IGH_ParamData)p).EnsurePath(path);
            if (data == null) return false;
            bool ok = true;
            foreach (var item in data) ok &= ((IGH_ParamData)p).AddVolatile(item, path);
            return ok;
        }

        public bool SetDataTree(int paramIndex, IGH_Structure tree)
        {
            var p = Output(paramIndex);
            if (tree == null) return false;
            bool ok = true;
            foreach (var path in tree.Paths)
                foreach (var item in tree.get_Branch(path))
                    ok &= ((IGH_ParamData)p).AddVolatile(item, path);
            return ok;
        }
    }
}
