using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The project part "Misc": drawings and documents of the project that hold no plant objects of
    /// their own. It keeps its XML file and data cache like every part; its drawings are recorded
    /// under the part type "Misc".
    /// </summary>
    public class MiscProject : Project
    {
        public const string PartType = "Misc";

        public MiscProject()
        {
        }

        /// <summary>
        /// Makes the part of a new project in settings.ProjectFolder: its XML file Misc.xml (a copy
        /// of the template part's file, or a new one when the template part is not loaded) and its
        /// data cache Misc.dcf with the project metadata, copied from a loaded template part
        /// through CreateCommonProject. A null DatabaseLink keeps the data in the cache file itself.
        /// </summary>
        internal static MiscProject Create(CreateProjectSettings settings)
        {
            string file = Path.Combine(settings.ProjectFolder, PartType + ".xml");
            Project template = settings.Template;
            bool fromTemplate = template != null && template.Isloaded();
            if (fromTemplate)
            {
                File.Copy(template.ProjectXmlFile, file, true);
            }
            else
            {
                File.WriteAllText(file, string.Format(
                    "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Project><ProjectName/><ProjectDescription/>" +
                    "<ProjectVersion>{0}</ProjectVersion><ProjectVersionMinor>{1}</ProjectVersionMinor><ProjectFiles/><ProjectDirectories/><DrawingAutogen/><ReportQueryFiles/></Project>",
                    PnPProjectUtils.PRJ_VERSION_CURRENT, PnPProjectUtils.PRJ_MINOR_VERSION_CURRENT));
            }

            MiscProject prj = new MiscProject();
            prj.OwnerPlantProject = settings.Owner;
            if (!prj.InitializeNewContent(file))
                throw new IOException(string.Format(LocalResources.IDS_ERR_PROJECT_NOT_EXISTS, file));
            prj.ProjectDirectory = settings.ProjectFolder;
            prj.ProjectDwgDirectory = settings.DrawingFolder;
            prj.DataCacheFile = Path.Combine(settings.ProjectFolder, PartType + ".dcf");

            PnPDatabaseLink link = settings.DatabaseLink ?? new PnPDatabaseLink();
            if (fromTemplate)
            {
                CreateCommonProject(settings.ProjectFolder, prj, link, template);
            }
            else
            {
                prj.CreateProjectDatabase(prj.DataCacheFile, link);
                prj.CreateProjectMetadataInDataCache();
                prj.SetVersion(PnPProjectUtils.PRJ_VERSION_CURRENT);
                prj.SetVersionMinor(PnPProjectUtils.PRJ_MINOR_VERSION_CURRENT);
                prj.CreateDrawingsStorage();
                prj.CreateHistoryStatus();
            }
            prj.ProjectName = settings.Name;
            prj.ProjectDescription = settings.Description;
            prj.Save();
            return prj;
        }

        /// <summary>
        /// The tag registry of the data cache in which the column is enlisted (for the table or
        /// a class it derives from), or null.
        /// </summary>
        public override string GetTagRegistryName(string tabname, string colname)
        {
            if (DataLinksManager == null)
                return null;
            PnPTable table = DataLinksManager.GetPnPDatabase().Tables[tabname];
            foreach (string registry in DataLinksManager.TagRegistryNames)
            {
                foreach (KeyValuePair<string, string> column in DataLinksManager.GetTagEnlistedColumns(registry))
                {
                    if (table != null && table.IsKindOf(column.Key)
                        && string.Equals(column.Value, colname, StringComparison.OrdinalIgnoreCase))
                        return registry;
                }
            }
            return null;
        }

        /// <summary>
        /// The column of the table (or of a class it derives from) that is enlisted in a tag
        /// registry, or null.
        /// </summary>
        public override string TagColumnNameForTable(string tabname)
        {
            if (DataLinksManager == null)
                return null;
            PnPTable table = DataLinksManager.GetPnPDatabase().Tables[tabname];
            foreach (string registry in DataLinksManager.TagRegistryNames)
            {
                foreach (KeyValuePair<string, string> column in DataLinksManager.GetTagEnlistedColumns(registry))
                {
                    if (table != null && table.IsKindOf(column.Key))
                        return column.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Misc drawings carry no tagged objects, so a tag-registry report here is passed on to the
        /// plant project as an error.
        /// </summary>
        protected override void TagRegistryEventHandler(object sender, TagRegistryEventArgs e)
        {
            FireErrorOccurred(new ProjectErrorOccurredEventArgs(this,
                string.Format("Tag registry {0}: tag {1} of {2}.{3} (row {4}), status {5}",
                              e.RegistryName, e.Tag, e.TableName, e.ColumnName, e.RowId, e.Status), null));
        }

        /// <summary>
        /// A file that is already a drawing of this part gives back that drawing's GUID and sets
        /// bSameFileAlreadyExists; any other is added.
        /// </summary>
        public override string GetFingerprintGuid(string sFile, string sTitle, ref bool bSameFileAlreadyExists, ref PnPSyncConflicts conflicts)
        {
            PnPProjectDrawing known = GetDwgFileByName(sFile);
            bSameFileAlreadyExists = known != null;
            if (known != null)
                return known.Guid;
            return GetFingerprintGuid(sFile, sTitle, PartType, ref bSameFileAlreadyExists, ref conflicts);
        }
    }
}
