// Native layer of the 3D plant objects, written in C#: the native half of Migrate3DUtils.
namespace Autodesk.ProcessPower.P3dMigrate
{
    using System;
    using Autodesk.ProcessPower.PnP3dObjects;

    public partial class Migrate3DUtils
    {
        /// <summary>
        /// Brings the plant objects of the drawing to the current plant data version; true when any needed it.
        /// </summary>
        private static unsafe bool Migrate3DDwg(AcDbDatabase* dwg)
        {
            bool migrated = false;
            foreach (IntPtr obj in PnP3dObjectsMgdUnsafeMethods.acppPnP3dPartsOf(dwg))
            {
                AcPpDb3dPart* part = (AcPpDb3dPart*)obj;
                if (part->m_version < PnP3dObjectsMgdUnsafeMethods.acppPnP3dCurrentVersion)
                {
                    part->m_version = PnP3dObjectsMgdUnsafeMethods.acppPnP3dCurrentVersion;
                    migrated = true;
                }
            }
            return migrated;
        }
    }
}
