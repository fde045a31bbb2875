/*
 * Exposes a native center-of-gravity part as a Part with a read-write status and a read-only
 * weight. Each access goes straight to the native object through GetImpObj.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    [Wrapper("AcPpDb3dCenterOfGravity")]
    public partial class CenterOfGravity : Part
    {
        internal unsafe AcPpDb3dCenterOfGravity* GetImpObj()
        {
            return (AcPpDb3dCenterOfGravity*)this.UnmanagedObject.ToPointer();
        }

        protected internal CenterOfGravity(System.IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }

        /// <summary>
        /// Adds nothing to Part's deletion of the native object; it only calls the base.
        /// </summary>
        protected override void DeleteUnmanagedObject()
        {
            base.DeleteUnmanagedObject();
        }

        private void CenterOfGravity_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Both directions cast between the managed CenterOfGravityType and the native nested enum,
        /// so the numeric value carries over unchanged and the two enums must keep matching values.
        /// </summary>
        public virtual unsafe CenterOfGravityType Status
        {
            get
            {
                return (CenterOfGravityType)CenterOfGravity_Status_Get(GetImpObj());
            }

            set
            {
                CenterOfGravity_Status_Set(GetImpObj(), (AcPpDb3dCenterOfGravity.CenterOfGravityType)value);
            }
        }

        public unsafe double Weight
        {
            get
            {
                return CenterOfGravity_Weight_Get(GetImpObj());
            }
        }

        /// <summary>
        /// base.Dispose(true) is in finally so Part's cleanup still runs if the class's own
        /// disposal step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    CenterOfGravity_Wrapper_Dispose();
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
