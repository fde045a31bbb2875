namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>What a signed-in user may do on a document server (DocumentServer.HasPermissionTo).</summary>
    public enum AccessPermission
    {
        Read = 0,
        Write = 1,
        Administer = 2
    }

    /// <summary>Optional abilities of a document server (DocumentServer.SupportCapability).</summary>
    public enum Capabilities
    {
        CheckOut = 0,
        Revisions = 1,
        Labels = 2
    }

    /// <summary>Who has a server project checked out.</summary>
    public enum CheckOutByStatus
    {
        NotCheckedOut = 0,
        CheckedOutByMe = 1,
        CheckedOutByOther = 2
    }
}
