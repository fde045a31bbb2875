using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ProcessPower.PnP3dObjects;

namespace Tests.PnP3dObjects
{
    /// <summary>
    /// Makes native plant objects and wraps them as the host does: through DisposableWrapper.Create with the
    /// class that [Wrapper] names for the native class.
    /// </summary>
    internal static unsafe class NativeObjects
    {
        internal static T Wrap<T>(string nativeClass, void* native, bool autoDelete) where T : DisposableWrapper
        {
            Type type = typeof(Port).Assembly.GetTypes().Single(t => t.GetCustomAttributes(typeof(WrapperAttribute), false)
                .Cast<WrapperAttribute>().Any(a => a.UnmanagedClassName == nativeClass));
            return (T)DisposableWrapper.Create(type, (IntPtr)native, autoDelete);
        }

        internal static Port NewPort(string name, string endType)
        {
            return Wrap<Port>("AcPp3dPort", PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortCreate(name, endType), true);
        }

        internal static Pair NewPair(long objectId, string portName)
        {
            var pair = Wrap<Pair>("AcPp3dPair", Pair.Pair_Wrapper_Create(objectId, false, false), true);
            using (Port port = NewPort(portName, "FL"))
                pair.Port = port;
            return pair;
        }

        /// <summary>
        /// A pipe in the drawing; gives its object id.
        /// </summary>
        internal static long NewPipe(Database db, int version = PnP3dObjectsMgdUnsafeMethods.acppPnP3dCurrentVersion)
        {
            return (long)PnP3dObjectsMgdUnsafeMethods.acppPnP3dPartCreate<AcPpDb3dPipe>((AcDbDatabase*)db.UnmanagedObject, version);
        }

        internal static AcDbDatabase* Native(Database db)
        {
            return (AcDbDatabase*)db.UnmanagedObject;
        }
    }
}
