/*
 * Plain container of sync conflicts, sorted into removed, added and updated files and folders,
 * with one further list. The lists are public fields created with the object, so callers fill them
 * directly and can also replace them.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.ProjectManager
{
    [SuppressMessage("Microsoft.Usage", "CA2211", Justification = "This class only public fields so it won't change anything.")]
    public class ProjectDifferences
    {
        public List<PnPSyncConflict> RemovedFiles = new List<PnPSyncConflict>();
        public List<PnPSyncConflict> AddedFiles = new List<PnPSyncConflict>();
        public List<PnPSyncConflict> UpdatedFiles = new List<PnPSyncConflict>();
        public List<PnPSyncConflict> RemovedFolders = new List<PnPSyncConflict>();
        public List<PnPSyncConflict> AddedFolders = new List<PnPSyncConflict>();
        public List<PnPSyncConflict> UpdatedFolders = new List<PnPSyncConflict>();

        /// <summary>
        /// Holds conflicts that the caller does not place in any of the six file and folder lists.
        /// </summary>
        public List<PnPSyncConflict> Others = new List<PnPSyncConflict>();
    }
}
