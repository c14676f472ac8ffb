// Stand-in for Grasshopper's kernel (the host program's API): document objects, the document and its
// solution, assembly information.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;

namespace Grasshopper
{
    public static class Instances
    {
        /// <summary>The canvas on screen; null when there is none (set by the host).</summary>
        public static GH_Canvas ActiveCanvas { get; set; }
        /// <summary>The open documents.</summary>
        public static Kernel.GH_DocumentServer DocumentServer { get; } = new Kernel.GH_DocumentServer();
    }
}

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128 }
    public enum GH_ParamAccess { item = 0, list = 1, tree = 2 }
    public enum GH_RuntimeMessageLevel { Blank = 0, Warning = 10, Error = 20 }
    public enum GH_DataMapping { None = 0, Graft = 2 }
    public enum GH_SolutionPhase { Blank = 0, Collecting = 1, Computing = 3, Computed = 4, Failed = 5 }
    public enum GH_GetterResult { success = 0, cancel = 1 }
    public enum GH_ParamData { local = 1, remote = 2 }
    public enum GH_ParamKind { floating = 1, input = 2, output = 3 }
    public enum GH_ParameterSide { Input = 0, Output = 1 }
    public enum GH_LoadingInstruction { Proceed = 0 }

    public class GH_ParamServerEventArgs : EventArgs
    {
        internal GH_ParamServerEventArgs(GH_ParameterSide side) { ParameterSide = side; }
        public GH_ParameterSide ParameterSide { get; }
    }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
    }

    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subcategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subcategory;
        }
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
    }

    public interface IGH_StateAwareObject
    {
        string SaveState();
        void LoadState(string state);
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription, GH_ISerializable
    {
        Guid InstanceGuid { get; }
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        bool Obsolete { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        bool AppendMenuItems(ToolStripDropDown menu);
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        GH_SolutionPhase Phase { get; set; }
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        void ClearData();
        void ComputeData();
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        internal GH_Document m_document;

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory) { }
        protected GH_DocumentObject(IGH_InstanceDescription tag)
            : base(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory) { }

        public Guid InstanceGuid { get; private set; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public virtual bool Obsolete => GetType().Name.IndexOf("OBSOLETE", StringComparison.OrdinalIgnoreCase) >= 0;
        protected virtual Bitmap Icon => null;
        public virtual bool IconCapableUI => true;

        public IGH_Attributes Attributes
        {
            get { if (m_attributes == null) CreateAttributes(); return m_attributes; }
            set { m_attributes = value; }
        }
        public abstract void CreateAttributes();

        public virtual GH_Document OnPingDocument() => m_document;
        public virtual void ExpireSolution(bool recompute) { if (recompute) OnPingDocument()?.NewSolution(false); }
        public virtual void ExpirePreview(bool redraw) { if (redraw) Instances.ActiveCanvas?.Refresh(); }

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("InstanceGuid")) InstanceGuid = reader.GetGuid("InstanceGuid");
            if (reader.ItemExists("Name")) Name = reader.GetString("Name");
            if (reader.ItemExists("NickName")) NickName = reader.GetString("NickName");
            return true;
        }

        /// <summary>Fills a context menu: the object's own items.</summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            // This stub adds only the object's own extra items; Grasshopper's version also puts
            // its standard entries into the menu first, for a component such as Preview, Enabled
            // and Bake.
            AppendAdditionalMenuItems(menu);
            return true;
        }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }
        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var sep = new ToolStripSeparator();
            menu.Items.Add(sep);
            return sep;
        }
    }

    /// <summary>An object that takes part in solutions: phase, runtime messages, expiry.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory) { }
        protected GH_ActiveObject(IGH_InstanceDescription tag) : base(tag) { }

        public bool Locked { get; set; }
        public GH_SolutionPhase Phase { get; set; } = GH_SolutionPhase.Blank;

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        public GH_RuntimeMessageLevel RuntimeMessageLevel => m_messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : m_messages.Max(m => m.Key);

        /// <summary>Drops the solution data; the phase is left for the caller (expiry) to reset.</summary>
        public virtual void ClearData() => m_messages.Clear();
        public abstract void ComputeData();

        /// <summary>The object that owns this one on the canvas (a component for its parameters).</summary>
        internal virtual GH_ActiveObject TopLevelObject => this;
        internal abstract IEnumerable<GH_ActiveObject> DownstreamObjects { get; }

        public override void ExpireSolution(bool recompute)
        {
            var top = TopLevelObject;
            if (top != this) { top.ExpireSolution(recompute); return; }
            bool wasBlank = Phase == GH_SolutionPhase.Blank;
            ClearData();
            Phase = GH_SolutionPhase.Blank;
            if (!wasBlank)
                foreach (var d in DownstreamObjects.ToList())
                    if (d.Phase != GH_SolutionPhase.Blank) d.ExpireSolution(false);
            if (recompute)
            {
                var doc = OnPingDocument();
                if (doc != null) doc.NewSolution(false);
                else ComputeData();
            }
        }
    }

    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();
        private bool m_solving, m_again;

        public IList<IGH_DocumentObject> Objects => m_objects.AsReadOnly();
        public bool IsModified { get; set; }
        public void Modified() => IsModified = true;
        /// <summary>Raised (sender: this document) when a solution starts, before any object is computed.</summary>
        public event EventHandler SolutionStart;
        public delegate void ContextChangedEventHandler(object sender, GH_DocContextEventArgs e);
        /// <summary>Raised when the canvas loads this document (it becomes the active one) or unloads it.</summary>
        public event ContextChangedEventHandler ContextChanged;
        public GH_DocumentContext Context { get; private set; } = GH_DocumentContext.None;

        internal void SetContext(GH_DocumentContext context)
        {
            Context = context;
            ContextChanged?.Invoke(this, new GH_DocContextEventArgs(this, context));
        }

        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            if (obj == null || m_objects.Contains(obj)) return false;
            if (obj is GH_DocumentObject d) d.m_document = this;
            if (obj is GH_Component c) { var _ = c.Params; }
            var __ = obj.Attributes;
            m_objects.Add(obj);
            if (update) NewSolution(false);
            return true;
        }

        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!m_objects.Remove(obj)) return false;
            if (obj is GH_ActiveObject a) a.ExpireSolution(false);
            if (obj is GH_DocumentObject d) d.m_document = null;
            if (update) NewSolution(false);
            return true;
        }

        /// <summary>
        /// Computes every object that has no solution yet (all of them when expireAllObjects), in
        /// document order; upstream objects are computed first when their data is collected.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (m_solving) { m_again |= true; return; }
            if (expireAllObjects)
                foreach (var o in m_objects.OfType<GH_ActiveObject>().ToList()) { o.ClearData(); o.Phase = GH_SolutionPhase.Blank; }
            m_solving = true;
            try
            {
                SolutionStart?.Invoke(this, EventArgs.Empty);
                do
                {
                    m_again = false;
                    foreach (var o in m_objects.OfType<GH_ActiveObject>().ToList())
                        if (o.Phase != GH_SolutionPhase.Computed && o.Phase != GH_SolutionPhase.Failed) o.ComputeData();
                } while (m_again);
            }
            finally { m_solving = false; }
            Instances.ActiveCanvas?.Refresh();
        }
    }

    public enum GH_DocumentContext { None = 1, Loaded = 2, Unloaded = 3 }

    public class GH_DocContextEventArgs : EventArgs
    {
        public GH_DocContextEventArgs(GH_Document document, GH_DocumentContext context) { Document = document; Context = context; }
        public GH_Document Document { get; }
        public GH_DocumentContext Context { get; }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual string Version => "";
        public virtual string Description => "";
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual Bitmap Icon => null;
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public delegate void GH_DocumentServerEventHandler(GH_DocumentServer sender, GH_Document doc);

    /// <summary>The list of open documents; the host adds a document once it is loaded and removes it when closed.</summary>
    public class GH_DocumentServer
    {
        private readonly List<GH_Document> m_documents = new List<GH_Document>();
        public event GH_DocumentServerEventHandler DocumentAdded;
        public event GH_DocumentServerEventHandler DocumentRemoved;

        public void AddDocument(GH_Document doc)
        {
            if (doc == null || m_documents.Contains(doc)) return;
            m_documents.Add(doc);
            DocumentAdded?.Invoke(this, doc);
        }

        public void RemoveDocument(GH_Document doc)
        {
            if (!m_documents.Remove(doc)) return;
            DocumentRemoved?.Invoke(this, doc);
        }
    }
}
