// Stand-in for Grasshopper's API (Rhino's visual programming host): only what ZenviNia calls.
namespace Grasshopper { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Data { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Parameters { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Parameters.Hints { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Special { internal static class NamespaceMarker { } }
namespace Grasshopper.GUI { internal static class NamespaceMarker { } }
namespace GH_IO { internal static class NamespaceMarker { } }
namespace GH_IO.Serialization { internal static class NamespaceMarker { } }
namespace GH_IO.Types { internal static class NamespaceMarker { } }
