// Namespaces that files of the project manager import but whose types they do not use: each needs
// one declared type to exist. (Autodesk.ProcessPower.ApplicationServices is left out on purpose: it
// would hide the ApplicationServices alias of Project.SettingsAndItems.cs.)
namespace Autodesk.ProcessPower.PnPProject { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PlantProjectDatabase { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPDataLinks { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPDataObjects { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPProjectStandards { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPProjectManager { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.ProjectManager.Errors { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.ProjectManager.Base { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.ProjectManager.Objects { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.Utils { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.TransactionManager { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPWebServicesManager { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPUtilities { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPUserObjects { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPSchema { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPObjectManager { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnP3dConnectors { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.OEX { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.DataConnectStandard { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.Interop.SyncExt35 { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.Common.JobProcessor { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.DataLinks.ProjectPlants { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.DataObjects.Misc { internal static class NamespaceMarker { } }
namespace Autodesk.PnP.Settings { internal static class NamespaceMarker { } }
