using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
    public delegate void AddOrRemoveDrawingEventHandler(object sender, AddOrRemoveDrawingEventArgs args);

    /// <summary>
    /// A drawing was added to or removed from the named project part.
    /// </summary>
    public class AddOrRemoveDrawingEventArgs : EventArgs
    {
        public AddOrRemoveDrawingEventArgs(string drawingGuid, string partName, bool added)
        {
            DrawingGuid = drawingGuid;
            PartName = partName;
            Added = added;
        }

        public string DrawingGuid { get; private set; }
        public string PartName { get; private set; }
        public bool Added { get; private set; }
    }

    public class DrawingToBeRemovedEventArgs : EventArgs
    {
        public DrawingToBeRemovedEventArgs(int drawingId, Database database)
        {
            DrawingId = drawingId;
            Database = database;
        }

        public int DrawingId { get; private set; }
        public Database Database { get; private set; }
    }

    /// <summary>
    /// Reading or writing a project variable failed.
    /// </summary>
    public class VariableOperationFailedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A property of a data object is read, written or validated.
    /// </summary>
    public class PnPObjectPropertyEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Progress of a project audit.
    /// </summary>
    public class PnPProjectAuditionEventArgs : EventArgs
    {
        public PnPProjectAuditionEventArgs()
        {
            State = PnPAuditState.None;
        }

        public PnPAuditObjectType ObjectType { get; set; }
        public string Name { get; set; }
        public object CustomObjectValue { get; set; }
        public PnPAuditState State { get; set; }
        public DrawingAuditStatus DrawingStatus { get; set; }
        public AuditionEventArgs DataLinkManagerArgs { get; set; }
        public int RowsCount { get; set; }
    }
}
