// Missing type of the 3D plant objects: the status of a centre of gravity. The files give no member names; these
// are chosen, with the same values as the native AcPpDb3dCenterOfGravity.CenterOfGravityType.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    public enum CenterOfGravityType
    {
        Unknown = 0,
        Calculated = 1,
        UserDefined = 2,
    }
}
