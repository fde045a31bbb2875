// Native layer of the 3D plant objects, written in C#: the native half of Db3dXData, and its managed
// Open(ObjectId, OpenMode). Plant XData is the plant data of one plant object of a drawing.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System;
    using Autodesk.AutoCAD.DatabaseServices;

    public partial class Db3dXData
    {
        /// <summary>
        /// Opens the plant XData of the object in the given mode; false when the object is not a plant object.
        /// </summary>
        public unsafe bool Open(ObjectId id, OpenMode mode)
        {
            return Db3dXData_Open(GetImpObj(), id.OldIdPtr.ToInt64(), (int)mode);
        }

        private static unsafe bool Db3dXData_Open(AcPpDb3dXData* xdata, long id, int mode)
        {
            Db3dXData_Wrapper_Dtor(xdata);
            AcPpDb3dPart* part = PnP3dObjectsMgdUnsafeMethods.acppPnP3dPartFromId(id);
            if (part == null)
                return false;
            xdata->m_objectId = part->m_objectId;
            xdata->m_openMode = mode;
            xdata->m_isOpen = true;
            return true;
        }

        /// <summary>
        /// Closes what is open; the XData owns nothing else.
        /// </summary>
        private static unsafe void Db3dXData_Wrapper_Dtor(AcPpDb3dXData* xdata)
        {
            *xdata = default(AcPpDb3dXData);
        }

        private static unsafe void delete(void* p, ulong size)
        {
            NativeMethods.delete(p, size);
        }
    }
}
