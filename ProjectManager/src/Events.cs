/*
 * Event-argument types for document work: progress of a transfer with its direction and file name,
 * a failed sign-in with a reason code, URL and cause, and a file transfer with its direction and
 * size. The sign-in arguments expose setters, so a handler can change the URL, reason or name and
 * set Fixed, and whoever raised the event reads the same object afterwards. The progress arguments
 * are read-only once built.
 */
using System;
using Autodesk.ProcessPower.PnPProjectManager;

namespace Autodesk.ProcessPower.ProjectManager
{
    public enum DocumentActivityType
    {
        DownLoad,
        UpLoad
    }
    /// <summary>
    /// Pnp document in the back end has notify the ui there is a document 
    /// activity progress, (checkout, download). 
    /// Ui side should use the information to give progress indicator of the activity.
    /// </summary>
    public class NotifyDocumentActivityProgressEventArgs : EventArgs
    {
        private DocumentActivityType m_type;
        private string m_fileName = String.Empty;

        /// <summary>
        /// The parameterless form leaves the type at DownLoad, the enum's default value, and the
        /// name empty.
        /// </summary>
        public NotifyDocumentActivityProgressEventArgs()
        {

        }

        public NotifyDocumentActivityProgressEventArgs(DocumentActivityType type, string fileName)
        {
            m_type = type;
            m_fileName = fileName;
        }

        public string DocumentName
        {
            get { return m_fileName; }
        }

        public DocumentActivityType ActivityType
        { 
            get {return m_type;}
        }
    }

    public class UnableToSignInEventArgs : EventArgs
    {
        private string m_url;
        private int m_reason;
        /// <summary>
        /// Starts false; only the Fixed setter changes it.
        /// </summary>
        private bool m_fixed;
        private Exception m_ex;
        /// <summary>
        /// Starts empty and is not taken by the constructor; only the Name setter changes it.
        /// </summary>
        private string m_pname = String.Empty;

        /// <summary>
        /// Document server
        /// </summary>
        public const int DOCSERVER = 1;

        public UnableToSignInEventArgs(int reason, string url, Exception ex)
        {
            m_reason       = reason;
            m_url           = url;
            m_ex            = ex;
        }
        public string Url
        {
            get { return m_url; }
            set { m_url = value; }
        }
        public int Reason
        {
            get { return m_reason; }
            set { m_reason = value; }
        }
        public bool Fixed
        {
            get { return m_fixed; }
            set { m_fixed = value; }
        }
        public Exception Exception
        {
            get { return m_ex; }
        }
        public string Name 
        {
            get { return m_pname; }
            set { m_pname = value; }
        }
    }

    public class FileTransferEventArgs : EventArgs
    {
        public bool Upload { get; set; }

        public long FileSize { get; set; }

        public FileTransferEventArgs(bool bUpload, long fileSize)
        {
            Upload = bUpload;
            FileSize = fileSize;
        }
    }
}
