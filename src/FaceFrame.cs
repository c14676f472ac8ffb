/*
 * Holds a Rhino mesh face together with a plane; the constructor sets both, and both fields stay
 * writable afterwards.
 */
using Rhino.Collections;

internal class FaceFrame {
    internal Rhino.Geometry.MeshFace Face = Rhino.Geometry.MeshFace.Unset;
    internal Rhino.Geometry.Plane Plane = Rhino.Geometry.Plane.Unset;
    internal FaceFrame(Rhino.Geometry.MeshFace face, Rhino.Geometry.Plane plane) {
        Face = face;
        Plane = plane;
    }
}
