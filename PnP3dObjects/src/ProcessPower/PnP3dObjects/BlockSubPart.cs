/*
 * Wraps a native block sub-part as a SubPart and reads the shared native pointer as the block
 * type. Its only addition is a disposal step, which runs before the SubPart cleanup.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPpDb3dBlockSubPart")]
    public class BlockSubPart : SubPart
    {
        internal unsafe AcPpDb3dBlockSubPart* GetImpObj()
        {
            return (AcPpDb3dBlockSubPart*)this.UnmanagedObject.ToPointer();
        }

        protected internal BlockSubPart(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        private void BlockSubPart_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// When disposing, the class's own step runs first and base.Dispose(true) sits in finally,
        /// so SubPart's cleanup runs even if that step throws; the finalizer path goes straight to
        /// the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    BlockSubPart_Wrapper_Dispose();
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
