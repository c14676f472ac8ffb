// Stand-in for Rhino.Collections (RhinoCommon); FaceFrame.cs imports the namespace.
namespace Rhino.Collections { internal static class NamespaceMarker { } }
