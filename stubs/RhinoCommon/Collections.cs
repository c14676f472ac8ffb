// Stand-in for Rhino.Collections (RhinoCommon, the host program's API): lists of points.
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Collections
{
    public class RhinoList<T> : List<T>
    {
        public T First => Count > 0 ? this[0] : default(T);
        public T Last => Count > 0 ? this[Count - 1] : default(T);
    }

    public class Point3dList : RhinoList<Point3d>
    {
        public Point3dList() { }
        public Point3dList(IEnumerable<Point3d> points) { AddRange(points); }
        public BoundingBox BoundingBox => new BoundingBox(this);
    }
}
