namespace Autodesk.ProcessPower.ProjectManager
{
    // The items a document server hands out and takes back. They only carry what the server
    // fills in; a server implementation derives from them to keep its own handles.

    /// <summary>An item (file or folder) of a document server.</summary>
    public class DocItem
    {
        public string Name { get; set; }
    }

    /// <summary>A file kept by a document server, in the version it was read at.</summary>
    public class DocFile : DocItem
    {
        public DocVersion Version { get; set; }
    }

    /// <summary>A folder of a document server; Path is its path on the server.</summary>
    public class DocFolder : DocItem
    {
        public string Path { get; set; }
    }

    /// <summary>One stored version of a server file; a cloaked version is hidden from this user.</summary>
    public class DocVersion
    {
        public bool IsCloaked { get; set; }
    }

    /// <summary>A project as a document server knows it; Id is its id on the server.</summary>
    public class DocProject
    {
        public string Id { get; set; }
    }

    /// <summary>The credentials and session of a sign-in to a document server.</summary>
    public class DocLogIn
    {
    }

    /// <summary>A label (a named snapshot) of a server project.</summary>
    public class DocLabel
    {
    }

    /// <summary>A revision scheme of a document server.</summary>
    public class DocRevDef
    {
    }

    /// <summary>A revision of a server file.</summary>
    public class DocRevision
    {
    }
}
