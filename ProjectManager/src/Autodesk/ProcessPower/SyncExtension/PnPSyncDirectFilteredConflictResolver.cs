using System;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.SyncExtension
{
    public enum PnPSyncDirection
    {
        Direct
    }

    public enum PnPSyncConflictResolution
    {
        Download,
        Upload
    }

    /// <summary>
    /// Decides every conflict of a merge the same way: Download keeps the project's (server)
    /// values, Upload takes the drawing's. The direction is that of the merge it is used for.
    /// </summary>
    public class PnPSyncDirectFilteredConflictResolver : DrawingBlobMergeConflictResolver
    {
        public PnPSyncDirectFilteredConflictResolver(PnPSyncDirection direction, PnPSyncConflictResolution resolution)
        {
            Resolution = resolution;
        }

        public PnPSyncConflictResolution Resolution { get; private set; }

        public override bool TakeDrawingValues(PnPSyncConflict conflict)
        {
            return Resolution == PnPSyncConflictResolution.Upload;
        }
    }
}
