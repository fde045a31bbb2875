/*
 * Wraps one native pair. ObjectId converts the native id into an AutoCAD ObjectId, and Port is
 * write-only, passing a Port wrapper's native pointer on. The two flags read native state, and
 * Clear forwards to the native clear routine. Connection and ConnectionIterator accept Pair
 * wrappers and take their native pointer through GetImpObj.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPp3dPair")]
    public partial class Pair : DisposableWrapper
    {
        internal unsafe AcPp3dPair* GetImpObj()
        {
            return (AcPp3dPair*)this.UnmanagedObject.ToPointer();
        }

        protected internal Pair(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        /// <summary>
        /// Destroys the native pair before freeing its memory, and skips both when the pointer is
        /// null.
        /// </summary>
        protected override unsafe void DeleteUnmanagedObject()
        {
            AcPp3dPair* impObj = GetImpObj();
            if (impObj != null)
            {
                Pair_Wrapper_Dtor(impObj);
                delete(impObj, 8UL);
            }
        }

        private void Pair_Wrapper_Dispose()
        {
        }

        public unsafe ObjectId ObjectId
        {
            get
            {
                return Autodesk.ProcessPower.AcPp3dObjectsUtils.Runtime.AcDbObjectIdToObjectId(Pair_ObjectId_Get(GetImpObj()));
            }
        }

        /// <summary>
        /// value must be non-null, because its GetImpObj is called before the native setter runs.
        /// </summary>
        public unsafe Port Port
        {
            set
            {
                Pair_mPort_Set(GetImpObj(), value.GetImpObj());
            }
        }

        public unsafe bool IsUnresolved
        {
            get
            {
                return Pair_IsUnresolved_Get(GetImpObj());
            }
        }

        public unsafe bool IsDrawingOnly
        {
            get
            {
                return Pair_IsDrawingOnly_Get(GetImpObj());
            }
        }

        public unsafe void Clear()
        {
            Pair_Clear(GetImpObj());
        }

        /// <summary>
        /// base.Dispose(true) is placed in finally so the base cleanup still runs after a throwing
        /// class step.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Pair_Wrapper_Dispose();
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
