using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// While it lives, a save of the drawing writes its complete data copy (the data links
    /// manager's "database to force save complete"); disposing restores the previous drawing
    /// if that was another one.
    /// </summary>
    internal sealed class DatabaseForceDcfCommitOnSave : IDisposable
    {
        private Database m_previous;

        public DatabaseForceDcfCommitOnSave(Database db)
        {
            m_previous = DataLinksManager.DatabaseToForceSaveComplete;
            // A request for this same drawing is met by its save, so it is not restored.
            if (m_previous == db)
                m_previous = null;
            DataLinksManager.SetDatabaseToForceSaveComplete(db);
        }

        public void Dispose()
        {
            DataLinksManager.SetDatabaseToForceSaveComplete(m_previous);
        }
    }
}
