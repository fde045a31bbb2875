/*
 * Wraps a native spec part on PartSizeProperties. It adds AssignFrom, which hands another
 * PartSizeProperties object's native pointer to this part's native part-size setter.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.GraphicsInterface;
    using Autodesk.AutoCAD.EditorInput;


    [Wrapper("AcPp3dSpecPart")]
    public partial class SpecPart : PartSizeProperties
    {
        internal unsafe AcPp3dSpecPart* GetImpObj()
        {
            return (AcPp3dSpecPart*)this.UnmanagedObject.ToPointer();
        }

        protected internal SpecPart(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        private void SpecPart_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// src must be non-null, since its GetImpObj is called before the native setter; the value
        /// set comes from src's native object, reached through PartSizeProperties.GetImpObj.
        /// </summary>
        public unsafe void AssignFrom(PartSizeProperties src)
        {
            SpecPart_mPartSizeSpec_Set(GetImpObj(), src.GetImpObj());
        }

        /// <summary>
        /// base.Dispose(true) is in finally, so the PartSizeProperties cleanup runs even if the
        /// class step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    SpecPart_Wrapper_Dispose();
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
