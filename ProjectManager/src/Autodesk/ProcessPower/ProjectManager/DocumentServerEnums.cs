namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>What a signed-in user may do on a document server (DocumentServer.HasPermissionTo).</summary>
    public enum AccessPermission
    {
    }

    /// <summary>Optional abilities of a document server (DocumentServer.SupportCapability).</summary>
    public enum Capabilities
    {
    }

    /// <summary>Who has a server project checked out.</summary>
    public enum CheckOutByStatus
    {
        CheckedOutByMe = 1
    }
}
