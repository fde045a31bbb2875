/*
 * Turns a native object id pointer into an AutoCAD ObjectId by copying the 64-bit value it points
 * to, so the pointer must be non-null; the other two classes declare no members.
 */
namespace Autodesk.ProcessPower.AcPp3dObjectsUtils
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.DatabaseServices;


    public class Runtime
    {
        public static unsafe ObjectId AcDbObjectIdToObjectId(AcDbObjectId* objId)
        {
            return new ObjectId((System.IntPtr)(*(long*)objId));
        }
    }

    public class ProjectUnits
    {
    }

    public class CenterOfGravityUtils
    {
    }


}
