/*
 * Wraps a native non-spec port as a SpecPort subclass. It reads the shared native pointer as the
 * non-spec port type and adds only a disposal step.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPp3dNonSpecPort")]
    public class NonSpecPort : SpecPort
    {
        internal unsafe AcPp3dNonSpecPort* GetImpObj()
        {
            return (AcPp3dNonSpecPort*)this.UnmanagedObject.ToPointer();
        }

        protected internal NonSpecPort(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        private void NonSpecPort_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Class step first, then base.Dispose(true) in finally so SpecPort's cleanup still runs on
        /// a throw; the finalizer path skips the class step and calls only the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    NonSpecPort_Wrapper_Dispose();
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
