/*
 * Gives project-bound services a common base: the constructor rejects a null project with a
 * NullObjectPointer error, and the getters expose that project's data-links manager and its cache
 * database. Either getter returns null instead of throwing when its lookup fails. Subclasses
 * supply Initialize and Terminate.
 */
using System;

using Autodesk.AutoCAD.Runtime;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
    internal abstract class ProjectService : IService
    {
        protected readonly Project project;
        public abstract bool Initialize();
        public abstract bool Terminate();

        public Project Project
        {
            get { return project; }
        }

        public DataLinksManager DataLinksManager
        {
            get
            {
                try
                {
                    return project.DataLinksManager;
                }
                catch
                {
                    return null;
                }
            }
        }

        public PnPDatabase CacheDatabase
        {
            get
            {
                PnPDatabase ret = null;
                try
                {
                    // DataLinksManager is read twice here, and each read has its own try/catch. An
                    // exception from GetPnPDatabase also ends as null.
                    ret = DataLinksManager != null ? DataLinksManager.GetPnPDatabase() : null;
                }
                catch
                {
                }

                return ret;
            }
        }

        protected internal ProjectService (Project project)
        {
            if (project == null)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(
                    Autodesk.AutoCAD.Runtime.ErrorStatus.NullObjectPointer);
            }
            this.project = project;
        }
    }
}
