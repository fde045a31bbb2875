/*
 * Gives access to the native content manager. GetContentManager wraps the native instance in a new
 * managed wrapper on every call, and any failure becomes an UnregisteredContentAdapterException.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;


    [Wrapper("AcPp3dContentManager")]
    public partial class ContentManager : DisposableWrapper
    {
        protected internal ContentManager(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        /// <summary>
        /// Private so callers must go through GetContentManager or the pointer constructor.
        /// </summary>
        private ContentManager()
        {
        }

        internal unsafe AcPp3dContentManager* GetImpObj()
        {
            return (AcPp3dContentManager*)this.UnmanagedObject.ToPointer();
        }

        private void ContentManager_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// autoDelete is false, so disposing the returned wrapper does not ask it to delete the
        /// native manager. Any exception, from the native call or the constructor, is replaced by
        /// UnregisteredContentAdapterException, and the original is not kept as the inner
        /// exception.
        /// </summary>
        public static unsafe ContentManager GetContentManager()
        {
            ContentManager manager;
            try
            {
                manager = new ContentManager((System.IntPtr)ContentManager_Wrapper_GetContentManager(), false);
            }
            catch (System.Exception)
            {
                throw new UnregisteredContentAdapterException();
            }

            return manager;
        }

        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ContentManager_Wrapper_Dispose();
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
