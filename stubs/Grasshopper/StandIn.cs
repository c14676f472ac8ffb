// Stand-in for Grasshopper's API (Rhino's visual programming host): namespaces the project imports that hold none of the members it calls.
namespace Grasshopper.Kernel.Parameters.Hints { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Special { internal static class NamespaceMarker { } }
namespace Grasshopper.GUI.Canvas.Interaction { internal static class NamespaceMarker { } }
