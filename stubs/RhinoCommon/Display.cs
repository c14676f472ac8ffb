// Stand-in for RhinoCommon's display pipeline (the host program's API): there are no viewports, so draw calls draw nothing.
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum PointStyle { Simple = 0, ControlPoint = 1, ActivePoint = 2, X = 3, RoundSimple = 4 }

    public class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
        public Color Diffuse { get; set; } = Color.White;
    }

    public class DisplayPipeline
    {
        /// <summary>
        /// Fixed at false in this stub, while RhinoCommon reports whether the pipeline can draw
        /// shaded geometry.
        /// </summary>
        public bool SupportsShading => false;
        public void DrawLine(Line line, Color color) { }
        public void DrawLine(Line line, Color color, int thickness) { }
        public void DrawCircle(Circle circle, Color color) { }
        public void DrawCircle(Circle circle, Color color, int thickness) { }
        public void DrawCurve(Curve curve, Color color) { }
        public void DrawCurve(Curve curve, Color color, int thickness) { }
        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) { }
        public void DrawPoint(Point3d point, Color color) { }
        public void DrawBrepShaded(Brep brep, DisplayMaterial material) { }
        public void DrawBrepWires(Brep brep, Color color) { }
        public void DrawBrepWires(Brep brep, Color color, int wireDensity) { }
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
        public void DrawMeshWires(Mesh mesh, Color color) { }
        public void DrawMeshWires(Mesh mesh, Color color, int thickness) { }
    }
}
