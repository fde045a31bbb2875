// The status of a centre of gravity, with the same values as the native AcPpDb3dCenterOfGravity.CenterOfGravityType.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    public enum CenterOfGravityType
    {
        Unknown = 0,
        Calculated = 1,
        UserDefined = 2,
    }
}
