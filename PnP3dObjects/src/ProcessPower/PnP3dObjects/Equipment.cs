/*
 * Wraps native equipment as a Part and reads the shared UnmanagedObject as the equipment type. It
 * adds only a disposal step with an empty body, which runs before the Part cleanup.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPpDb3dEquipment")]
    public class Equipment : Part
    {
        internal unsafe AcPpDb3dEquipment* GetImpObj()
        {
            return (AcPpDb3dEquipment*)this.UnmanagedObject.ToPointer();
        }

        protected internal Equipment(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        private void Equipment_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// base.Dispose(true) sits in finally, so Part's cleanup runs even if the class step
        /// throws; with disposing false only the base is called.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Equipment_Wrapper_Dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

}
