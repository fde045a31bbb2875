/*
 * Wraps a native connection manager, reading its UnmanagedObject as a native connection-manager
 * pointer, and has no members beyond construction and disposal.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPp3dConnectionManager")]
    public class ConnectionManager : DisposableWrapper
    {
        internal unsafe AcPpDb3dConnectionManager* GetImpObj()
        {
            return (AcPpDb3dConnectionManager*)this.UnmanagedObject.ToPointer();
        }

        protected internal ConnectionManager(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        private void ConnectionManager_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Disposing runs the class's own step and then, in finally, base.Dispose(true), so the
        /// base still finishes its cleanup if that step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ConnectionManager_Wrapper_Dispose();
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
