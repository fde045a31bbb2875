/*
 * Wraps a native connection object. The pair and port setters hand a wrapper's native pointer to
 * the native object, while the getters turn native ids and flags into managed values. Clear
 * forwards to the native clear routine, and the native object is destroyed and freed only in
 * DeleteUnmanagedObject.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPp3dConnection")]
    public partial class Connection : DisposableWrapper
    {
        internal unsafe AcPp3dConnection* GetImpObj()
        {
            return (AcPp3dConnection*)this.UnmanagedObject.ToPointer();
        }

        protected internal Connection(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        /// <summary>
        /// Runs the native destructor before freeing the memory, since freeing first would leave
        /// the destructor working on released storage; a wrapper holding a null pointer skips both
        /// steps.
        /// </summary>
        protected override unsafe void DeleteUnmanagedObject()
        {
            AcPp3dConnection* impObj = GetImpObj();
            if (impObj != null)
            {
                Connection_Wrapper_Dtor(impObj);
                delete(impObj, 8UL);
            }
        }

        private void Connection_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Write-only: value's native pointer is passed on, so value must be non-null, and the same
        /// holds for Pair2, Port1 and Port2.
        /// </summary>
        public unsafe Pair Pair1
        {
            set
            {
                Connection_mPair1_Set(GetImpObj(), value.GetImpObj());
            }
        }

        public unsafe Pair Pair2
        {
            set
            {
                Connection_mPair2_Set(GetImpObj(), value.GetImpObj());
            }
        }

        /// <summary>
        /// The native call yields an object id pointer, which Runtime.AcDbObjectIdToObjectId copies
        /// into a managed ObjectId; ObjectId2 works the same way.
        /// </summary>
        public unsafe ObjectId ObjectId1
        {
            get
            {
                return Autodesk.ProcessPower.AcPp3dObjectsUtils.Runtime.AcDbObjectIdToObjectId(Connection_ObjectId1_Get(GetImpObj()));
            }
        }

        public unsafe ObjectId ObjectId2
        {
            get
            {
                return Autodesk.ProcessPower.AcPp3dObjectsUtils.Runtime.AcDbObjectIdToObjectId(Connection_ObjectId2_Get(GetImpObj()));
            }
        }

        public unsafe  Port Port1
        {
            set
            {
                Connection_mPort1_Set(GetImpObj(), value.GetImpObj());
            }
        }

        public unsafe Port Port2
        {
            set
            {
                Connection_mPort2_Set(GetImpObj(), value.GetImpObj());
            }
        }

        public unsafe bool IsExternal
        {
            get
            {
                return Connection_IsExternal_Get(GetImpObj());
            }
        }

        public unsafe bool IsDrawingOnly
        {
            get
            {
                return Connection_IsDrawingOnly_Get(GetImpObj());
            }
        }

        public unsafe void Clear()
        {
            Connection_Clear(GetImpObj());
        }

        /// <summary>
        /// The try/finally makes base.Dispose(true) run even if the class-specific disposal step
        /// fails.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Connection_Wrapper_Dispose();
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
