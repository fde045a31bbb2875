// Native layer of the 3D plant objects, written in C#: the native half of CenterOfGravity.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    public partial class CenterOfGravity
    {
        /// <summary>
        /// Makes a centre of gravity of the given weight in a drawing; its status is Unknown until set.
        /// </summary>
        internal static unsafe AcPpDb3dCenterOfGravity* CenterOfGravity_Wrapper_Create(AcDbDatabase* database, double weight)
        {
            AcPpDb3dCenterOfGravity* centerOfGravity = PnP3dObjectsMgdUnsafeMethods.acppPnP3dPartCreate<AcPpDb3dCenterOfGravity>(database, PnP3dObjectsMgdUnsafeMethods.acppPnP3dCurrentVersion);
            centerOfGravity->m_weight = weight;
            return centerOfGravity;
        }

        private static unsafe AcPpDb3dCenterOfGravity.CenterOfGravityType CenterOfGravity_Status_Get(AcPpDb3dCenterOfGravity* centerOfGravity)
        {
            return centerOfGravity->m_status;
        }

        private static unsafe void CenterOfGravity_Status_Set(AcPpDb3dCenterOfGravity* centerOfGravity, AcPpDb3dCenterOfGravity.CenterOfGravityType status)
        {
            centerOfGravity->m_status = status;
        }

        private static unsafe double CenterOfGravity_Weight_Get(AcPpDb3dCenterOfGravity* centerOfGravity)
        {
            return centerOfGravity->m_weight;
        }
    }
}
