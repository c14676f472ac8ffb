// Stand-in for Grasshopper's GH_IO archives (the host program's API): chunks and items kept in memory,
// written to and read from an XML file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GH_IO
{
    public interface GH_ISerializable
    {
        bool Write(Serialization.GH_IWriter writer);
        bool Read(Serialization.GH_IReader reader);
    }
}

namespace GH_IO.Types
{
    /// <summary>
    /// Only these five item types exist in this stub; the GH_IO enum in Grasshopper also covers
    /// many more, such as byte arrays, points and colours, which its writers and readers can store
    /// and this stub cannot.
    /// </summary>
    public enum GH_Types { gh_bool = 1, gh_int32 = 3, gh_double = 6, gh_string = 10, gh_guid = 13 }
}

namespace GH_IO.Serialization
{
    using GH_IO.Types;

    public interface GH_IChunk
    {
        string Name { get; }
        int Index { get; }
        int ItemCount { get; }
        int ChunkCount { get; }
    }

    public interface GH_IReader : GH_IChunk
    {
        List<GH_Item> Items { get; }
        List<GH_IChunk> Chunks { get; }
        bool ChunkExists(string name);
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
        bool ItemExists(string name);
        string GetString(string name);
        int GetInt32(string name);
        double GetDouble(string name);
        bool GetBoolean(string name);
        Guid GetGuid(string name);
        bool TryGetInt32(string name, ref int value);
        bool TryGetBoolean(string name, ref bool value);
    }

    public interface GH_IWriter : GH_IChunk
    {
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
        void SetString(string name, string value);
        void SetInt32(string name, int value);
        void SetDouble(string name, double value);
        void SetBoolean(string name, bool value);
        void SetGuid(string name, Guid value);
    }

    public sealed class GH_Item
    {
        private object m_value;
        internal GH_Item(string name, int index, GH_Types type, object value) { Name = name; Index = index; Type = type; m_value = value; }
        public string Name { get; }
        internal int Index { get; }
        internal GH_Types Type { get; }
        public string _string => m_value == null ? null : Convert.ToString(m_value, CultureInfo.InvariantCulture);
        public int _int32 => Type == GH_Types.gh_int32 ? (int)m_value : int.TryParse(_string, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0;
        internal double _double => Type == GH_Types.gh_double ? (double)m_value : Type == GH_Types.gh_int32 ? (int)m_value : double.TryParse(_string, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        internal bool _boolean => Type == GH_Types.gh_bool ? (bool)m_value : Type == GH_Types.gh_int32 ? (int)m_value != 0 : string.Equals(_string, "true", StringComparison.OrdinalIgnoreCase);
        internal Guid _guid => Type == GH_Types.gh_guid ? (Guid)m_value : Guid.TryParse(_string, out Guid g) ? g : Guid.Empty;
    }

    public class GH_Chunk : GH_IReader, GH_IWriter
    {
        private readonly List<GH_Item> m_items = new List<GH_Item>();
        private readonly List<GH_IChunk> m_chunks = new List<GH_IChunk>();

        internal GH_Chunk(string name, int index) { Name = name; Index = index; }
        public string Name { get; }
        public int Index { get; }
        public int ItemCount => m_items.Count;
        public int ChunkCount => m_chunks.Count;
        public List<GH_Item> Items => m_items;
        public List<GH_IChunk> Chunks => m_chunks;

        private static bool Match(string a, int ia, string b, int ib) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase) && ia == ib;
        private GH_Chunk Find(string name, int index) => m_chunks.Cast<GH_Chunk>().FirstOrDefault(c => Match(c.Name, c.Index, name, index));
        public bool ChunkExists(string name) => Find(name, -1) != null;
        public GH_IReader FindChunk(string name) => Find(name, -1);
        public GH_IReader FindChunk(string name, int index) => Find(name, index);
        public bool RemoveChunk(string name) => RemoveChunk(Find(name, -1));
        public bool RemoveChunk(GH_IChunk chunk) => chunk != null && m_chunks.Remove(chunk);

        private GH_Item FindItem(string name) => m_items.FirstOrDefault(i => Match(i.Name, i.Index, name, -1));
        public bool ItemExists(string name) => FindItem(name) != null;
        private GH_Item Need(string name) => FindItem(name) ?? throw new KeyNotFoundException("Item not found: " + name);
        public string GetString(string name) => Need(name)._string;
        public int GetInt32(string name) => Need(name)._int32;
        public double GetDouble(string name) => Need(name)._double;
        public bool GetBoolean(string name) => Need(name)._boolean;
        public Guid GetGuid(string name) => Need(name)._guid;
        public bool TryGetInt32(string name, ref int value) { var i = FindItem(name); if (i == null) return false; value = i._int32; return true; }
        public bool TryGetBoolean(string name, ref bool value) { var i = FindItem(name); if (i == null) return false; value = i._boolean; return true; }

        public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);
        public GH_IWriter CreateChunk(string name, int index)
        {
            var existing = Find(name, index);
            if (existing != null) m_chunks.Remove(existing);
            var c = new GH_Chunk(name, index);
            m_chunks.Add(c);
            return c;
        }
        private void Set(string name, GH_Types type, object value)
        {
            m_items.RemoveAll(i => Match(i.Name, i.Index, name, -1));
            m_items.Add(new GH_Item(name, -1, type, value));
        }
        public void SetString(string name, string value) => Set(name, GH_Types.gh_string, value);
        public void SetInt32(string name, int value) => Set(name, GH_Types.gh_int32, value);
        public void SetDouble(string name, double value) => Set(name, GH_Types.gh_double, value);
        public void SetBoolean(string name, bool value) => Set(name, GH_Types.gh_bool, value);
        public void SetGuid(string name, Guid value) => Set(name, GH_Types.gh_guid, value);

        internal XElement ToXml()
        {
            var x = new XElement("chunk", new XAttribute("name", Name));
            if (Index >= 0) x.Add(new XAttribute("index", Index));
            foreach (var i in m_items)
            {
                var xi = new XElement("item", new XAttribute("name", i.Name), new XAttribute("type", i.Type.ToString()), i._string ?? "");
                if (i.Index >= 0) xi.Add(new XAttribute("index", i.Index));
                if (i._string == null) xi.Add(new XAttribute("null", "true"));
                x.Add(xi);
            }
            foreach (GH_Chunk c in m_chunks) x.Add(c.ToXml());
            return x;
        }

        internal static GH_Chunk FromXml(XElement x)
        {
            var c = new GH_Chunk((string)x.Attribute("name"), (int?)x.Attribute("index") ?? -1);
            foreach (var xi in x.Elements("item"))
            {
                var type = (GH_Types)Enum.Parse(typeof(GH_Types), (string)xi.Attribute("type"));
                string s = (string)xi.Attribute("null") == "true" ? null : xi.Value;
                object v = s;
                switch (type)
                {
                    case GH_Types.gh_bool: v = bool.Parse(s); break;
                    case GH_Types.gh_int32: v = int.Parse(s, CultureInfo.InvariantCulture); break;
                    case GH_Types.gh_double: v = double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); break;
                    case GH_Types.gh_guid: v = Guid.Parse(s); break;
                }
                c.m_items.Add(new GH_Item((string)xi.Attribute("name"), (int?)xi.Attribute("index") ?? -1, type, v));
            }
            foreach (var xc in x.Elements("chunk")) c.m_chunks.Add(FromXml(xc));
            return c;
        }
    }

    public class GH_Archive
    {
        private GH_Chunk m_root = new GH_Chunk("Archive", -1);

        public GH_Chunk GetRootNode => m_root;

        public bool AppendObject(GH_ISerializable obj, string name) => obj.Write(m_root.CreateChunk(name));

        public bool ExtractObject(GH_ISerializable obj, string name)
        {
            var chunk = m_root.FindChunk(name);
            return chunk != null && obj.Read(chunk);
        }

        private string Serialize_Xml() => new XDocument(m_root.ToXml()).ToString();

        private bool Deserialize_Xml(string xml)
        {
            try { m_root = GH_Chunk.FromXml(XDocument.Parse(xml).Root); return true; }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Always writes the XML text built by Serialize_Xml, whatever the extension of
        /// destination; the GH_IO archive in Grasshopper can also write its binary format, the one
        /// used by .gh files.
        /// </summary>
        public bool WriteToFile(string destination, bool overwrite, bool createBackup)
        {
            if (File.Exists(destination))
            {
                if (!overwrite) return false;
                if (createBackup) File.Copy(destination, destination + ".bak", true);
            }
            File.WriteAllText(destination, Serialize_Xml());
            return true;
        }

        /// <summary>
        /// Only XML can be read back here, and a missing file or text that fails to parse gives
        /// false; GH_Archive in Grasshopper also reads binary .gh archives.
        /// </summary>
        public bool ReadFromFile(string source) => File.Exists(source) && Deserialize_Xml(File.ReadAllText(source));
    }
}
