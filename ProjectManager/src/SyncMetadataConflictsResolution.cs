/*
 * Base state for resolving metadata sync conflicts: a cancel flag, a set of conflicts for each
 * project part name, and one ChangedFiles created by the constructor. Subclasses fill the
 * protected dictionary and the changed-file lists, and each public member is virtual so it can be
 * overridden.
 */
using System;
using System.Collections.Generic;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.PnPProjectManager;

namespace Autodesk.ProcessPower.ProjectManager
{
    public abstract class SyncMetadataConflictsResolution
    {
        protected bool m_bCancel = false;
        protected Dictionary<string, PnPSyncConflicts> m_pdbconflicts = null;
        protected ChangedFiles m_changedFiles = null;

        public SyncMetadataConflictsResolution() 
        {
            m_bCancel = false;
            m_pdbconflicts = new Dictionary<string, PnPSyncConflicts>(StringComparer.OrdinalIgnoreCase);
            m_changedFiles = new ChangedFiles();
        }

        public virtual bool Cancel
        {
            get { return m_bCancel; }
            set { m_bCancel = value; }
        }

        /// <summary>
        /// Part names match with case ignored; an unknown part gives null rather than an empty set.
        /// </summary>
        public virtual PnPSyncConflicts GetConflicts(string partname)
        {
            PnPSyncConflicts confs = null;
            if (m_pdbconflicts.TryGetValue(partname, out confs))
                return confs;
            return null;
        }

        /// <summary>
        /// Returns the same instance on every call, so files added to its lists stay with this
        /// object.
        /// </summary>
        public virtual ChangedFiles ChangedFiles
        {
            get { return m_changedFiles; }
        }
    }
}
