// Stand-in for Grasshopper's data trees (the host program's API): paths and branches of goo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>
    /// Stores a data tree as two parallel lists, paths and branches, which EnsurePath keeps in step
    /// by adding a copy of each new path together with its empty branch; lookups match paths by
    /// their index sequence through GH_Path.Equals.
    /// </summary>
    public sealed class GH_Path
    {
        private int[] m_indices;
        public GH_Path() { m_indices = new int[] { 0 }; }
        public GH_Path(params int[] indices) { m_indices = indices == null || indices.Length == 0 ? new int[] { 0 } : (int[])indices.Clone(); }
        public GH_Path(GH_Path other) { m_indices = (int[])other.m_indices.Clone(); }

        public int[] Indices => m_indices;
        /// <summary>
        /// This is internal here, so code outside this assembly cannot call it, whereas
        /// Grasshopper's own GH_Path.AppendElement is public.
        /// </summary>
        internal GH_Path AppendElement(int index) => new GH_Path(m_indices.Concat(new[] { index }).ToArray());

        /// <summary>Parses "{0;1;2}" (braces optional).</summary>
        public bool FromString(string path)
        {
            if (path == null) return false;
            var parts = path.Trim().Trim('{', '}').Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            var list = new List<int>();
            foreach (var p in parts)
            {
                if (!int.TryParse(p.Trim(), out int i)) return false;
                list.Add(i);
            }
            if (list.Count == 0) return false;
            m_indices = list.ToArray();
            return true;
        }

        public override string ToString() => "{" + string.Join(";", m_indices) + "}";
        public override bool Equals(object obj) => obj is GH_Path p && p.m_indices.SequenceEqual(m_indices);
        public override int GetHashCode() => m_indices.Aggregate(17, (h, i) => h * 31 + i);
    }

    public interface IGH_Structure
    {
        int DataCount { get; }
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly List<GH_Path> m_paths = new List<GH_Path>();
        private readonly List<List<T>> m_branches = new List<List<T>>();

        public GH_Structure() { }

        public IList<GH_Path> Paths => m_paths.AsReadOnly();
        public IList<List<T>> Branches => m_branches.AsReadOnly();
        public int PathCount => m_paths.Count;
        public int DataCount => m_branches.Sum(b => b.Count);

        public List<T> EnsurePath(GH_Path path)
        {
            int i = m_paths.IndexOf(path);
            if (i >= 0) return m_branches[i];
            var branch = new List<T>();
            m_paths.Add(new GH_Path(path));
            m_branches.Add(branch);
            return branch;
        }

        public List<T> get_Branch(GH_Path path) { int i = m_paths.IndexOf(path); return i < 0 ? null : m_branches[i]; }
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

        public void Append(T data) => Append(data, m_paths.Count > 0 ? m_paths[m_paths.Count - 1] : new GH_Path(0));
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data ?? Enumerable.Empty<T>());

        public void Clear() { m_paths.Clear(); m_branches.Clear(); }

        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => m_branches.SelectMany(b => b).Where(x => !skipNulls || x != null).Cast<IGH_Goo>();
        internal List<T> Flatten() => m_branches.SelectMany(b => b).ToList();
    }
}
