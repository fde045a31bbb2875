// Native layer of the 3D plant objects, written in C#: the native half of SpecPart.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    public partial class SpecPart
    {
        /// <summary>
        /// Copies the size properties of src into the part's size spec.
        /// </summary>
        private static unsafe void SpecPart_mPartSizeSpec_Set(AcPp3dSpecPart* part, AcPp3dPartSizeProperties* src)
        {
            PnP3dObjectsMgdUnsafeMethods.acppPnP3dPartSizePropertiesAssign(&part->mPartSizeSpec, src);
        }
    }
}
