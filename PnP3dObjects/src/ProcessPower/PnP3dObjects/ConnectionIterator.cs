/*
 * Walks connections through a native iterator. Start, Next and Done each forward to the native
 * object and return its bool result, and SetStartPosition passes a Pair's native pointer to the
 * native start-position routine.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPp3dConnectionIterator")]
    public partial class ConnectionIterator : DisposableWrapper
    {
        internal unsafe AcPp3dConnectionIterator* GetImpObj()
        {
            return (AcPp3dConnectionIterator*)this.UnmanagedObject.ToPointer();
        }

        /// <summary>
        /// Private so the iterator can only be built around an existing native pointer.
        /// </summary>
        private ConnectionIterator()
        {
        }

        protected internal ConnectionIterator(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        /// <summary>
        /// Destroys the native iterator and then frees its memory, and skips both when the pointer
        /// is null.
        /// </summary>
        protected override unsafe void DeleteUnmanagedObject()
        {
            AcPp3dConnectionIterator* impObj = GetImpObj();
            if (impObj != null)
            {
                ConnectionIterator_Wrapper_Dtor(impObj);
                delete(impObj, 8UL);
            }
        }

        private void ConnectionIterator_Wrapper_Dispose()
        {
        }

        public unsafe bool Done()
        {
            return ConnectionIterator_Done(GetImpObj());
        }

        /// <summary>
        /// Same as Next(false): the validation flag is passed to the native call as false.
        /// </summary>
        public bool Next()
        {
            return this.Next(false);
        }

        public unsafe bool Next(bool bValidateConnection)
        {
            return ConnectionIterator_Next_bool(GetImpObj(), bValidateConnection);
        }

        public unsafe bool Start()
        {
            return ConnectionIterator_Start(GetImpObj());
        }

        public unsafe void SetStartPosition(Pair pair)
        {
            ConnectionIterator_SetStartPosition(GetImpObj(), pair.GetImpObj());
        }

        /// <summary>
        /// base.Dispose(true) is in finally, so the base cleanup happens even if the class step
        /// throws; the finalizer path calls only the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ConnectionIterator_Wrapper_Dispose();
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
