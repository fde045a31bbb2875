/*
 * Wraps a native nozzle sub-part as a BlockSubPart. Its GetImpObj reads the same UnmanagedObject
 * as the nozzle type and hides the block-level GetImpObj for callers holding a NozzleSubPart.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPpDb3dNozzleSubPart")]
    public class NozzleSubPart : BlockSubPart
    {
        internal unsafe AcPpDb3dNozzleSubPart* GetImpObj()
        {
            return (AcPpDb3dNozzleSubPart*)this.UnmanagedObject.ToPointer();
        }

        protected internal NozzleSubPart(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        private void NozzleSubPart_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Disposal runs the nozzle step, then the block step, then SubPart, and each base is
        /// reached through finally, so a throwing step does not skip the layers below it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    NozzleSubPart_Wrapper_Dispose();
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
