// Stand-in: namespaces of the CAD host that the libraries import but whose types they do not use.
namespace Autodesk.AutoCAD.Geometry { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.EditorInput { internal static class NamespaceMarker { } }
