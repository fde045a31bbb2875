/*
 * Keeps a project definition as an XML document and ties it to a data cache database through a
 * DataLinksManager. Load state lives in m_bLoaded and m_strProjectXML, and assertLatestXmlState
 * compares the project file's last write time with m_timeStamp, reloading and refreshing the
 * tables when they differ; getters such as SpecSheetsDirectory call it before they read cached
 * values. CreateCommonProject fills a new project from a template project in a fixed order:
 * folders and string tables, reports, import/export maps, the data cache, copied class tables and
 * relationship types, then versions, rules, triggers and views. The display-name helpers try the
 * localized string table first, fall back to DisplayName attributes, and append the internal name
 * when a display name is shared.
 */
namespace Autodesk.ProcessPower.ProjectManager
{
    using System;
    using System.Xml;
    using System.IO;
    using System.IO.Compression;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using Autodesk.ProcessPower.DataObjects;
    using Autodesk.ProcessPower.DataLinks;
    using Autodesk.ProcessPower.Interop.SyncExt35;
    using Autodesk.ProcessPower.Common;
    using Autodesk.ProcessPower.ProjectManager.Migration;
    using Autodesk.ProcessPower.PnP3dObjects;
    using Autodesk.PnP.Settings;
    using Autodesk.WebServicesMgd;

    public abstract partial class Project : XmlDocument
    {

        #region Constants

        public const string DWGAUTOGENTABLENAME = "PnPAutoGenProperties";
        public const string DWGAUTOGENPROPGUIDCOLUMN = "PnPDrawingGuid";
        public const string DWGAUTOGENPROPNAMECOLUMN = "Name";
        public const string DWGAUTOGENPROPDESCCOLUMN = "Description";
        public const string DWGAUTOGENPROPDISPCOLUMN = "DisplayName";
        public const string DWGAUTOGENPROPLASTUSEDCOLUMN = "LastUsedValue";
        public const string DWGAUTOGENPROPINCCOLUMN = "Increment";
        public const string DWGAUTOGENPROPIDXNAME = "PnPAutoGenPropIdx";
        private const string PROJECTDWGGUID = "PROJECT";

        /// <summary>
        /// Identifiers of the drawing custom properties table, its columns and its index.
        /// </summary>
        public const string DWGCUSTOMTABLENAME = "PnPDrawingCustomProperties";
        public const string DWGCUSTPROPGUIDCOLUMN = "PnPDrawingGuid";
        public const string DWGCUSTPROPNAMECOLUMN = "Name";
        public const string DWGCUSTPROPDESCCOLUMN = "Description";
        public const string DWGCUSTPROPVALUECOLUMN = "Value";
        public const string DWGCUSTPROPIDXNAME = "PnPDrawingCustomPropertiesIdx";
        #endregion
        #region Member Variables

        // Stored the last known XML for testing Isloaded.
        private string m_strProjectXML = null;
        /// <summary>
        /// Isloaded needs this flag set, a document element and a non-empty m_strProjectXML; any
        /// one of them missing makes the project count as not loaded.
        /// </summary>
        private bool   m_bLoaded = false;
        /// <summary>
        /// The constructor sets this to true, so a new instance starts read-only.
        /// </summary>
        private bool   m_bReadOnly = false;
        private bool   m_bSchemaOrPssReadOnly = false;
        private CustomContext m_ctx;

        private string m_projName = null;
        private string m_projDescription = null;
        protected DataLinksManager m_dataLinkManager;

        private string m_toolPaletteGroupNameForPnid;
        private string m_toolPaletteGroupNameForPiping;
        private string m_substPalettesFile;
        /// <summary>
        /// Last write time of the project file as known to this instance; assertLatestXmlState
        /// reloads the content whenever the file's current time differs from it.
        /// </summary>
        private DateTime m_timeStamp;
        private int m_prjId = -1;
        private List<ProjectDataView> m_dataviews = new List<ProjectDataView>();
        PnPDataGridColumnPersist m_projectDefaultColumnOrder = null;

        private PnPTriggersCollection m_triggers = new PnPTriggersCollection();
        private PnPRulesCollection m_rules = new PnPRulesCollection();
        /// <summary>
        /// Unlike the rules and triggers collections, this one starts null and is only set through
        /// ImportExportMaps. CreateCommonProject calls Remove and Add on the target project's
        /// collection, so it must be assigned before then.
        /// </summary>
        private PnPImportExportMapCollection m_importExportMaps;

        /// <summary>
        /// The display-name helpers get their string table reader from this owner. When it is null,
        /// the call throws and the helpers' catch blocks return the raw class or column name.
        /// </summary>
        PlantProject m_OwnerPlantProject = null;

        /// <summary>
        /// When true, assertLatestXmlState skips the file time comparison and never reloads.
        /// </summary>
        bool m_bSuppressTimestampChecks = false;

        /// <summary>
        /// Cached result of the SpecSheetsDirectory getter; null means the value is read again from
        /// the XML on the next get.
        /// </summary>
        private string m_sSpecSheetsDirectory = null;

        private Dictionary<string, string> m_dwgPropertyMapping = null; //Mapping for the "Drawing" in the conf file

        private Autodesk.AutoCAD.DatabaseServices.Database m_SymbolAndStyleDwg = null;
        #endregion Member Variables

        #region Constructors/Destructors

        /// <summary>
        /// Default ctor.
        /// </summary>
        protected Project()
        {
            // The property acquisition rule type is registered before the fields are reset. The
            // instance then starts unloaded, with no context, no picklists and m_bReadOnly set.
            RegisterCustomRule(typeof(PnPPropertyAcquisitionRule));
            m_strProjectXML = null;
            m_bLoaded = false;
            m_ctx = null;
            m_bReadOnly = true;
            m_projectDefaultColumnOrder = null;
            m_picklists = null;
            // The picklist provider manager is created here and receives this project, while
            // m_picklists stays null.
            m_picklistManager= new PnPPicklistProvidersManager(this);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns true only when all three hold: the load flag is set, the document has a root
        /// element and the stored project file path is non-empty.
        /// </summary>
        public bool Isloaded()
        {
            if ((false == m_bLoaded) ||
                (null == this.DocumentElement))
            {
                return false;
            }
            //Added tod allow to open multiple local projects since M local projects will have the same reference
            if(string.IsNullOrEmpty(m_strProjectXML))
                return false;
            return true;
        }

        /// <summary>
        /// Each concrete project type supplies the mapping from a table and column to a tag
        /// registry name, and the tag column for a table.
        /// </summary>
        public abstract string GetTagRegistryName(string tabname, string colname);
        public abstract string TagColumnNameForTable(string tabname);

        /// <summary>
        /// Each concrete project type supplies the handling of tag registry events.
        /// </summary>
        protected abstract void TagRegistryEventHandler(object sender, TagRegistryEventArgs e);

        #endregion

        #region Schema stuff

        #region Constants

        //////////////////////////////////////////////////////////////////////////
        // Don't change the string values here, they're hard-coded in the
        // schema.sql file and would require us to bump the project file version
        // up just to change them here.
        private const string TB_FNF = "FileNameFormat";
        private const string CL_Name = "Name";
        private const string CL_TYPE = "Type";
        private const string CL_Length = "Length";
        private const string CL_Delimiter = "Delimiter";
        private const string CL_IsSelectionList = "IsSelectionList";

        #endregion

        /// <summary>
        /// Project picklists.
        /// 
        /// </summary>
        PnPPicklistCollection m_picklists = null;

        private PnPPicklistProvidersManager m_picklistManager;
        #endregion

        #region Versioning

        /// <summary>
        /// The attributes hide this property from property grids and IntelliSense. It stores the
        /// value in the project variable VarVersionMajor. The getter gives an empty string both
        /// when the variable is missing and when it holds an empty value.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string MajorVersion
        {
            get
            {
                string strVal = string.Empty;
                if (GetProjectVariable(VarVersionMajor, out strVal))
                {
                    return strVal;
                }
                return string.Empty;
            }
            set
            {
                SetProjectVariable(VarVersionMajor, value);
            }
        }

        /// <summary>
        /// Same pattern as MajorVersion, backed by the project variable VarVersionMinor.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string MinorVersion
        {
            get
            {
                string strVal = string.Empty;
                if (GetProjectVariable(VarVersionMinor, out strVal))
                {
                    return strVal;
                }
                return string.Empty;
            }
            set
            {
                SetProjectVariable(VarVersionMinor, value);
            }
        }

        /// <summary>
        /// Same pattern as MajorVersion, backed by the project variable VarVersionMajorPrevious.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string MajorPreviousVersion
        {
            get
            {
                string strVal = string.Empty;
                if (GetProjectVariable(VarVersionMajorPrevious, out strVal))
                {
                    return strVal;
                }
                return string.Empty;
            }
            set
            {
                SetProjectVariable(VarVersionMajorPrevious, value);
            }
        }

        /// <summary>
        /// Same pattern as MajorVersion, backed by the project variable VarVersionMinorPrevious.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string MinorPreviousVersion
        {
            get
            {
                string strVal = string.Empty;
                if (GetProjectVariable(VarVersionMinorPrevious, out strVal))
                {
                    return strVal;
                }
                return string.Empty;
            }
            set
            {
                SetProjectVariable(VarVersionMinorPrevious, value);
            }
        }

        /// <summary>
        /// In this class the getter always returns eUnknown and the setter discards its value; a
        /// project type that knows its units has to override both.
        /// </summary>
        public virtual ProjectUnitsType ProjectUnitsType
        {
            get { return ProjectUnitsType.eUnknown; }
            set {}
        }

        /// <summary>
        /// The getter first calls assertLatestXmlState, which may reload the XML from disk, and
        /// only then reads the directory lazily. The setter clears the cache before writing, so the
        /// next get reads the newly stored value.
        /// </summary>
        public string SpecSheetsDirectory
        {
            get
            {
                assertLatestXmlState();
                if (m_sSpecSheetsDirectory == null)
                    m_sSpecSheetsDirectory = getProjectDirectory("ProjectDirectories/SpecSheetsDirectory");
                return m_sSpecSheetsDirectory;
            }
            set
            {
                m_sSpecSheetsDirectory = null;
                setProjectDirectory("SpecSheetsDirectory", value);
            }
        }
        /// <summary>
        /// Base behaviour is an empty spec list; GetSpecFileName likewise returns an empty string
        /// for any name.
        /// </summary>
        public virtual StringCollection GetSpecNames()
        {
            
            return new StringCollection();
        }
        public virtual string GetSpecFileName(string name)
        {
            return String.Empty;
        }
        /// <summary>
        /// Casts the Server value of the WebServicesManager singleton to its integer value.
        /// </summary>
        public static int GetServerType()
        {
            return (int)(WebServicesManager.Instance.Server);
        }
        /// <summary>
        /// Turns off the file time comparison in assertLatestXmlState, so the in-memory XML stays
        /// as it is even when the file on disk has changed.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]

        public bool SuppressTimestampChecks
        {
            get { return m_bSuppressTimestampChecks; }
            set { m_bSuppressTimestampChecks = value; }
        }
        /// <summary>
        /// Returns true when nothing needs doing: checks are suppressed, the project isn't loaded,
        /// or the file time equals m_timeStamp. m_strProjectXML is used here as the file path. When
        /// the times differ, the method calls LoadContent(false) and refreshes the project tables
        /// only if that reload succeeded. Any exception, for example a missing file, makes it
        /// return false instead of throwing.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]

        public bool assertLatestXmlState()
        {
            bool res = true;
            try
            {
                if (!m_bSuppressTimestampChecks && Isloaded())
                {
                    DateTime timestamp = PnPProjectUtils.GetFileLastWriteTimeUtc(m_strProjectXML);
                    if (timestamp != m_timeStamp)
                    {
                        res = LoadContent(false);
                        if (res)
                        {
                            RefreshProjectTables();
                        }
                    }
                }
            }
            catch
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// After write project to the datacache file, update 
        /// the XML file time stamp, to prevent it from writting
        /// obsolete information.
        /// The idea is that the file will always be updated.
        /// </summary>
        public void SetWriteTimeToCurrentUtc()
        {
            // Touches the same file path that assertLatestXmlState compares against m_timeStamp.
            PnPProjectUtils.SetFileWriteTimeToCurrentUtc(m_strProjectXML);
        }
        #endregion

        public PnPDatabaseMode Mode
        {
            get
            {
                // A write lock maps to WriteMode. A read lock, and any other lock type including
                // no lock, maps to ReadOnlyMode, so the getter never reports exclusive mode.
                LockType t = this.LockType;
                if (t == LockType.PROJECT_READ_LOCK)
                {
                    return PnPDatabaseMode.ReadOnlyMode;
                }
                else if (t == LockType.PROJECT_WRITE_LOCK)
                {
                    return PnPDatabaseMode.WriteMode;
                }
                return PnPDatabaseMode.ReadOnlyMode;
            }
            set
            {
                bool retVar = false;
                // Exclusive read-write takes the write lock, as WriteMode does. Any other mode
                // leaves retVar false, so the setter throws; so does a failed upgrade or downgrade.
                switch (value)
                {
                    case PnPDatabaseMode.ReadOnlyMode:
                        retVar = DowngradeLock();
                        break;
                    case PnPDatabaseMode.eOpenExlusiveReadWrite:
                    case PnPDatabaseMode.WriteMode:
                        retVar = UpgradeLock();
                        break;
                }
                if (!retVar)
                {
                    throw new DataLinks.DLException(DataLinks.DLStatus.SVC_LOC_MODE_CHANGE);
                }
            }
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SetProductVersion()
        {
        }

        // Keeps track of current Drawing Database timestamp if any
        DateTime m_CurrentDwgTime = DateTime.FromBinary(0);

        // Backup string used by Sync process
        private const string m_BACKUPSTRING = ".BAK";

        #region Project Drawing Events
        /// <summary>
        /// This handler is static, so subscribers are shared by every Project instance in the
        /// process rather than attached to one project.
        /// </summary>
        private static AddOrRemoveDrawingEventHandler s_AddOrRemoveDwgEvent = null;

        // Event that gets fired during RemoveDwgsFromProject() just before first drawing is removed
        private static DrawingToBeRemovedEventHandler m_DrawingToBeRemovedEvent = null;
        #endregion

        #region Project Directory
        /// <summary>
        /// Full path to symbol and style cache file, or empty.
        /// </summary>
        private string m_sSymbolAndStyleCacheFile;

        /// <summary>
        /// Full path to data cache file, or empty.
        /// </summary>
        private string m_sDataCacheFile;

        /// <summary>
        /// Full path to annotation style cache file, or empty.
        /// </summary>
        private string m_sAnnotationStyleCacheFile;

        /// <summary>
        /// Full path to dwt template file.
        /// </summary>
        private string m_sDwtTemplateFile;

        /// <summary>
        /// Full path to Project Dwf settings file.
        /// </summary>
        private string m_sProjectDwfSettingsFile;

        /// <summary>
        /// Full path to project directory, or empty.
        /// </summary>
        private string m_sProjectDirectory;

        /// <summary>
        /// Full path to project drawings directory.
        /// </summary>
        private string m_sProjectDwgDirectory;

        /// <summary>
        /// Full path to symbols directory.
        /// </summary>
        private string m_SymbolsDirectory;

        /// <summary>
        /// Full path to registry symbols directory.
        /// </summary>
        private string m_SymbolsDirectoryRegistry;

        /// <summary>
        /// Full path to report queries directory, or empty.
        /// </summary>
        private string m_sReportQueriesDirectory;

        /// <summary>
        /// Full path to import export settings directory, or empty.
        /// </summary>
        private string m_sImportExportSettingsDirectory;

        private string m_sToolPaletteDirectory;

        #endregion

        internal Dictionary<string, CachedTagFormat> m_TagFormatCache;

        /// <summary>
        /// Fills resPrj, whose data cache path is already set, from the template tmpProj. It
        /// creates the StringTables, ReportTemplates and ImportExportSettings folders under
        /// sProjDir and copies files and maps into them. It then creates the data cache from
        /// sCacheDatabase, copies class tables, formats, properties and tag registries, and sets
        /// the versions. Rules, triggers and views are copied last. When a folder can't be created,
        /// sProjDir itself is used instead.
        /// </summary>
        protected static void CreateCommonProject(string sProjDir, Project resPrj, Autodesk.ProcessPower.DataObjects.PnPDatabaseLink sCacheDatabase, Project tmpProj)
        {
            // The data cache path is read before any other step and is used later by
            // CreateProjectDatabase.
            string strDataCache = resPrj.DataCacheFile;


            // reports template directory
            String sReportPath = sProjDir + @"\ReportTemplates";
            // Import Export Settings directory
            String sIESettingsPath = sProjDir + @"\ImportExportSettings";

            // string tables directory
            string strStringTablePath = sProjDir + @"\StringTables";
            // For example, with sProjDir "C:\P" the target is "C:\P\StringTables". If creating it
            // throws, the string tables are copied straight into "C:\P".
            if (!System.IO.Directory.Exists(strStringTablePath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(strStringTablePath);
                }
                catch (System.Exception)
                {
                    strStringTablePath = sProjDir;
                }
            }
            // copy the string tables from 
            string strStringDir = System.IO.Path.Combine(tmpProj.ProjectDirectory, "StringTables");
            // Only the template's *.xml string tables are copied, and a file that already exists
            // at the destination is kept rather than overwritten.
            if (System.IO.Directory.Exists(strStringDir))
            {
                string[] stringTables = System.IO.Directory.GetFiles(strStringDir, "*.xml");
                string strStringTableFileName = string.Empty;
                string strStringTableDest = string.Empty;
                foreach (string strTable in stringTables)
                {
                    strStringTableFileName = System.IO.Path.GetFileName(strTable);
                    strStringTableDest = System.IO.Path.Combine(strStringTablePath, strStringTableFileName);
                    if (!System.IO.File.Exists(strStringTableDest))
                    {
                        System.IO.File.Copy(strTable, strStringTableDest);
                    }
                }
            }

            // Same fallback as for string tables: if the ReportTemplates folder can't be created,
            // the reports go into sProjDir.
            if (false == System.IO.Directory.Exists(sReportPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(sReportPath);
                }
                catch (System.Exception)
                {
                    sReportPath = sProjDir;
                }
            }

            // save the reportqueries as well as the path to the project
            resPrj.ReportQueriesDirectory = sReportPath;

            // For each template report: one with no file name is erased from resPrj. One whose
            // source file exists is copied, overwriting any copy already there, then re-added
            // under the same name with the new path and the template's system flag. A report whose
            // source file is missing stays in resPrj unchanged.
            System.Collections.Specialized.StringCollection qcoll = tmpProj.GetReportNames();
            foreach (String qname in qcoll)
            {
                string rfileName = tmpProj.GetReportFileName(qname);
                if (string.IsNullOrEmpty(rfileName))
                {
                    resPrj.EraseReport(qname);
                    continue;
                }

                // The destination is built by plain concatenation, so with sReportPath
                // "C:\P\ReportTemplates" and file name "a.xml" it becomes
                // "C:\P\ReportTemplates\a.xml".
                string strPrevPathName = sReportPath + @"\" + rfileName;
                string strSource = tmpProj.GetReportResolvedPathName(qname);
                if (File.Exists(strSource))
                {
                    File.Copy(strSource, strPrevPathName, true);
                    resPrj.EraseReport(qname);
                    bool bIsSystem = tmpProj.IsReportSystem(qname);
                    resPrj.AddReport(qname, strPrevPathName, bIsSystem);
                }
            }

            // Same fallback for the import/export settings folder.
            if (false == System.IO.Directory.Exists(sIESettingsPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(sIESettingsPath);
                }
                catch (System.Exception)
                {
                    sIESettingsPath = sProjDir;
                }
            }

            resPrj.ImportExportSettingsDirectory = sIESettingsPath;

            // Removing before adding makes the template's map replace a matching map in resPrj
            // instead of sitting beside it.
            foreach (PnPMap ieMapobj in tmpProj.ImportExportMaps)
            {
                resPrj.ImportExportMaps.Remove(ieMapobj); //If the Map is already exists, it will remove the existing one
                resPrj.ImportExportMaps.Add(ieMapobj); //Add the Map again
            }

            // Create the data cache file
            resPrj.CreateProjectDatabase(strDataCache, sCacheDatabase);
            // The current owner is saved because the template's owner is borrowed for the copy
            // steps below. The finally block puts the saved owner back whether those steps succeed
            // or throw.
            PlantProject owner = resPrj.OwnerPlantProject;
            try
            {
                // will add object definations to the new datacache later so this is a must!
                resPrj.OwnerPlantProject = tmpProj.OwnerPlantProject;

                // Write the object definition tables to the datacache
                PnPDatabase datacachedb = resPrj.DataLinksManager.GetPnPDatabase();
                // This returns false, without throwing, when the template has no data links
                // manager or no PnPBase table. Creation then goes on with the remaining steps.
                resPrj.CreateObjectDefinitonTablesInDataCache(tmpProj);

                resPrj.CreateProjectMetadataInDataCache();

                resPrj.CopyFileFormats(tmpProj);
                resPrj.CopyProperties(tmpProj);
                resPrj.CopyTagRegistryDefinitions(tmpProj);

                resPrj.SetVersion(PnPProjectMigrationHelper.VERSION_CURRENT);
                resPrj.SetVersionMinor(PnPProjectMigrationHelper.MINOR_VERSION_CURRENT);
                // Replaces any PnPDrawingFiles element with an empty one, so the new project
                // starts with no drawings listed.
                resPrj.CreateDrawingsStorage();
                resPrj.CreateHistoryStatus();


                // The collections are cleared and then filled with clones, so resPrj ends with
                // exactly the template's rules and triggers and shares no instances with it.
                resPrj.Rules.Clear();
                foreach (PnPRule r in tmpProj.Rules)
                    resPrj.Rules.Add((PnPRule)r.Clone());

                resPrj.Triggers.Clear();
                foreach (PnPTrigger trg in tmpProj.Triggers)
                    resPrj.Triggers.Add((PnPTrigger)trg.Clone());

                // Besides SetVersion and SetVersionMinor above, the current version is also
                // written as project variables through these setters.
                resPrj.MajorVersion = PnPProjectUtils.PRJ_VERSION_CURRENT;
                resPrj.MinorVersion = PnPProjectUtils.PRJ_MINOR_VERSION_CURRENT;
                resPrj.SetProductVersion();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally

            {
                resPrj.OwnerPlantProject = owner;
            }

            // Views are copied only after the owner has been restored, and in the same
            // clear-then-clone way as rules.
            resPrj.Views.Clear();
            foreach (ProjectDataView v in tmpProj.Views)
                resPrj.Views.Add((ProjectDataView)v.Clone());
        }

        #region Project Tables
        private FileLock m_prjLock;
        RuleManager m_ruleManager;
        AcquisitionManager m_acquisitionManager;
        #endregion

        #region Object Property Audit

        private static PnPObjectPropertyEventHandler s_objectPropertyEvent = null;

        #endregion

        #region Project Audit Events
        int m_auditRowCount = 0;

        private PnPProjectAuditionEventHandler m_auditEventHandler;

        private string m_auditDrawingName = string.Empty;

        private string m_auditTagRegistry = string.Empty;
        #endregion

        /// <summary>
        /// GetColumnDisplayName, GetDerivedClassDisplayNames, GetAllClassDisplayNames and
        /// GetClassDisplayName pass this value to the string table reader, so an override changes
        /// which localized names they find.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual AppStringTableReader.StringTableType GetStringTableType()
        {
            return AppStringTableReader.StringTableType.PROJECT;
        }

        /// <summary>
        /// Base string table types for picklist names, values and descriptions; project types can
        /// override each one separately.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual AppStringTableReader.StringTableType GetStringTableTypeForPickListName()
        {
            return AppStringTableReader.StringTableType.PROJECTPICKLISTNAME;
        }
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual AppStringTableReader.StringTableType GetStringTableTypeForPickLisValue()
        {
            return AppStringTableReader.StringTableType.PROJECTPICKLISTVALUE;
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual AppStringTableReader.StringTableType GetStringTableTypeForPickListDescription()
        {
            return AppStringTableReader.StringTableType.PROJECTPICKLISTDESCRIPTION;
        }
        /// <summary>
        /// Gets the column's display name and counts how many columns of the class share it; the
        /// count includes the column itself. If, for example, columns "Size" and "NomSize" both
        /// display "Size", asking for "NomSize" gives "Size-NomSize". A missing data links manager
        /// or database, or any exception such as an unknown class, gives back colName unchanged.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetUniqueColumnDisplayName(string className, string colName)
        {
            PnPDatabase pnpdb = null;
            if (DataLinksManager == null || (pnpdb = DataLinksManager.GetPnPDatabase()) == null)
                return colName;

            try
            {
                PnPTable pnptab = pnpdb.Tables[className];
                string dispName = GetColumnDisplayName(pnptab, colName);
                StringCollection displayNames = GetAllColumnDisplayNames(className);

                int occur = 0;
                foreach (string dName in displayNames)
                {
                    if (dName == dispName)
                        occur++;
                }
                if (occur > 1)
                    dispName = string.Format("{0}-{1}", dispName, colName);

                return dispName;
            }
            catch (System.Exception)
            {

                return colName;
            }

        }
        /// <summary>
        /// Gives one display name per column in AllColumns order, with duplicates kept. A missing
        /// manager or database gives an empty collection. An exception part way through is
        /// swallowed and the names gathered so far are returned.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public StringCollection GetAllColumnDisplayNames(string className)
        {

            StringCollection disp = new StringCollection();

            if (DataLinksManager == null)
                return disp;

            PnPDatabase pnpdb = DataLinksManager.GetPnPDatabase();
            if (pnpdb == null)
                return disp;

            try
            {
                PnPTable pnptab = pnpdb.Tables[className];
                foreach (PnPColumn pnpcol in pnptab.AllColumns)
                {
                    string name = GetColumnDisplayName(pnptab, pnpcol.Name);
                    disp.Add(name);

                }
            }
            catch (System.Exception)
            {
            }
            return disp;
        }
        /// <summary>
        /// Resolution order: the ID column always gets the localized IDS_DrawingNo text, even when
        /// pnptab is null. Otherwise a null table gives colname. A custom column is looked up first
        /// in the custom-column string table. Next comes the normal string table, then the
        /// DisplayName attribute. Any exception, including a null owner project, gives colname.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetColumnDisplayName(PnPTable pnptab, string colname)
        {
            string dispName=colname; ;
            if (PnPDatabase.CompareIdentifiers(colname, PnPDatabase.ID) == 0)
            {
                dispName = LocalResources.IDS_DrawingNo;
            }
            else
            {
                if (pnptab == null)
                {
                    return colname;
                }
                try
                {
                    AppStringTableReader rdr = this.m_OwnerPlantProject.GetStringTableReader();
                    AppStringTableReader.StringTableType type = this.GetStringTableType();
                    // A custom column whose custom lookup fails is not returned here; it falls
                    // through to the normal string table and attribute lookups below.
                    if (pnptab.AllColumns.Contains(colname) && pnptab.AllColumns[colname].IsCustom)
                    {
                        //if pnptab.AllColumns is empty, it throws exception
                        AppStringTableReader.StringTableType typeCustomStr = this.GetStringTableTypeForCustomColumns();
                        if (rdr.FindLocalizedString(typeCustomStr, pnptab.Name, colname, ref dispName))
                        {
                            return dispName;
                        }
                    }

                    // Because && short-circuits, the localized lookup runs only for columns the
                    // table contains. A missing column, or one with no localized entry, takes the
                    // DisplayName attribute value.
                    if (!(pnptab.AllColumns.Contains(colname) &&
                        rdr.FindLocalizedString(type, pnptab.Name, colname, ref dispName)))
                    {
                        dispName = pnptab.GetColumnAttribute(colname, PnPDatabase.DisplayNameAttribute);
                    }
                }
                catch (System.Exception)
                {
                    dispName = colname;
                }
            }
            return dispName;

        }

        /// <summary>
        /// Walks the derived tables depth first and adds each table's name before the names of its
        /// own descendants. Unlike GetAllClassDisplayNames, it neither skips system tables nor
        /// catches exceptions, so a failure passes up to the caller.
        /// </summary>
        private void GetDerivedClassDisplayNames(PnPTable tab, ref StringCollection classDisplayNames)
        {
            if (DataLinksManager == null || tab == null)
                return;

            PnPDatabase pnpdb = DataLinksManager.GetPnPDatabase();
            if (pnpdb == null)
                return;

            AppStringTableReader rdr = this.m_OwnerPlantProject.GetStringTableReader();
            AppStringTableReader.StringTableType type = this.GetStringTableType();
            foreach (string className in tab.DerivedTables)
            {
                PnPTable pnptab = pnpdb.Tables[className];
                string dispName = className;
                if (!rdr.FindLocalizedString(type, className, ref dispName))
                {
                    dispName = pnptab.GetTableAttributeValue(PnPDatabase.DisplayNameAttribute);
                }

                classDisplayNames.Add(dispName);

                GetDerivedClassDisplayNames(pnptab, ref classDisplayNames);
            }
        }

        /// <summary>
        /// Visits only root tables, those with no BaseTable, and adds their derived classes, not
        /// the roots themselves. System tables are skipped only among a root's direct children;
        /// deeper levels are added by GetDerivedClassDisplayNames. For example, root R with child
        /// Equipment and grandchild Pump yields Equipment, then Pump. An exception leaves the
        /// partial list.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public StringCollection GetAllClassDisplayNames()
        {
            
            StringCollection disp = new StringCollection();

            if (DataLinksManager == null)
                return disp;

            PnPDatabase pnpdb = DataLinksManager.GetPnPDatabase();
            if (pnpdb == null)
                return disp;

            try
            {

                AppStringTableReader rdr = this.m_OwnerPlantProject.GetStringTableReader();
                AppStringTableReader.StringTableType type = this.GetStringTableType();

                foreach (PnPTable pnptab in pnpdb.Tables)
                {
                    if (pnptab.BaseTable == null)
                    {
                        foreach (string className in pnptab.DerivedTables)
                        {
                            if (DataLinksManager.IsSystemTable(className))
                                continue;

                            PnPTable derivedTab = pnpdb.Tables[className];
                            string dispName = className;
                            if (!rdr.FindLocalizedString(type, className, ref dispName))
                            {
                                dispName = derivedTab.GetTableAttributeValue(PnPDatabase.DisplayNameAttribute);
                            }
                            disp.Add(dispName);

                            GetDerivedClassDisplayNames(derivedTab, ref disp);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return disp;
        }

        /// <summary>
        /// Tries the localized class name first and then the table's DisplayName attribute. The
        /// string table reader is fetched before the database checks, so a null owner project
        /// throws and gives className, as does an unknown class.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetClassDisplayName(string className)
        {

            string dispName = className;
            try
            {
                AppStringTableReader rdr = this.m_OwnerPlantProject.GetStringTableReader();
                AppStringTableReader.StringTableType type = this.GetStringTableType();
                if (!rdr.FindLocalizedString(type, className, ref dispName))
                {
                    PnPDatabase pnpdb = null;
                    if (DataLinksManager == null || (pnpdb = DataLinksManager.GetPnPDatabase()) == null)
                        return className;

                    PnPTable pnptab = pnpdb.Tables[className];
                    dispName = pnptab.GetTableAttributeValue(PnPDatabase.DisplayNameAttribute);
                }

            }
            catch
            {
                dispName = className;
            }
            return dispName;
        }

        /// <summary>
        /// Same disambiguation as for columns: a display name shared by two or more classes gets
        /// "-className" appended. The comparison list leaves out root tables and system tables
        /// directly under them, so a clash with one of those adds no suffix. Each call rebuilds the
        /// full class list.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetUniqueClassDisplayName(string className)
        {

            string dispName = GetClassDisplayName(className);

            StringCollection displayNames = GetAllClassDisplayNames();
            int occur = 0;
            foreach (string dName in displayNames)
            {
                if (dName == dispName)
                    occur++;
            }
            if (occur > 1)
                dispName = string.Format("{0}-{1}", dispName, className);

            return dispName;
        }

        /// <summary>
        /// Reuses a manager the owner project already holds for this data cache path and otherwise
        /// creates one. The manager is always stored in m_dataLinkManager. The database is written
        /// to XML only when the file doesn't exist yet, so an existing data cache file is left
        /// untouched.
        /// </summary>
        protected void CreateProjectDatabase(string sDataCacheFile, PnPDatabaseLink sCacheDatabase)
        {
            DataLinksManager prjMgr = null;
            if (null != OwnerPlantProject)
            {
                prjMgr = OwnerPlantProject.DataLinksManagers[sDataCacheFile];
            }
            if (null == prjMgr)
            {
                prjMgr = DataLinksManager.Create(sDataCacheFile, sCacheDatabase);
            }
            if (null != OwnerPlantProject)
            {
                OwnerPlantProject.DataLinksManagers.Add(sDataCacheFile, prjMgr);
            }
            m_dataLinkManager = prjMgr;
            if (!(System.IO.File.Exists(sDataCacheFile)))
            {
                sCacheDatabase.ToXmlFile(sDataCacheFile, true);
            }
        }

        /// <summary>
        /// With a root element named Proj, the XPath is "/Proj/PnPDrawingFiles". The first such
        /// element is removed and a new empty one is appended as the last child of the root. A
        /// document with no root element throws here.
        /// </summary>
        protected void CreateDrawingsStorage()
        {
            XmlNode nDocRoot = this.DocumentElement;

            string xp = string.Format("/{0}/", nDocRoot.Name);

            string xpDrawingFiles = xp + ("PnPDrawingFiles");
            XmlNode nNode = this.SelectSingleNode(xpDrawingFiles);
            if (nNode != null)
            {
                nNode.ParentNode.RemoveChild(nNode);
            }
            nNode = CreateElement("PnPDrawingFiles");
            nDocRoot.AppendChild(nNode);
        }

        /// <summary>
        /// Returns false, without throwing, when prj is null, has no data links manager, its
        /// database can't be fetched, or it lacks a PnPBase table. Otherwise it copies every class
        /// below PnPBase and then the relationship types. Tables go first because
        /// CopyRelationshipTypes redirects roles whose related table isn't found in the target to
        /// PnPBase.
        /// </summary>
        private bool CreateObjectDefinitonTablesInDataCache(Project prj)
        {
            if (null == prj)
            {
                return false;
            }

            PnPDatabase srcdb = null;
            try
            {
                if (null == prj.DataLinksManager)
                {
                    return false;
                }
                srcdb = prj.DataLinksManager.GetPnPDatabase();
            }
            catch (System.Exception)
            {
                return false;
            }

            try
            {
                if (!srcdb.Tables.Contains(PnPDatabase.PnPBase))
                {
                    return false;
                }
                PnPTable basetab = srcdb.Tables[PnPDatabase.PnPBase];

                if (null == basetab)
                {
                    return false;
                }
                PnPDatabase db = DataLinksManager.GetPnPDatabase();

                AddDerivedTables(db, srcdb, basetab);
                CopyRelationshipTypes(db, srcdb);
               
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Copies each non-system table derived from tab into db and then recurses into it, so a
        /// parent is always in db before its children need it as a base. db must already hold a
        /// PnPBase table. The system table names are built once into a static, case-insensitive set
        /// and are never copied.
        /// </summary>
        internal static void AddDerivedTables(PnPDatabase db, PnPDatabase sourceDb, PnPTable tab)
        {
            try
            {
                if (s_systemTables == null)
                {
                    s_systemTables = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
                    s_systemTables.Add("PnPDataLinks", false);
                    s_systemTables.Add("PnPDrawings", false);
                    s_systemTables.Add("PnPTagRegistries", false);
                    s_systemTables.Add("PnPTagEnlistedColumns", false);
                    s_systemTables.Add(TAGREGISTRYTABLE, false);
                    s_systemTables.Add(PROJECTCATEGORIESTABLE, false);
                    s_systemTables.Add(PROJECTTABLE, false);
                    s_systemTables.Add(DRAWINGCATEGORIESTABLE, false);
                    s_systemTables.Add(PICKLISTTABLE, false);
                    s_systemTables.Add(PICKLISTVALUESTABLE, false);
                    s_systemTables.Add(PROJECTVARIABLESTABLE, false);
                    s_systemTables.Add(TAGFORMATSTABLE, false);
                }

                StringCollection tabnames = tab.DerivedTables;
                foreach (string tabname in tabnames)
                {
                    if (!s_systemTables.ContainsKey(tabname))
                    {
                        PnPTable srctab = sourceDb.Tables[tabname];
                        string basetabname = srctab.BaseTableName;
                        // The base defaults to PnPBase. If, for example, source table Child names
                        // Parent as its base, db.Tables["Parent"] is used instead; Parent is there
                        // because it was added at the previous recursion level.
                        PnPTable basetab = db.Tables[PnPDatabase.PnPBase];
                        if (!string.IsNullOrEmpty(basetabname)
                            && string.Compare(basetabname, PnPDatabase.PnPBase, true) != 0)
                        {
                            basetab = db.Tables[basetabname];
                        }

                        PnPTable newtab = null;
                        // An existing target table is reused and keeps its base and abstract flag;
                        // only new tables take the source's base and abstract flag.
                        if (db.Tables.Contains(tabname))
                        {
                            newtab = db.Tables[tabname];
                        }
                        else
                        {
                            newtab = new PnPTable(tabname, basetab, srctab.IsAbstract);
                            db.Tables.Add(newtab);
                        }

                        if (null != newtab)
                        {
                            // Columns are added only when the target has none of that name, so an
                            // existing column keeps its own definition.
                            foreach (PnPColumn pnpcol in srctab.Columns)
                            {
                                if (!newtab.Columns.Contains(pnpcol.Name))
                                {
                                    newtab.Columns.Add((PnPColumn)(pnpcol.Clone()));
                                }
                            }

                            PnPColumn sourcecol = null;

                            string scolname = string.Empty;
                            StringCollection colAttributes = new StringCollection();

                            int iColTabCount = srctab.AllColumns.Count;

                            // Local attributes of every non-system, named column are copied, and
                            // the source values replace values already in the target, even on a
                            // reused table.
                            for (int iColCount = 0; iColCount < iColTabCount; iColCount++)
                            {
                                sourcecol = srctab.AllColumns[iColCount];
                                if (sourcecol != null)
                                {
                                    scolname = sourcecol.Name;
                                    if (!(string.IsNullOrEmpty(scolname) || sourcecol.IsSystem))
                                    {
                                        colAttributes = srctab.GetColumnAttributeNamesLocal(scolname);
                                        foreach (string colattribname in colAttributes)
                                        {
                                            if (!(string.IsNullOrEmpty(colattribname)))
                                                newtab.SetColumnAttribute(scolname, colattribname, srctab.GetColumnAttribute(scolname, colattribname));
                                        }
                                    }
                                }
                            }

                            // Local table attributes are copied with their types, again replacing
                            // any existing values.
                            StringCollection tabattribs = srctab.GetTableAttributeNamesLocal();
                            foreach (string colattribname in tabattribs)
                            {
                                if (!(string.IsNullOrEmpty(colattribname)))
                                {
                                    newtab.SetTableAttribute(colattribname, srctab.GetTableAttributeValue(colattribname), srctab.GetTableAttributeType(colattribname));
                                }
                            }

                            AddDerivedTables(db, sourceDb, srctab);
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds only relationship types whose name the target doesn't have, so existing types are
        /// left as they are. Each new type gets copies of the role types and properties. A role
        /// whose related table is missing in the target points at PnPBase instead.
        /// </summary>
        internal static void CopyRelationshipTypes(PnPDatabase db, PnPDatabase sourceDb)
        {
            foreach (PnPRelationshipType rel in sourceDb.RelationshipTypes)
            {
                if (!db.RelationshipTypes.Contains(rel.Name))
                {
                    PnPRelationshipType newRel = new PnPRelationshipType(rel.Name);
                    foreach (PnPRoleType roleType in rel.RoleTypes)
                    {
                        string tabname = roleType.RelatedTable;
                        if (!db.Tables.Contains(roleType.RelatedTable))
                            tabname = PnPDatabase.PnPBase;

                        PnPRoleType rt = new PnPRoleType(roleType.Name, tabname, roleType.Cardinality);
                        newRel.RoleTypes.Add(rt);
                    }

                    foreach (PnPRelationshipProperty rps in rel.Properties)
                    {
                        PnPRelationshipProperty prp = new PnPRelationshipProperty(rps.Name, rps.PropertyType, rps.Length);
                        newRel.Properties.Add(prp);
                    }

                    db.RelationshipTypes.Add(newRel);
                }
            }
        }

        #region Project Variables
        private Dictionary<string, string> m_projvars;
        #endregion

        #region Import Export Settings

        /// <summary>
        /// A plain field accessor: no load or timestamp check, and it stays null until a value is
        /// assigned.
        /// </summary>
        public PnPImportExportMapCollection ImportExportMaps
        {
            get
            {
                return m_importExportMaps;
            }
            set
            {
                m_importExportMaps =  value;
            }
        }
        #endregion
    }
}
