/*
 * Abstract contracts for resolving sync conflicts. SyncOverride holds named override values for
 * properties, and SyncConflictsResolution holds the conflicts, a cancel flag and overrides keyed
 * by source row id. Both TryGet methods return their value through a ref parameter.
 */
using System.Collections.Specialized;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.ProjectManager
{
    public abstract class SyncOverride
    {
        public abstract void AddValueOverride(string name, object val);

        public abstract StringCollection OverridenProperties { get; }

        public abstract bool TryGetOverrideValue(string name, ref object val);
    }

    public abstract class SyncConflictsResolution
    {
        public abstract bool Cancel { get; set; }

        public abstract PnPSyncConflicts Conflicts { get; }

        public abstract SyncOverride CreateOverride(int rowid);

        public abstract void AddOverride(int srcrid, SyncOverride target);

        public abstract bool TryGetOverride(int srcrid, ref SyncOverride target);

        /// <summary>
        /// Document error codes start 10000 above the sync custom base, and each specific code adds
        /// 1 to 4 on top; these are static fields, not constants.
        /// </summary>
        public static int DOCUMENT_SYNC_ERROR_BASE = PnPSyncConflict.SYNC_CUSTOME_ERROR_BASE + 10000;
        public static int DOCUMENT_SYNC_SERVER_FILE_EXITS = DOCUMENT_SYNC_ERROR_BASE + 1;
        public static int DOCUMENT_SYNC_LOCAL_FILE_EXITS = DOCUMENT_SYNC_ERROR_BASE + 2;
        public static int DOCUMENT_SYNC_LOCAL_FILE_RENAMED = DOCUMENT_SYNC_ERROR_BASE + 3;
        public static int DOCUMENT_SYNC_LOCAL_FILE_RENAME_FAILED = DOCUMENT_SYNC_ERROR_BASE + 4;
    }
}
