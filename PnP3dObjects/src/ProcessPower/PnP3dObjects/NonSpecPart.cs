/*
 * Wraps a native non-spec part on top of PartSizeProperties and reads the shared native pointer as
 * the non-spec part type; it adds only a disposal step.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPp3dNonSpecPart")]
    public class NonSpecPart : PartSizeProperties
    {
        internal unsafe AcPp3dNonSpecPart* GetImpObj()
        {
            return (AcPp3dNonSpecPart*)this.UnmanagedObject.ToPointer();
        }

        protected internal NonSpecPart(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        private void NonSpecPart_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// The finally block makes base.Dispose(true) run even when the class-specific step throws;
        /// with disposing false the call goes directly to the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    NonSpecPart_Wrapper_Dispose();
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
