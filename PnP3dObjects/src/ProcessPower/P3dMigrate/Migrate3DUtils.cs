/*
 * Lets managed callers pass an AutoCAD Database to the native migration routine by handing over
 * its unmanaged pointer, so dwg must be non-null; the result comes back as a one-byte bool.
 */
namespace Autodesk.ProcessPower.P3dMigrate
{
    using System.Runtime.InteropServices;
    using System.Runtime.ExceptionServices;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.DatabaseServices;

    public partial class Migrate3DUtils
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool Migrate3DDwg(Database dwg)
        {
            return Migrate3DDwg((AcDbDatabase*)dwg.UnmanagedObject.ToPointer());
        }
    }
}
