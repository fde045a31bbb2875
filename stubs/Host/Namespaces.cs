// Stand-in: namespaces of the CAD host that the libraries import but whose types they do not use.
namespace Autodesk.AutoCAD.Geometry { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.Colors { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.PlottingServices { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.Windows { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.DatabaseServices.Filters { internal static class NamespaceMarker { } }
