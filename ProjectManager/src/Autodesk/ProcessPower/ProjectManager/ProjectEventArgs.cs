using System;
using System.Collections.Generic;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>An error met by a project part (Project is null for the plant project itself).</summary>
    public class ProjectErrorOccurredEventArgs : EventArgs
    {
        public ProjectErrorOccurredEventArgs(Project prj, string message, Exception e)
        {
            Project = prj;
            Message = message;
            Exception = e;
        }

        /// <summary>An error reported by the part's DataLinksManager.</summary>
        public ProjectErrorOccurredEventArgs(Project prj, ErrorOccurredEventArgs e)
            : this(prj, e.Message, e.Error)
        {
        }

        public Project Project { get; private set; }
        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }

    /// <summary>A drawing is about to be added to a project part.</summary>
    public class DrawingBeginAddEventArgs : EventArgs
    {
        public DrawingBeginAddEventArgs(Project prj, string dwgname)
        {
            Project = prj;
            DrawingName = dwgname;
        }

        public Project Project { get; private set; }
        public string DrawingName { get; private set; }
    }

    /// <summary>Adding a drawing to a project part has ended, successfully or not.</summary>
    public class DrawingEndAddEventArgs : EventArgs
    {
        public DrawingEndAddEventArgs(Project prj, string dwgname, bool bSuccess)
        {
            Project = prj;
            DrawingName = dwgname;
            Success = bSuccess;
        }

        public Project Project { get; private set; }
        public string DrawingName { get; private set; }
        public bool Success { get; private set; }
    }

    public delegate void DocFileDownloadingEventHandler(object sender, DocFileDownloadingEventArgs args);

    /// <summary>
    /// A project file (with the related files it needs) is about to be downloaded from the
    /// document server; a handler may cancel the download.
    /// </summary>
    public class DocFileDownloadingEventArgs : EventArgs
    {
        public DocFileDownloadingEventArgs(PnPProjectFile file, DocFile docFile, string localPath, List<RelatedCheckOutFile> related)
        {
            File = file;
            DocFile = docFile;
            LocalPath = localPath;
            RelatedFiles = related;
        }

        public PnPProjectFile File { get; private set; }
        public DocFile DocFile { get; private set; }
        public string LocalPath { get; private set; }
        public List<RelatedCheckOutFile> RelatedFiles { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>Passed to the Show/HideDownloadProgress events around a download.</summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs()
        {
        }
    }
}
