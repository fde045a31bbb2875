/*
 * Groups file records into three lists, kept apart by which Add method was used. Each ChangedFile
 * pairs a server folder and file with a local directory and local path, and carries a Resolve
 * flag. ChangedFiles hands its lists back directly rather than as copies, so anything a caller
 * adds through a list property lands in the same collection the Add methods fill.
 */
using System.Collections.Generic;

namespace Autodesk.ProcessPower.ProjectManager
{
    public class ChangedFile
    {
        private DocFolder m_folder;
        private DocFile m_doc;
        private string m_localdir;
        private string m_locfile;
        /// <summary>
        /// Set to true by the constructor; afterwards only the Resolve setter changes it.
        /// </summary>
        private bool m_bResolve;
        public ChangedFile(DocFolder folder, DocFile dfile, string localdir, string localFile)
        {
            m_folder    = folder;
            m_doc       = dfile;
            m_localdir  = localdir;
            m_locfile   = localFile;
            m_bResolve  = true;
        }

        public DocFolder Folder
        {
            get { return m_folder; }
        }

        public DocFile File
        {
            get { return m_doc; }
        }

        public string LocalDir
        {
            get { return m_localdir; }
        }

        public string LocalPath
        {
            get { return m_locfile; }
        }

        public bool Resolve
        {
            get { return m_bResolve; }
            set { m_bResolve = value; }
        }
    }

    public class ChangedFiles
    {
        private List<ChangedFile> m_new;
        private List<ChangedFile> m_upd;
        private List<ChangedFile> m_rmv;

        public ChangedFiles()
        {
            m_new   = new List<ChangedFile>();
            m_upd   = new List<ChangedFile>();
            m_rmv   = new List<ChangedFile>();
        }

        /// <summary>
        /// Returns the live m_new list, the one AddNoServerFile appends to, so edits made by the
        /// caller show up here.
        /// </summary>
        public List<ChangedFile> NoServerFiles
        {
            get { return m_new; }
        }

        /// <summary>
        /// Backed by m_rmv, which only AddNoLocalFile appends to.
        /// </summary>
        public List<ChangedFile> NoLocalFiles
        {
            get { return m_rmv; }
        }

        /// <summary>
        /// Backed by m_upd, which only AddUpdatedFile appends to.
        /// </summary>
        public List<ChangedFile> UpdatedFiles
        {
            get { return m_upd; }
        }

        public void AddNoServerFile(ChangedFile f)
        {
            m_new.Add(f);
        }

        public void AddNoLocalFile(ChangedFile f)
        {
            m_rmv.Add(f);
        }

        public void AddUpdatedFile(ChangedFile f)
        {
            m_upd.Add(f);
        }
    }
}
