/*
 * Holds a lock on a file by keeping a FileStream open on it; the share mode of that stream decides
 * who else may open the file. Every change of lock goes through Release and then Open, which keep
 * m_stream and m_lockType in step, so a null stream always goes with LockType None. Asking for
 * None opens nothing and counts as success.
 */
using System;
using System.IO;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// A lock held on a lock file by keeping it open. A read lock lets other readers and one writer
    /// open the file; a write lock keeps other writers out.
    /// </summary>
    public class FileLock : IDisposable
    {
        private readonly string m_fileName;
        private FileStream m_stream;
        private LockType m_lockType = LockType.None;

        public FileLock(string fileName, LockType lockType)
        {
            m_fileName = fileName;
            Open(lockType);
        }

        public bool Locked
        {
            get { return m_stream != null; }
        }

        public LockType LockType
        {
            get { return m_lockType; }
        }

        public bool UpgradeLock()
        {
            return Reopen(LockType.Write);
        }

        public bool DowngradeLock()
        {
            return Reopen(LockType.Read);
        }

        /// <summary>
        /// Releases the lock and deletes the lock file when no one else holds it open.
        /// </summary>
        public void DropFile()
        {
            Release();
            // Opening as writer fails while another handle on the file bars writers; the file then
            // stays in place and no lock is held.
            if (!Open(LockType.Write))
                return;
            try
            {
                File.Delete(m_fileName);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            Release();
        }

        public void Dispose()
        {
            Release();
        }

        private bool Reopen(LockType lockType)
        {
            if (m_lockType == lockType)
                return true;
            LockType old = m_lockType;
            // The current lock is dropped before the new one is opened, so for a moment the file
            // is not held at all. If the new lock cannot be had, the old type is tried again, and
            // that attempt can fail too.
            Release();
            if (Open(lockType))
                return true;
            Open(old);
            return false;
        }

        private bool Open(LockType lockType)
        {
            if (lockType == LockType.None)
                return true;
            try
            {
                if (lockType == LockType.Write)
                {
                    m_stream = new FileStream(m_fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                    // An IOException from this byte lock reaches the catch below, where Release
                    // disposes the stream just opened.
                    m_stream.Lock(0, 1);
                }
                else
                    m_stream = new FileStream(m_fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                m_lockType = lockType;
                return true;
            }
            catch (IOException)
            {
                // An UnauthorizedAccessException skips this step and leaves both fields as they
                // were.
                Release();
            }
            catch (UnauthorizedAccessException)
            {
            }
            return false;
        }

        private void Release()
        {
            if (m_stream != null)
            {
                m_stream.Dispose();
                m_stream = null;
            }
            m_lockType = LockType.None;
        }
    }
}
