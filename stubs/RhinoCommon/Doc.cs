// Stand-in for RhinoCommon (the host program's API): the document with its object, layer and block tables
// kept in memory, the application object writing to the console, and per-plug-in settings kept in files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc : IDisposable
    {
        static int s_serial;
        public RhinoDoc()
        {
            RuntimeSerialNumber = (uint)++s_serial;
            Objects = new ObjectTable(this); Layers = new LayerTable(this); InstanceDefinitions = new InstanceDefinitionTable(this);
            Layers.Add(new Layer { Name = "Default" });
        }
        /// The document commands and components work on; null until the host makes one.
        public static RhinoDoc ActiveDoc { get; set; }
        public uint RuntimeSerialNumber { get; }
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes { LayerIndex = Layers.CurrentLayerIndex };
        /// Raised when a document is closed; the host closes one with Dispose.
        public static event EventHandler<DocumentEventArgs> CloseDocument;
        /// Host side: closes the document, raising CloseDocument.
        public void Dispose() => CloseDocument?.Invoke(this, new DocumentEventArgs(this));
    }

    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(RhinoDoc doc) { Document = doc; }
        public RhinoDoc Document { get; }
    }

    public static class RhinoApp
    {
        /// <summary>
        /// Settable and fixed at 7.0 here, whereas RhinoCommon reports the version of the running
        /// program and offers no setter.
        /// </summary>
        public static Version Version { get; set; } = new Version(7, 0);
        public static Version ExeVersion => Version;
        /// <summary>
        /// Always 0 here, and the build date below is a fixed value, where RhinoCommon reports
        /// those of the running build.
        /// </summary>
        public static int ExeServiceRelease => 0;
        public static DateTime BuildDate => new DateTime(2021, 1, 1);
        /// No application window in the stand-in: dialogs get no owner.
        public static System.Windows.Forms.IWin32Window MainApplicationWindow => null;
        /// <summary>
        /// Text goes to the console here, not to the command-line window as in RhinoCommon.
        /// </summary>
        public static void Write(string message) => Console.Out.Write(message);
        public static void WriteLine(string message) => Console.Out.WriteLine(message);
        /// Runs a command of a loaded plug-in by its English name; the remaining words answer its prompts.
        /// Commands of the host itself are not present: such scripts fail.
        public static bool RunScript(string script, bool echo)
        {
            if (echo) WriteLine(script);
            var words = (script ?? "").Trim().TrimStart('(').TrimEnd(')').Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return false;
            var name = words[0].TrimStart('-', '_', '!', '\'');
            var cmd = Commands.Command.s_commands.FirstOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
            if (cmd == null) { WriteLine("Unknown command: " + name); return false; }
            // The words after the command name are queued to answer its prompts, and the command
            // runs in scripted mode on the active document. The queue is emptied before and after
            // the run, so words that one run leaves unread never reach a later run.
            Input.Custom.GetBaseClass.s_scripted.Clear();
            foreach (var w in words.Skip(1)) Input.Custom.GetBaseClass.s_scripted.Enqueue(w);
            try { return cmd.Run(RhinoDoc.ActiveDoc, Commands.RunMode.Scripted) == Commands.Result.Success; }
            finally { Input.Custom.GetBaseClass.s_scripted.Clear(); }
        }
        /// The plug-in object of a loaded plug-in, or null.
        public static object GetPlugInObject(Guid pluginId) => PlugIns.PlugIn.Find(pluginId);
    }

    /// Key/value settings of a plug-in, kept in "<id>.settings" (one "key=value" per line) in the settings folder:
    /// the folder named by the RHINO_STANDIN_SETTINGS environment variable, else a folder in the temp folder.
    public class PersistentSettings
    {
        readonly string m_file; readonly Dictionary<string, string> m_values = new Dictionary<string, string>();
        static readonly Dictionary<string, PersistentSettings> s_byFile = new Dictionary<string, PersistentSettings>();
        public static string SettingsFolder
        {
            get
            {
                var f = Environment.GetEnvironmentVariable("RHINO_STANDIN_SETTINGS");
                return string.IsNullOrEmpty(f) ? Path.Combine(Path.GetTempPath(), "RhinoStandInSettings") : f;
            }
        }
        PersistentSettings(string file)
        {
            m_file = file;
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file)) { int i = line.IndexOf('='); if (i > 0) m_values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1)); }
        }
        public static PersistentSettings FromPlugInId(Guid pluginId)
        {
            var file = Path.Combine(SettingsFolder, pluginId.ToString("D") + ".settings");
            if (!s_byFile.TryGetValue(file, out var s)) s_byFile[file] = s = new PersistentSettings(file);
            return s;
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");
        static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i]; sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'e' ? '=' : c);
            }
            return sb.ToString();
        }
        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_file));
            File.WriteAllLines(m_file, m_values.Select(kv => Escape(kv.Key) + "=" + Escape(kv.Value)));
        }
        void Set(string key, string value) { m_values[key] = value; Save(); }
        public bool TryGetString(string key, out string value) => m_values.TryGetValue(key, out value);
        public string GetString(string key, string defaultValue) => TryGetString(key, out var v) ? v : defaultValue;
        public void SetString(string key, string value) => Set(key, value ?? "");
        public bool TryGetBool(string key, out bool value) { value = false; return m_values.TryGetValue(key, out var s) && bool.TryParse(s, out value); }
        public bool GetBool(string key, bool defaultValue) => TryGetBool(key, out var v) ? v : defaultValue;
        public void SetBool(string key, bool value) => Set(key, value.ToString());
        public bool TryGetDouble(string key, out double value)
        {
            value = 0; return m_values.TryGetValue(key, out var s) && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }
        public void SetDouble(string key, double value) => Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectType { None = 0, Point = 1, Curve = 4, Surface = 8, Brep = 16, Mesh = 32, InstanceReference = 4096, Extrusion = 1073741824, AnyObject = -1 }
    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }

    public class ObjectAttributes
    {
        readonly Dictionary<string, string> m_user = new Dictionary<string, string>();
        public string Name { get; set; } = "";
        public Guid ObjectId { get; set; }
        public int LayerIndex { get; set; }
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;
        public Color ObjectColor { get; set; } = Color.Black;
        public bool SetUserString(string key, string value)
        {
            if (key == null) return false;
            if (value == null) m_user.Remove(key); else m_user[key] = value;
            return true;
        }
        public string GetUserString(string key) => key != null && m_user.TryGetValue(key, out var v) ? v : null;
        public ObjectAttributes Duplicate()
        {
            var a = new ObjectAttributes { Name = Name, ObjectId = ObjectId, LayerIndex = LayerIndex, ColorSource = ColorSource, ObjectColor = ObjectColor };
            foreach (var kv in m_user) a.m_user[kv.Key] = kv.Value;
            return a;
        }
    }

    public class Layer
    {
        public string Name { get; set; } = "";
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public int Index { get; internal set; } = -1;
        public Guid ParentLayerId { get; set; } = Guid.Empty;
        public Color Color { get; set; } = Color.Black;
        public string FullPath { get; internal set; } = "";
    }

    public class RhinoObject
    {
        internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes) { Document = doc; Geometry = geometry; Attributes = attributes; }
        public RhinoDoc Document { get; }
        public Guid Id => Attributes.ObjectId;
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; set; }
        public string Name => Attributes.Name;
        public ObjectType ObjectType => Geometry?.ObjectType ?? ObjectType.None;
        internal bool Selected;
        internal bool Deleted;
    }

    public class InstanceObject : RhinoObject
    {
        /// <summary>
        /// No geometry is passed, so the ObjectType property gives None for block instances here,
        /// while RhinoCommon reports InstanceReference.
        /// </summary>
        internal InstanceObject(RhinoDoc doc, InstanceDefinition def, Transform xform, ObjectAttributes attributes) : base(doc, null, attributes) { InstanceDefinition = def; InstanceXform = xform; }
        public InstanceDefinition InstanceDefinition { get; }
        public Transform InstanceXform { get; }
    }

    public class InstanceDefinition
    {
        internal List<RhinoObject> m_objects = new List<RhinoObject>();
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public int Index { get; internal set; }
        public Guid Id { get; } = Guid.NewGuid();
        public bool IsDeleted { get; internal set; }
        public RhinoObject[] GetObjects() => m_objects.ToArray();
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly RhinoDoc m_doc; readonly List<RhinoObject> m_objects = new List<RhinoObject>();
        internal ObjectTable(RhinoDoc doc) { m_doc = doc; }
        public int Count => m_objects.Count(o => !o.Deleted);
        Guid Add(GeometryBase g, ObjectAttributes a)
        {
            if (g == null || !g.IsValid) return Guid.Empty;
            var att = NewAttributes(a);
            m_objects.Add(new RhinoObject(m_doc, g.Duplicate(), att)); return att.ObjectId;
        }
        /// A copy of the attributes; their ObjectId is kept unless empty or already in use.
        ObjectAttributes NewAttributes(ObjectAttributes a)
        {
            var att = a?.Duplicate() ?? m_doc.CreateDefaultAttributes();
            if (att.ObjectId == Guid.Empty || Find(att.ObjectId) != null) att.ObjectId = Guid.NewGuid();
            return att;
        }
        public Guid AddPoint(Point3d point) => AddPoint(point, null);
        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => point.IsValid ? Add(new PointGeometry(point), attributes) : Guid.Empty;
        public Guid AddLine(Line line) => AddLine(line, null);
        public Guid AddLine(Line line, ObjectAttributes attributes) => Add(new LineCurve(line), attributes);
        public Guid AddCircle(Circle circle) => AddCircle(circle, null);
        public Guid AddCircle(Circle circle, ObjectAttributes attributes) => circle.IsValid ? Add(new ArcCurve(circle), attributes) : Guid.Empty;
        public Guid AddCurve(Curve curve) => AddCurve(curve, null);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddBrep(Brep brep) => AddBrep(brep, null);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
        public Guid AddExtrusion(Extrusion extrusion) => AddExtrusion(extrusion, null);
        public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes) => Add(extrusion, attributes);
        public Guid AddMesh(Mesh mesh) => AddMesh(mesh, null);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);
        public RhinoObject Find(Guid objectId) => m_objects.FirstOrDefault(o => !o.Deleted && o.Id == objectId);
        /// <summary>
        /// The quiet flag is ignored here; in RhinoCommon it suppresses the message shown when an
        /// object cannot be deleted.
        /// </summary>
        public bool Delete(Guid objectId, bool quiet) { var o = Find(objectId); if (o == null) return false; o.Deleted = true; o.Selected = false; return true; }
        public bool Select(Guid objectId) { var o = Find(objectId); if (o == null) return false; o.Selected = true; return true; }
        public int UnselectAll() { int n = 0; foreach (var o in m_objects) if (o.Selected) { o.Selected = false; n++; } return n; }
        public IEnumerator<RhinoObject> GetEnumerator() => m_objects.Where(o => !o.Deleted).ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTable : IEnumerable<Layer>
    {
        readonly List<Layer> m_layers = new List<Layer>();
        internal LayerTable(RhinoDoc doc) { }
        public int Count => m_layers.Count;
        public Layer this[int index] => m_layers[index];
        /// <summary>
        /// Stays 0 here, the Default layer that the RhinoDoc constructor adds, since this stub
        /// offers no way to set it; RhinoCommon lets the current layer change.
        /// </summary>
        public int CurrentLayerIndex { get; private set; }
        public Layer CurrentLayer => m_layers.Count > CurrentLayerIndex ? m_layers[CurrentLayerIndex] : null;
        /// Adds the layer; -1 when a sibling of that name exists.
        public int Add(Layer layer)
        {
            if (layer == null || string.IsNullOrEmpty(layer.Name) || m_layers.Any(l => l.ParentLayerId == layer.ParentLayerId && string.Equals(l.Name, layer.Name, StringComparison.OrdinalIgnoreCase))) return -1;
            var parent = m_layers.FirstOrDefault(l => l.Id == layer.ParentLayerId);
            var copy = new Layer { Name = layer.Name, ParentLayerId = layer.ParentLayerId, Color = layer.Color, Index = m_layers.Count, FullPath = parent == null ? layer.Name : parent.FullPath + "::" + layer.Name };
            m_layers.Add(copy); return copy.Index;
        }
        public IEnumerator<Layer> GetEnumerator() => m_layers.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
    {
        readonly RhinoDoc m_doc; readonly List<InstanceDefinition> m_defs = new List<InstanceDefinition>();
        internal InstanceDefinitionTable(RhinoDoc doc) { m_doc = doc; }
        public int Count => m_defs.Count;
        public InstanceDefinition this[int index] => m_defs[index];
        /// A block of copies of the geometry, moved so that the base point is at the origin; -1 when the name is taken.
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            if (string.IsNullOrEmpty(name) || Find(name) != null) return -1;
            var def = new InstanceDefinition { Name = name, Description = description, Index = m_defs.Count };
            var atts = attributes?.ToList() ?? new List<ObjectAttributes>(); int i = 0;
            foreach (var g in geometry)
            {
                var copy = g.Duplicate(); copy.Translate(Point3d.Origin - basePoint);
                var att = (i < atts.Count ? atts[i] : null)?.Duplicate() ?? m_doc.CreateDefaultAttributes(); att.ObjectId = Guid.NewGuid(); i++;
                def.m_objects.Add(new RhinoObject(m_doc, copy, att));
            }
            m_defs.Add(def); return def.Index;
        }
        public InstanceDefinition Find(string instanceDefinitionName) => Find(instanceDefinitionName, true);
        public InstanceDefinition Find(string instanceDefinitionName, bool ignoreDeletedInstanceDefinitions) =>
            m_defs.FirstOrDefault(d => (!ignoreDeletedInstanceDefinitions || !d.IsDeleted) && string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase));
        internal InstanceDefinition FindIndex(int index) => index >= 0 && index < m_defs.Count ? m_defs[index] : null;
        public IEnumerator<InstanceDefinition> GetEnumerator() => m_defs.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Geometry
{
    internal sealed class PointGeometry : GeometryBase
    {
        internal PointGeometry(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override ObjectType ObjectType => ObjectType.Point;
        public override bool Transform(Transform xform) { Location = xform * Location; return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override GeometryBase Duplicate() => new PointGeometry(Location);
    }
}
