using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// Point snapping: keyed points are kept in cubic cells as wide as the tolerance, so a lookup
    /// only searches the cell of the point and its neighbours.
    /// </summary>
    public class NodeOctree
    {
        private readonly double mTolerance;
        private readonly Dictionary<(long, long, long), List<TreeNode<int, PointLocation>>> mCells = new Dictionary<(long, long, long), List<TreeNode<int, PointLocation>>>();

        public NodeOctree(double tol)
        {
            mTolerance = tol > 0 ? tol : RhinoMath.ZeroTolerance;
        }
        private (long, long, long) cellOf(Point3d pt)
        {
            return ((long)Math.Floor(pt.X / mTolerance), (long)Math.Floor(pt.Y / mTolerance), (long)Math.Floor(pt.Z / mTolerance));
        }
        /// <summary>
        /// The stored point nearest to pt within the tolerance, or null.
        /// </summary>
        public TreeNode<int, PointLocation> getTreeNode(Point3d pt)
        {
            if (!pt.IsValid)
                return null;
            var c = cellOf(pt);
            TreeNode<int, PointLocation> best = null;
            double bestDist = mTolerance;
            for (long i = c.Item1 - 1; i <= c.Item1 + 1; i++)
                for (long j = c.Item2 - 1; j <= c.Item2 + 1; j++)
                    for (long k = c.Item3 - 1; k <= c.Item3 + 1; k++)
                    {
                        if (!mCells.TryGetValue((i, j, k), out var nodes))
                            continue;
                        foreach (var node in nodes)
                        {
                            double d = node.Value.Location.DistanceTo(pt);
                            if (d <= bestDist)
                            {
                                bestDist = d;
                                best = node;
                            }
                        }
                    }
            return best;
        }
        /// <summary>
        /// Stores pt under key.
        /// </summary>
        public void addToTree(int key, Point3d pt)
        {
            if (!pt.IsValid)
                return;
            var c = cellOf(pt);
            if (!mCells.TryGetValue(c, out var nodes))
                mCells[c] = nodes = new List<TreeNode<int, PointLocation>>();
            nodes.Add(new TreeNode<int, PointLocation>(key, new PointLocation(pt)));
        }
    }

    /// <summary>
    /// A key with its value.
    /// </summary>
    public class TreeNode<K, V>
    {
        public K Key { get; }
        public V Value { get; }
        public TreeNode(K key, V value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// A stored point.
    /// </summary>
    public class PointLocation
    {
        public Point3d Location { get; }
        public PointLocation(Point3d location)
        {
            Location = location;
        }
    }
}
