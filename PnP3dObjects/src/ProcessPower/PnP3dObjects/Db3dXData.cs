/*
 * Wraps the native AcPpDb3dXData object. Open(id) is shorthand for opening in read mode, and
 * DeleteUnmanagedObject destroys and frees the native object.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPpDb3dXData")]
    public partial class Db3dXData : DisposableWrapper
    {
        internal unsafe AcPpDb3dXData* GetImpObj()
        {
            return (AcPpDb3dXData*)this.UnmanagedObject.ToPointer();
        }

        protected internal Db3dXData(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        /// <summary>
        /// The native destructor runs before delete frees the memory; a null pointer skips both.
        /// </summary>
        protected override unsafe void DeleteUnmanagedObject()
        {
            AcPpDb3dXData* impObj = GetImpObj();
            if (impObj != null)
            {
                Db3dXData_Wrapper_Dtor(impObj);
                delete(impObj, 88UL);
            }
        }

        private void Db3dXData_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Delegates to Open(id, OpenMode.ForRead) and returns its bool, so a caller that needs
        /// another mode must use the two-argument form.
        /// </summary>
        public bool Open(ObjectId id)
        {
            return this.Open(id, OpenMode.ForRead);
        }

        /// <summary>
        /// Keeps base.Dispose(true) in finally so the base cleanup runs if the class step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Db3dXData_Wrapper_Dispose();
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
