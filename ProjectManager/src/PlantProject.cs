/*
 * Keeps a plant project described by a Project.xml file: its name, description and version pair,
 * named project parts, named part directories, an attached document server, and a per-culture
 * string table reader. LoadProject reads the XML in a fixed order: header elements, an optional
 * persistent-cache check, the parts (each built by the factory registered under its name), the
 * document server, an optional sign-in, the part directories, and then the string reader, which
 * needs the parts in place. Save rebuilds the XML from the object's state and saves each part
 * along the way. Several methods treat a null or DocumentServerDefault server as "no server":
 * upload, download, enable, disable, and comparing local and server string tables. Events pass
 * errors, drawing-add progress, sign-in failures and download progress on to subscribers. Load,
 * CreateProject and Close also configure the process-wide CommonFileArea.Area.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using Autodesk.ProcessPower.PnPProject;
using Autodesk.ProcessPower.ProjectManager.Migration;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.Common;
using System.Xml.XPath;
using HostApplicationServices = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices;
using AAR = Autodesk.AutoCAD.Runtime;


namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The constructor is private, so within this class instances come only from MakePlantProject,
    /// CreateProject, LoadProject and LoadProjectPartial, each starting from the same empty state.
    /// </summary>
    public class PlantProject
    {
        /// <summary>
        /// STRINGTABLES names the folder next to Project.xml that holds the per-culture
        /// customization string tables; InitializeStringReader, CreateStringTableDir, Load and
        /// LoadPartial all build their paths from it.
        /// </summary>
        protected static string STRINGTABLES = "StringTables";
        internal static string PICKLISTTABLE = "PnPPicklists";
        internal static string PICKLISTNAMECOLUMN = "PicklistName";
        internal static string PICKLISTDISPLAYNAMECOLUMN = "DisplayName";
        internal static string PICKLISTTYPECOLUMN = "PicklistType";
        internal static string PICKLIST_ISREADONLY_COLUMN = "IsReadOnly";
        internal static string PICKLISTVALUESTABLE = "PnPPicklistValues";
        internal static string PICKLISTIDCOLUMN = "PicklistId";
        internal static string PICKLISTVALUECOLUMN = "PicklistValue";
        internal static string PICKLISTVALUEDESCRIPTIONCOLUMN = "PicklistValueDescription";
        internal static string PROJECTTABLE = "PnPProject";
        protected static string PROJECTSTANDARDCOLUMN = "Project_Standard";
        internal static string DRAWINGSTABLE = "PnPDrawings";
        internal static string CONNECTORSTABLE = "Connectors";
        internal static string TITLECOLUMN = "Title";
        internal static string PATHCOLUMN = "Path";
        internal static string DWGNAMECOLUMN = "Dwg Name";
        internal static string ACQUISITIONCOLUMN = "AcquisitionProperties";
        protected static string GENERALCATEGORY = "General";
        /// <summary>
        /// File name, relative to the project folder, that EnableDocumentManagement and
        /// LoadProjectFromServer serialize the document server into. Save writes it as the
        /// DocumentServer Url attribute, and Load combines that Url with the project folder to
        /// rebuild the server.
        /// </summary>
        internal static string DocumentServerSlnk = "DocumentServer.slnk";

        /// <summary>
        /// CreateProject places the new project file under this name directly inside the given
        /// project folder.
        /// </summary>
        private const string PROJECTXML = "Project.xml";

        #region Private Variables
        // simple properties
        string m_strName;
        string m_strDesc;
        string m_strVersion;
        string m_strVersionMinor;
        string m_strFileName;
        /// <summary>
        /// Stays empty until InitializeStringReader sets it. While it is empty,
        /// CreateStringTableDir and LoadStringsTableFile do nothing and return false, which is the
        /// state after a partial load.
        /// </summary>
        string m_StringsTableDirectory = string.Empty;
        
        // complex properties
        ProjectPartCollection m_projParts;
        DataLinksManagerCollection m_dlms;
        /// <summary>
        /// Maps a part directory name to its resolved FileHelper. Load fills it from
        /// ProjectPartDirectories, and Save writes every entry back, keyed by the same name.
        /// </summary>
        Dictionary<string, FileHelper> m_projPartDirs;
        AppStringTableReader m_stringTable;
        /// <summary>
        /// Set once LoadStringsTableFile has configured m_stringTable, so later calls keep the
        /// existing reader; GetSettingsFromDocumentServer clears it to force a rebuild.
        /// </summary>
        bool m_bIsStringTableLoaded;
        //store username and password, which is passed when
        //Vault project is open.
        string m_username;
        /// <summary>
        /// Holds whatever credentials Load was given. Load passes them to ValidatePersistentCache,
        /// and the Username and Password properties return them; a partial load leaves both null.
        /// </summary>
        string m_password;

        bool m_bMixedMetric;
        bool m_bMappingModified;

        // this field will be stored in the project xml file to 
        // indicate what document server this project is using
        // ahead of loading it.

        // database links
        DocumentServer m_docsrv = new DocumentServerDefault();

        // event object
        ProjectErrorEventHandler m_errorOccurredEvent;
        DrawingBeginAddEventHandler m_beginAddHandler;
        DrawingEndAddEventHandler m_endAddHandler;
        /// <summary>
        /// Static, so handlers added to UnableToSignInDocumentManager hear sign-in failures raised
        /// through any PlantProject instance, and they stay attached until they are removed
        /// explicitly.
        /// </summary>
        static UnableToSignInDocumentManagerEventHandler m_unableToSignInHandler;
        DocFileDownloadingEventHandler m_docDwonloadingEvent;
        ShowDownloadProgressEvenHandler m_ShowDownloadProgressEvent;
        HideDownloadProgressEvenHandler m_HideDownloadProgressEvent;        
        
        #endregion

        /// <summary>
        /// Returns null when no real server is attached (the default server counts as none) or when
        /// any step throws. Otherwise it returns the folder path given back by the server's
        /// DownloadIsoStyles for this project's server-side project and the local project folder.
        /// </summary>
        public string DownloadIsoStyles()
        {
            string stylesFolder = null;
            if (m_docsrv != null && !(m_docsrv is DocumentServerDefault))
            {
                try
                {
                    DocProject docprj = m_docsrv.GetDocProject(this);
                    string projectFolder = ProjectFolderPath;
                    stylesFolder = m_docsrv.DownloadIsoStyles(docprj, projectFolder);
                }
                catch {}
            }
            return stylesFolder;
        }

        /// <summary>
        /// Uses the same guard and the same exception swallowing as DownloadIsoStyles: the result
        /// stays null unless a non-default server answers without throwing.
        /// </summary>
        public string GetProjectStyleFolderURN(string styleName)
        {
            string urn = null;
            if (m_docsrv != null && !(m_docsrv is DocumentServerDefault))
            {
                try
                {
                    urn = m_docsrv.GetProjectStyleFolderURN(styleName);
                }
                catch {}
            }
            return urn;
        }

        public bool IsCloudProject()
        {
            // The name comparison ignores case, so a server named "Cloud" or "CLOUD" also counts.
            // DocumentService builds a default server when the field is null, so Name is always
            // read from some object.
            if (DocumentService != null && String.Compare(DocumentService.Name, "cloud", true) == 0)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Starts with empty part, directory and data-link collections and the default document
        /// server from the field initializer; names, versions and FileName stay null until a load,
        /// create or setter fills them.
        /// </summary>
        private PlantProject()
        {
            m_projParts = new ProjectPartCollection();
            m_projPartDirs = new Dictionary<string, FileHelper>();
            m_dlms = new DataLinksManagerCollection();
        }

        /// <summary>
        /// Returns an empty project; the argument is discarded.
        /// </summary>
        public static PlantProject MakePlantProject(string def)
        {
            // Not used
            // def can have server locator as part of the projectname.
            def = null;
            return new PlantProject();
        }

        /// <summary>
        /// This event is the first event that reports an error during project lifetime
        /// at where the error is first detected. Catch-all handling .. all kind of
        /// errors, e.g. cannot read file
        /// </summary>
        public event ProjectErrorEventHandler ErrorOccurred
        {
            add { m_errorOccurredEvent += value; }
            remove { m_errorOccurredEvent -= value; }
        }
        /// <summary>
        /// Within this class only Load raises it, when signing in to the document server throws;
        /// the exception travels inside the args instead of stopping the load.
        /// </summary>
        internal void FireErrorOccurred(ProjectErrorOccurredEventArgs args)
        {
            if (m_errorOccurredEvent != null)
                m_errorOccurredEvent(this, args);
        }

        public event DrawingBeginAddEventHandler DrawingBeginAdd
        {
            add { m_beginAddHandler += value; }
            remove { m_beginAddHandler -= value; }
        }
        /// <summary>
        /// Args are built only when at least one handler is attached, so an unobserved add costs
        /// nothing beyond the null check.
        /// </summary>
        internal void FireDrawingBeginAdd(Project prj, string dwgname)
        {
            if (m_beginAddHandler == null)
                return;
            DrawingBeginAddEventArgs args = new DrawingBeginAddEventArgs(prj, dwgname);
            m_beginAddHandler(this, args);
        }

        public event DrawingEndAddEventHandler DrawingEndAdd
        {
            add { m_endAddHandler += value; }
            remove { m_endAddHandler -= value; }
        }
        /// <summary>
        /// Like FireDrawingBeginAdd, this skips building args when nobody listens; bSuccess is
        /// passed through unchanged to the handlers.
        /// </summary>
        internal void FireDrawingEndAdd(Project prj, string dwgname, bool bSuccess)
        {
            if (m_endAddHandler == null)
                return;
            DrawingEndAddEventArgs args = new DrawingEndAddEventArgs(prj, dwgname, bSuccess);
            m_endAddHandler(this, args);
        }

        /// <summary>
        /// This event can be handled to get asked to provide a credential for
        /// accessing a document server.  It is re-wired to the DocumentServer
        /// object's UnableToSignIn event internally.
        /// </summary>
        public static event UnableToSignInDocumentManagerEventHandler UnableToSignInDocumentManager
        {
            add { m_unableToSignInHandler += value; }
            remove { m_unableToSignInHandler -= value; }
        }
        /// <summary>
        /// Passes on the sender it received rather than this project. In the Load path that is
        /// whatever the document server raised its UnableToSignIn event with, so static subscribers
        /// see the originating server.
        /// </summary>
        internal void FireUnableToSignIn(object sender, UnableToSignInEventArgs args)
        {
            if (m_unableToSignInHandler == null)
                return;
            m_unableToSignInHandler(sender, args);
        }

        /// <summary>
        /// The following two event handlers are used to track progress of
        /// long running download operations.  The Show and Hide events let you
        /// implement progress bars to indicated download activity if required.
        /// You may also implement the FileDownloading event to receive a
        /// cancellation event.
        /// </summary>
        public event DocFileDownloadingEventHandler DocFileDownloading
        {
            add { m_docDwonloadingEvent += value; }
            remove { m_docDwonloadingEvent -= value; }
        }
        /// <summary>
        /// Virtual so a derived class can change how download notifications are raised; the base
        /// version raises the event with this project as sender when handlers exist.
        /// </summary>
        internal virtual void FireDocFileDownloading(DocFileDownloadingEventArgs args)
        {
            if (m_docDwonloadingEvent != null)
                m_docDwonloadingEvent(this, args);
        }
        public event ShowDownloadProgressEvenHandler ShowDownloadProgress
        {
            add { m_ShowDownloadProgressEvent += value; }
            remove { m_ShowDownloadProgressEvent -= value; }
        }
        internal virtual void FireShowDownloadProgress(DownloadProgressEventArgs args)
        {
            if (m_ShowDownloadProgressEvent != null)
                m_ShowDownloadProgressEvent(this, args);
        }
        public event HideDownloadProgressEvenHandler HideDownloadProgress
        {
            add { m_HideDownloadProgressEvent += value; }
            remove { m_HideDownloadProgressEvent -= value; }
        }
        internal virtual void FireHideDownloadProgress(DownloadProgressEventArgs args)
        {
            if (m_HideDownloadProgressEvent != null)
                m_HideDownloadProgressEvent(this, args);
        }

        #region Public Properties
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        public string Description
        {
            get { return m_strDesc; }
            set { m_strDesc = value; }
        }

        public string Version
        {
            get { return m_strVersion; }
            set { m_strVersion = value; }
        }

        public string VersionMinor
        {
            get { return m_strVersionMinor;}
            set { m_strVersionMinor = value; }
        }

        /// <summary>
        /// Written by CreateProject, by InitializeStringReader, by Load at its very end and by
        /// Save(string) after a successful write; ProjectFolderPath and the parameterless Save both
        /// depend on it.
        /// </summary>
        public string FileName
        {
            get { return m_strFileName; }
            set { m_strFileName = value; }
        }

        /// <summary>
        /// Computed from FileName on every read, and null while FileName is null. For
        /// C:\Plant\Project.xml it gives C:\Plant, the folder that string tables, part paths and
        /// the server link file are located from.
        /// </summary>
        public string ProjectFolderPath
        {
            get
            {
                // root directory (where xml file resides in)
                return Path.GetDirectoryName(FileName);
            }
        }
        /// <summary>
        /// Only CreateProject sets this flag. Load and LoadPartial never assign it and Save does
        /// not write it, so a project read back from disk reports false.
        /// </summary>
        public bool MixedMetric
        {
            get
            {
                return m_bMixedMetric;
            }
            private set {
                m_bMixedMetric = value;
            }
        }
        public bool IsMappingModified
        {
            get { return m_bMappingModified; }
            set { m_bMappingModified = value; }
        }
        public ProjectPartCollection ProjectParts
        {
            get { return m_projParts; }
        }

        public DataLinksManagerCollection DataLinksManagers
        {
            get { return m_dlms; }
        }

        /// <summary>
        /// Returns the live dictionary itself, so entries a caller adds or removes are written by
        /// the next Save.
        /// </summary>
        public Dictionary<string, FileHelper> ProjectPartDirectories
        {
            get { return m_projPartDirs; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Based on the input Database Instance, this function returns the name used in the plant project.
        /// Internally, this function searches through all the project parts and for each project part calls
        /// IsDatabaseInstanceEqual which check if the database instance input is equal to the database instance
        /// of the project part.
        /// </summary>
        /// <param name="prj">
        /// The database instance which will be searched to get its project part name.
        /// </param>
        public string ProjectPartName(Project prj)
        {
            // A null part yields an empty string instead of a lookup in the part collection.
            String ret = string.Empty;
            if (prj != null)
            {
                ret = m_projParts.ProjectPartName(prj);
            }            
            return ret;            
        }

        public string Username
        {
            get { return m_username; }
        }
        public string Password
        {
            get { return m_password; }
        }

        /// <summary>
        /// Replaces a null field with a fresh default server on read, so this getter never returns
        /// null. Code that reads m_docsrv directly, such as Save, can still see null, for instance
        /// during the first Save inside EnableDocumentManagement.
        /// </summary>
        public DocumentServer DocumentService
        {
            get
            {
                if(m_docsrv == null)
                    m_docsrv = new DocumentServerDefault();
                return m_docsrv;
            }
            // Only stores the server; no sign-in, serialization or save happens here, unlike
            // EnableDocumentManagement and DisableDocumentManagement.
            [EditorBrowsable(EditorBrowsableState.Never)]
            [Browsable(false)]
            set
            {
                m_docsrv = value;
            }
        }
        #endregion

        #region Static Public Methods
        /// <summary>
        /// Looks under the current user's CurrentProject key, below the host application's product
        /// root, for a value named after this process id. Each running process can record its own
        /// project this way; for process id 4312 the value name is "4312". Returns an empty string
        /// when no such value exists.
        /// </summary>
        static string ReadProjectPathFromRegistry()
        {
            Process p = Process.GetCurrentProcess();
            string pidString = p.Id.ToString();

            // P85 vrt project id registry location
            string projectRegKey = HostApplicationServices.Current.UserRegistryProductRootKey + "\\ProcessPower\\CurrentProject";
            // Use this call to register even if not found
            using (AAR.RegistryKey projk = AAR.Registry.CurrentUser.CreateSubKey(projectRegKey))
            {
                // CreateSubKey opens the key and creates it if it is absent, so a missing key
                // gives a null value here instead of an exception.
                object oRegData = projk.GetValue(pidString);
                if (oRegData == null)
                {
                    return String.Empty;
                }
                else
                {
                    return oRegData.ToString();
                }
            }
        }

        ///<summary>
        ///Returns current valid project from the registry or empty string if no valid
        ///project exists
        ///</summary>
        public static string DefaultProject
        {
            // Prefers the entry for this process. Only when that is null or empty does it fall
            // back to the key's default unnamed value, and it returns an empty string when neither
            // exists.
            get
            {
                string projectRegKey = HostApplicationServices.Current.UserRegistryProductRootKey + "\\ProcessPower\\CurrentProject";

                string projectFile = ReadProjectPathFromRegistry();

                //If we cannot read the valid project from the registry then we fall back to read from the def fault project in the registry
                if (String.IsNullOrEmpty(projectFile))
                {
                    //legacy support project pointed to in the registry
                    using (AAR.RegistryKey projk = AAR.Registry.CurrentUser.CreateSubKey(projectRegKey))
                    {
                        // A null value name reads the key's default value rather than a named one.
                        object oRegData = projk.GetValue((string)null);
                        if (oRegData != null)
                        {
                            projectFile = oRegData.ToString();
                        }
                    }
                }
                return projectFile;
            }
        }

        public static bool IsValidProjectFile(string strFileName, out string strVersion)
        {
            return IsValidProjectFile(strFileName, out strVersion, String.Empty, String.Empty);
        }

        /// <summary>
        /// Fully loads the project, which may purge persistent cache files and create the
        /// StringTables folder, then asks each part whether its own file is valid, stopping at the
        /// first that is not. A project with no parts counts as valid. The project is closed before
        /// returning, and exceptions from loading propagate to the caller without strVersion being
        /// assigned.
        /// </summary>
        public static bool IsValidProjectFile(string strFileName, out string strVersion, string username, string password)
        {
            bool bAnyInvalid = false;

            PlantProject plantProject = PlantProject.LoadProject(strFileName, true, username, password);
            strVersion = plantProject.Version;
            if (plantProject.ProjectParts.Count > 0)
            {
                foreach (Project prj in plantProject.ProjectParts)
                {
                    if (!prj.IsValidProjectFile())
                    {
                        bAnyInvalid = true;
                        break;
                    }
                }
            }
            plantProject.Close();            
            return !bAnyInvalid;
        }

        /// <summary>
        /// This function determines if the project is valid or not based on its version while
        /// not marking Project parts as valid or not.
        /// </summary>
        /// <param name="strFileName">
        /// Project Xml file which is to be checked for its version
        /// </param>
        public static bool IsValidProjectFile(string strFileName)
        {
            string strVersion = string.Empty;
            return IsValidProjectFile(strFileName, out strVersion);
        }
        #endregion

        /// <summary>
        /// Returns the major and minor version strings, each defaulting to "0" when its element is
        /// absent. Two empty strings come back when the existence check fails or the XML cannot be
        /// loaded, so callers can tell an unreadable file from version "0".
        /// </summary>
        public static Tuple<string, string> GetProjectVersion(string strFileName)
        {
            if (!FileExistsChecker.FileExists(strFileName, 3000))
            {
                return new Tuple<string, string>(String.Empty, String.Empty);
            }
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(strFileName);
                return new Tuple<string, string>(GetDocElement(xDoc, "ProjectVersion","0"),GetDocElement(xDoc, "ProjectVersionMinor","0"));
            }
            catch
            { 
            }
            return new Tuple<string, string>(String.Empty, String.Empty); 
        }

        /// <summary>
        /// This method is used to create a plant project in memory. The plant project
        /// is associated with newly created drawings and their project parts in memory.
        /// No project parts will be saved to disk.  It is work in progress until
        /// the PlantProject::Save method is called.
        /// </summary>
        public static PlantProject CreateProject(
            string strProjName, string strProjDesc, string strProjDir,
            bool bMixedMetric, 
            Dictionary<string, string> dwgDirs,
            Dictionary<string, PnPDatabaseLink> sCacheDatabases,
            PlantProject tmpProj)
        {
            PlantProject _plantProject = null;

            try
            {
                _plantProject = new PlantProject();
                // Create a ProjectPart object
                _plantProject.Name = strProjName;
                _plantProject.Description = strProjDesc;
                // FileName is the project folder plus Project.xml. The string reader set up next
                // runs before any part is added, so LoadStringsTableFile finds no PnId part and
                // sets no standard override; its loaded flag then stops later calls from
                // rebuilding the reader.
                _plantProject.FileName = Path.Combine(strProjDir, PROJECTXML);
                // The new project reads its localized strings as a fully loaded one does.
                _plantProject.InitializeStringReader(null, _plantProject.FileName);
                // The version pair comes from the migration helper's current constants, not from
                // tmpProj.
                _plantProject.Version = PnPProjectMigrationHelper.VERSION_CURRENT;
                _plantProject.VersionMinor = PnPProjectMigrationHelper.MINOR_VERSION_CURRENT;

                _plantProject.MixedMetric = bMixedMetric;

                // Each template part in tmpProj produces a new part only when a factory is
                // registered under its part name; template parts without a factory are left out of
                // the new project without any error.
                foreach (Project prj in tmpProj.ProjectParts)
                {
                    PnPDatabaseLink sDB = null;
                    string strDir = string.Empty; // Drawing Folder
                    string prjpartname = tmpProj.ProjectPartName(prj);

                    // A name missing from either dictionary leaves sDB or strDir null. A null or
                    // empty drawing folder falls back to the project folder, so a part absent from
                    // dwgDirs gets strProjDir as its DrawingFolder.
                    sCacheDatabases.TryGetValue(prjpartname, out sDB);
                    dwgDirs.TryGetValue(prjpartname, out strDir);
                    if (string.IsNullOrEmpty(strDir))
                    {
                        strDir = strProjDir;
                    }

                    PnPProjectPartFactory factory = PnPProjectPartFactoryRegistry.GetFactory(prjpartname);
                    if(factory!=null)
                    {
                        CreateProjectSettings cps = new CreateProjectSettings();
                        cps.Name = strProjName;
                        cps.Description = strProjDesc;
                        cps.ProjectFolder = strProjDir;
                        cps.DrawingFolder = strDir;
                        cps.DatabaseLink = sDB;
                        cps.Template = prj;
                        cps.Owner = _plantProject;

                        // Create final Project object                        
                        Project prjproj = factory.CreateProject(cps);
                        // Parts are keyed by the template's part name, which Save later writes as
                        // each ProjectPart's name attribute.
                        _plantProject.ProjectParts.Add(prjpartname, prjproj);
                    }
                }

                // Writes Project.xml under the new folder and calls Save on every part created
                // above.
                _plantProject.Save(_plantProject.FileName);
                
                CommonFileArea.Area.Clear();
            }
            catch (Exception e)
            {
                throw e;
            }

            return _plantProject;
        }

        public static PlantProject LoadProject(string strFileName, bool bFullLoad, string username, string password)
        {
            return LoadProject(strFileName, bFullLoad, username, password, null, null);
        }
        /// <summary>
        /// Load runs on a fresh instance. If it throws, the partly loaded instance is closed, so
        /// parts already opened are closed and the service is signed out, with errors from Close
        /// ignored; then the original exception is rethrown. Elapsed milliseconds, measured with
        /// Environment.TickCount, go to Trace.
        /// </summary>
        public static PlantProject LoadProject(
            string strFileName, bool bFullLoad, string username, string password,
            DocLogIn login, string docauth)
        {
            // Create another plant
            PlantProject newPrj = null;
            int tstart = Environment.TickCount;

            Trace.WriteLine("==================================================");
            Trace.WriteLine(string.Format("API.PlantProject.Loading <{0}> {1} .....", strFileName, bFullLoad ? "Full" : "Partial"));
            try
            {
                newPrj = new PlantProject();
                // this method can load from file path (strFileName)
                // or from server locator.
                newPrj.Load(strFileName, bFullLoad, username, password, login, docauth);
            }
            catch (Exception e)
            {
                try
                {
                    newPrj.Close();
                }
                catch { }
                newPrj = null;
                throw e;
            }

            int tdone = Environment.TickCount;
            Trace.WriteLine(string.Format("API.PlantProject.Load {0} = {1} ms.", bFullLoad ? "Full" : "Partial", (tdone - tstart)));
            Trace.WriteLine("==================================================");
            Trace.Flush();

            return newPrj;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public void ReloadProject()
        {
            foreach (Project proj in ProjectParts)
            {
                proj.DiscardChanges();
            }
        }

        public string StringsTableDirectory
        {
            get { return m_StringsTableDirectory; }
            internal set { m_StringsTableDirectory = value; }
        }
        #region Private, Internal, Protected Methods
        /// <summary>
        /// Sets StringsTableDirectory to the StringTables folder beside the project file.
        /// Directory.GetParent of a file returns its containing folder, so C:\Plant\Project.xml
        /// gives C:\Plant\StringTables. It also overwrites m_strFileName, tries to create the
        /// folder, and returns whether this call configured the reader; that is false if the reader
        /// was already loaded.
        /// </summary>
        private bool InitializeStringReader(XmlDocument oXmlDoc, string sPlantProjectXmlFile)
        {
            // String Table directory is always at level above PlantProject xml file.
            // Strings.xml file will be present under the StringTable Directory.
            DirectoryInfo oDirectoryInfo = Directory.GetParent(sPlantProjectXmlFile);
            StringsTableDirectory = string.Format("{0}\\{1}", oDirectoryInfo.FullName, STRINGTABLES);
            m_strFileName = sPlantProjectXmlFile;
            bool bDirCreated = CreateStringTableDir();
            return LoadStringsTableFile();
        }

        /// <summary>
        /// Returns false without creating anything when no string table directory is known, when
        /// the project folder equals the machine's vertical environment path, or when creation
        /// throws. Returns true when the folder already exists or was created.
        /// </summary>
        private bool CreateStringTableDir()
        {
            if (string.IsNullOrEmpty(StringsTableDirectory))
            {
                return false;
            }            
            string projDir = Path.GetDirectoryName(m_strFileName);
            string strVertEnvPath = RegUtils.GetLocalMachineVerticalEnvPath();
            if (!string.IsNullOrEmpty(strVertEnvPath))
            {
                // Trailing separators are trimmed so that an environment path of "C:\Env\"
                // compares equal to a project folder of "c:\env"; the comparison also ignores
                // case.
                strVertEnvPath = strVertEnvPath.TrimEnd('\\', '/');
            }
            if (string.Equals(strVertEnvPath, projDir, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            // String Table directory is always at level above PlantProject xml file.
            // Strings.xml file will be present under the StringTable Directory.
            DirectoryInfo oDirectoryInfo = Directory.GetParent(m_strFileName);

            // Rebuilds the same path that InitializeStringReader stored in StringsTableDirectory.
            string sStringTablePath = string.Format("{0}\\{1}", oDirectoryInfo.FullName, STRINGTABLES);
            try
            {
                if (!Directory.Exists(sStringTablePath))
                {
                    Directory.CreateDirectory(sStringTablePath);
                }            
            }
            catch (Exception)
            {
                return false;
            }            
            return true;
        }

        public AppStringTableReader GetStringTableReader()
        {
            return m_stringTable;
        }

        /// <summary>
        /// Builds a new reader once per load. The translation file is DisplayNames.xml in the
        /// UI-culture subfolder of the vertical environment path, and the customization file is
        /// &lt;culture&gt;.xml in the project's StringTables folder. For culture en-US and project
        /// folder C:\Plant, these give &lt;env&gt;\en-US\DisplayNames.xml and
        /// C:\Plant\StringTables\en-US.xml. This method does not check that either file exists.
        /// </summary>
        private bool LoadStringsTableFile()
        {
            if (!m_bIsStringTableLoaded && !string.IsNullOrEmpty(StringsTableDirectory))
            {
                CultureInfo ci = CultureInfo.CurrentUICulture;
                String strVertEnvPath = RegUtils.GetLocalMachineVerticalEnvPath();
                string sDefaultStringsTableFile = Path.Combine(strVertEnvPath, ci.Name, "DisplayNames.xml");
                string sProjectStringTableFile = Path.Combine(StringsTableDirectory, ci.Name + ".xml");
                m_stringTable = new AppStringTableReader();

                string projectstyle = string.Empty;
                string projectstandard = string.Empty;
                // The override depends on the PnId part's project standard; without that part the
                // standard stays empty and no override is set.
                if (m_projParts.Contains("PnId"))
                {
                    Project pid = m_projParts["pnid"];
                    if (pid != null)
                    {
                        projectstandard = pid.ProjectStandardAsString;
                    }
                }

                // Lowercases the standard and maps four known names to a short style code.
                // "eISO_Metric" becomes "eiso_metric" and selects ISO; any other value, including
                // an empty one, leaves projectstyle empty and the reader without an override.
                switch (projectstandard.ToLower())
                {
                    case "edin_metric": projectstyle = "DIN"; break;            
                    case "eisa_imperial": projectstyle = "ISA"; break;                
                    case "eiso_metric": projectstyle = "ISO"; break;                
                    case "ejis_metric": projectstyle = "JIS"; break;                                
                }

                if (!string.IsNullOrEmpty(projectstyle))
                {
                    m_stringTable.Override = projectstyle;
                }
                m_stringTable.TranslationFile = sDefaultStringsTableFile;
                m_stringTable.CustomizationFile = sProjectStringTableFile;
                m_bIsStringTableLoaded = true;
                return true;
            }
            return false;
        }

        
        public void Load(string strFileName, bool bFullLoad, string username, string password)
        {
            Load(strFileName, bFullLoad, username, password, null, null);
        }

        /// <summary>
        /// Reads the file in a fixed order and times each stage for the trace line. When the
        /// version equals either PRJ_VERSION_0 or PRJ_VERSION_1, everything after the header is
        /// skipped, leaving no parts, no directories and the default server. A partial load skips
        /// cache validation, sign-in and the string reader.
        /// </summary>
        public void Load(string strFileName, bool bFullLoad, string username, string password, DocLogIn login, string docurl)
        {
            int t0 = 0, t1 = 0, t2 = 0, t3 = 0, t4 = 0;

            m_username = username;
            m_password = password;

            // load the xml file                        
            if (!System.IO.File.Exists(strFileName))
            {
                string strErrMsg = LocalResources.IDS_ERR_PROJECT_NOT_EXISTS;
                throw new Exception(String.Format(strErrMsg, strFileName));
            }

            t0 = Environment.TickCount;

            XmlDocument oXmlDoc = new XmlDocument();
            oXmlDoc.Load(strFileName);

            // When the XML names any server other than Default, the shared file area is cleared
            // and stops collecting both resolved and unresolved paths before parts load, so the
            // part loads below gather neither.
            if (IsDocumentManagementEnabled(oXmlDoc))
            {                
                //when document management is enabled set the collecting
                //resolved paths to false since it is not required and may be prohibitive
                CommonFileArea.Area.Clear();
                CommonFileArea.Area.CollectingResolvedPaths = false;
                CommonFileArea.Area.StopCollectUnresolvedPaths();
            }
            
            XmlNode oNode = null;
            // ProjectName and ProjectDescription must be present: SelectSingleNode returns null
            // for a missing element, and reading InnerText then throws NullReferenceException,
            // which LoadProject handles by closing and rethrowing.
            oNode = oXmlDoc.DocumentElement.SelectSingleNode("ProjectName");
            m_strName = oNode.InnerText;
            oNode = oXmlDoc.DocumentElement.SelectSingleNode("ProjectDescription");
            m_strDesc = oNode.InnerText;
            // A missing ProjectVersion becomes "0". A missing ProjectVersionMinor leaves the field
            // as it was (null on a new instance), unlike LoadPartial, which sets "0".
            oNode = oXmlDoc.DocumentElement.SelectSingleNode("ProjectVersion");
            if (oNode != null)
                m_strVersion = oNode.InnerText;
            else
                m_strVersion = "0";
            oNode = oXmlDoc.DocumentElement.SelectSingleNode("ProjectVersionMinor");
            if (oNode != null)
                m_strVersionMinor = oNode.InnerText;

            // determine project directory from the full file path
            String strProjectDir = Path.GetDirectoryName(strFileName);
            string StringTablePath = Path.Combine(strProjectDir, STRINGTABLES);

            t1 = Environment.TickCount;
            // base on project version, get the corresponding project object
            if (m_strVersion != PnPProjectUtils.PRJ_VERSION_0 && m_strVersion != PnPProjectUtils.PRJ_VERSION_1)
            {
                if (bFullLoad)
                {
                    // Cache validation runs before any part is loaded, so any purge it triggers is
                    // finished before the first part's Load call.
                    ValidatePersistentCache(oXmlDoc, strFileName, strProjectDir, m_strVersion, username, password);
                }
                XmlNodeList projectPartsList = oXmlDoc.DocumentElement.SelectNodes("ProjectParts/ProjectPart");
                // Each ProjectPart with a name attribute is loaded through its registered factory.
                // Nodes without the attribute, names without a factory, parts whose Load returns
                // false and parts whose file is missing are skipped quietly; other exceptions
                // propagate out of Load.
                foreach (XmlNode xmlNode in projectPartsList)
                {
                    XmlAttribute xmlAttr = null;
                    xmlAttr = (XmlAttribute)xmlNode.Attributes.GetNamedItem("name");
                    if (xmlAttr != null)
                    {
                        CommonFileArea.Area.CurrentFile = strFileName;
                        string resolvedFile = FileHelper.ResolveFileName(strProjectDir, xmlNode);
                        // A resolved path with no folder component, such as "PnId.xml", is taken
                        // as relative to the project folder and becomes C:\Plant\PnId.xml.
                        if (string.IsNullOrEmpty(Path.GetDirectoryName(resolvedFile)))
                        {
                            resolvedFile = Path.Combine(strProjectDir, resolvedFile);
                        }
                        string prjpartname = xmlAttr.Value;
                        Project prj = null;
                        PnPProjectPartFactory factory = PnPProjectPartFactoryRegistry.GetFactory(prjpartname);
                        if (factory != null)
                        {
                            prj = factory.CreateInstance();
                        }
                        try
                        {
                            if (prj != null)
                            {
                                // The owner is set before Load, so the part already refers to this
                                // project while it loads.
                                prj.OwnerPlantProject = this;
                                if (prj.Load(resolvedFile, bFullLoad))
                                {
                                    // Only parts whose Load returned true are added, keyed by the
                                    // name from the XML.
                                    m_projParts.Add(prjpartname, prj);
                                }
                            }
                        }
                        catch (FileNotFoundException)
                        {
                            // ok
                        }
                    }
                }                

                try
                {
                    // initialize document server
                    oNode = oXmlDoc.DocumentElement.SelectSingleNode("DocumentServer");
                    // Without a DocumentServer element or its attributes, the name is Default and
                    // the url is empty, and an unregistered name falls back to the default
                    // factory. The url is combined with the project folder, so
                    // "DocumentServer.slnk" gives C:\Plant\DocumentServer.slnk and an empty url
                    // gives C:\Plant itself. Factory exceptions propagate out of Load.
                    string servername = "Default";
                    string url = string.Empty;
                    if (oNode != null)
                    {
                        XmlAttribute xmlAttr = oNode.Attributes["Name"];
                        if (xmlAttr != null)
                            servername = xmlAttr.Value;
                        xmlAttr = oNode.Attributes["Url"];
                        if (xmlAttr != null)
                            url = xmlAttr.Value;
                    }

                    PnPDocumentServerFactory docsrvfactory = PnPDocumentServerFactoryRegistry.GetFactory(servername);
                    if (docsrvfactory == null)
                    {
                        // if no document server, use default
                        docsrvfactory = new DocumentServerDefaultFactory();
                    }

                    // relative to project xml file                    
                    string basepath = Path.GetDirectoryName(strFileName);
                    m_docsrv = docsrvfactory.Load(Path.Combine(basepath, url));
                }
                catch
                {
                    throw;
                }

                if (bFullLoad)
                {
                    // Sign-in happens only on a full load, only when a login object or document
                    // URL was given, and only for a non-default server.
                    if (!string.IsNullOrEmpty(docurl) || login != null)
                    {
                        // if the document server needs login, we will want to
                        // sign-in to authenticate the user
                        if (m_docsrv != null && !(m_docsrv is DocumentServerDefault))
                        {
                            try
                            {
                                // The private handler is attached just for this SignIn call, so
                                // sign-in failures reach the static UnableToSignInDocumentManager
                                // subscribers. The finally block detaches it and registers the
                                // project through ManageProject whether or not SignIn threw. A
                                // thrown exception is reported through ErrorOccurred and the load
                                // continues.
                                m_docsrv.UnableToSignIn += new UnableToSignInEventHandler(docsrvUnableToSignIn);
                                m_docsrv.SignIn(login, docurl);
                            }
                            catch (System.Exception e)
                            {
                                // fire the event on error
                                FireErrorOccurred(new ProjectErrorOccurredEventArgs(null, "Failed to sign in document server", e));
                            }
                            finally
                            {
                                m_docsrv.UnableToSignIn -= docsrvUnableToSignIn;
                                // keep track of the projects 
                                m_docsrv.ManageProject(this);
                            }
                        }
                    }
                }

                t2 = Environment.TickCount;

                // create ProjectPartDirectory objects 
                CommonFileArea.Area.CurrentFile = strFileName;
                // Each named ProjectPartDirectory whose resolved directory is non-empty is stored
                // as a FileHelper relative to the project folder. Dictionary.Add throws on a
                // duplicate name, which aborts the load.
                XmlNodeList oNodeList = oXmlDoc.DocumentElement.SelectNodes("ProjectPartDirectories/ProjectPartDirectory");
                foreach (XmlNode xmlNode in oNodeList)
                {
                    string strNodeValue = null;
                    XmlAttribute xmlAttr = null;

                    xmlAttr = (XmlAttribute)xmlNode.Attributes.GetNamedItem("name");
                    if (xmlAttr != null)
                    {
                        strNodeValue = FileHelper.ResolveDirectoryName(strProjectDir, xmlNode);
                        if (!string.IsNullOrEmpty(strNodeValue))
                        {
                            FileHelper pdir = new FileHelper(strProjectDir, strNodeValue);
                            m_projPartDirs.Add(xmlAttr.Value, pdir);
                        }
                    }
                }

                t3 = Environment.TickCount;

                // String tables are set up last, after the parts exist, so LoadStringsTableFile
                // can read the PnId part's project standard for its override.
                if (bFullLoad)
                {
                    // Create Localization support using Room Strings Table  
                    InitializeStringReader(oXmlDoc, strFileName);
                }

                t4 = Environment.TickCount;
                // "xml doc" covers reading the file and header, "prj parts" covers cache
                // validation, parts, server and sign-in, "resolve dirs" is the directory loop, and
                // "string tab" is the reader setup; with t0=1000 and t4=1450 the total is 450 ms.
                Trace.WriteLine(String.Format("Load total = {0} ms, xml doc = {1} ms, prj parts = {2} ms, resolve dirs = {3} ms, string tab = {4} ms", t4 - t0, t1 - t0, t2 - t1, t3 - t2, t4 - t3));
                Trace.Flush();
            }

            // store file name in object
            m_strFileName = strFileName;
        }

        /// <summary>
        /// Examines only the first ProjectPart named PnId (case ignored). If its factory creates a
        /// part and that part reports a mismatching cache version, all persistent cache files are
        /// purged. The method returns right after that node, and a missing part file also ends it
        /// quietly. The temporary part is not added to the project.
        /// </summary>
        internal void ValidatePersistentCache(XmlDocument oXmlDoc, string strFileName, string strProjectDir, string version, string username, string password)
        {
            XmlNodeList projectPartsList = oXmlDoc.DocumentElement.SelectNodes("ProjectParts/ProjectPart");
            foreach (XmlNode xmlNode in projectPartsList)
            {
                XmlAttribute xmlAttr = null;
                xmlAttr = (XmlAttribute)xmlNode.Attributes.GetNamedItem("name");
                if (xmlAttr != null)
                {
                    string prjpartname = xmlAttr.Value;
                    // currently it is only necessary to validate PnId project part.
                    if (String.Compare(prjpartname, "PnId", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        CommonFileArea.Area.CurrentFile = strFileName;
                        string resolvedFile = FileHelper.ResolveFileName(strProjectDir, xmlNode);
                        if (string.IsNullOrEmpty(Path.GetDirectoryName(resolvedFile)))
                        {
                            resolvedFile = Path.Combine(strProjectDir, resolvedFile);
                        }
                        Project prj = null;
                        PnPProjectPartFactory factory = PnPProjectPartFactoryRegistry.GetFactory(prjpartname);
                        if (factory != null)
                        {
                            prj = factory.CreateInstance();
                        }
                        try
                        {
                            if (prj != null)
                            {
                                prj.OwnerPlantProject = this;
                                if (!prj.VerifyPersistentCacheVersion(resolvedFile, version, username, password))
                                {
                                    PurgeCache();
                                }
                            }
                            return;
                        }
                        catch (FileNotFoundException)
                        {
                            // ok
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes files with extension .plc (case ignored) directly inside the PnPPersistentCache
        /// folder under the user's roaming application data. Subfolders are not searched, other
        /// files are kept, a file that cannot be deleted is skipped, and a missing folder means
        /// nothing is done.
        /// </summary>
        internal static void PurgeCache()
        {
            List<FileInfo> persistentFiles = new List<FileInfo>();
            string roamingAppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string pnpPersistentCachePath = Path.Combine(roamingAppDataPath, "Autodesk\\PnPPersistentCache");
            if (Directory.Exists(pnpPersistentCachePath))
            {
                DirectoryInfo dir = new DirectoryInfo(pnpPersistentCachePath);
                foreach (FileInfo file in dir.GetFiles())
                {
                    if (file.Extension.ToLower() == ".plc")
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// True only when a DocumentServer element has a Name other than Default (case ignored). A
        /// missing element or missing Name counts as disabled, matching how Load defaults the
        /// server name to Default.
        /// </summary>
        internal bool IsDocumentManagementEnabled(XmlDocument oXmlDoc)
        {
            XmlNode oNode = oXmlDoc.DocumentElement.SelectSingleNode("DocumentServer");
            if (oNode != null)
            {
                XmlAttribute xmlAttr = oNode.Attributes["Name"];
                if (xmlAttr != null)
                {
                    string docServerName = xmlAttr.Value;
                    if (0 !=String.Compare(docServerName, "Default", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Instance bridge from one server's UnableToSignIn event to the static event; Load
        /// attaches it only around SignIn.
        /// </summary>
        private void docsrvUnableToSignIn(object sender, UnableToSignInEventArgs args)
        {
            FireUnableToSignIn(sender, args);
        }

        /// <summary>
        /// Resets the shared file area to collect resolved paths again, closes and removes every
        /// part, then signs out of the document service. The two halves catch their own exceptions,
        /// so a part that fails to close still lets sign-out run; in that case the parts after it
        /// are not closed and the collection is not cleared.
        /// </summary>
        public void Close()
        {
            try
            {
                if (CommonFileArea.Area != null)
                {
                    CommonFileArea.Area.Clear();
                    CommonFileArea.Area.CollectingResolvedPaths = true;
                }

                // close all project parts
                foreach (Project prj in ProjectParts)
                {
                    prj.Close();
                }

                m_projParts.Clear();
            }
            catch {}

            // close document server, e.g. log out open sessions
            try
            {
                if (DocumentService != null)
                {
                    DocumentService.SignOut();
                }
            }
            catch { }
        }

        /// <summary>
        /// Exceptions from LoadPartial propagate directly here, with no Close of the new instance
        /// as LoadProject does; a partial load opens no part files and no server session.
        /// </summary>
        public static PlantProject LoadProjectPartial(string strFileName)
        {
            PlantProject newPrj = new PlantProject();
            newPrj.LoadPartial(strFileName);
            return newPrj;
        }

        /// <summary>
        /// Reads the header as Load does, except that a missing ProjectVersionMinor becomes "0".
        /// Each named ProjectPart is registered with a null project plus its XML node instead of
        /// being loaded. No version check, directories, server or string tables are handled, so the
        /// default server stays in place.
        /// </summary>
        internal void LoadPartial(string strFileName)
        {
            // load the xml file                        
            if (!System.IO.File.Exists(strFileName))
            {
                string strErrMsg = LocalResources.IDS_ERR_PROJECT_NOT_EXISTS;
                throw new Exception(String.Format(strErrMsg, strFileName));
            }

            // Read XML File
            XmlDocument oXmlDoc = new XmlDocument();
            oXmlDoc.Load(strFileName);

            XmlNode oNode = null;
            oNode = oXmlDoc.DocumentElement.SelectSingleNode("ProjectName");
            m_strName = oNode.InnerText;
            oNode = oXmlDoc.DocumentElement.SelectSingleNode("ProjectDescription");
            m_strDesc = oNode.InnerText;
            oNode = oXmlDoc.DocumentElement.SelectSingleNode("ProjectVersion");            
            if (oNode != null)
                m_strVersion = oNode.InnerText;
            else
                m_strVersion = "0";
            oNode = oXmlDoc.DocumentElement.SelectSingleNode("ProjectVersionMinor");
            if (oNode != null)
                m_strVersionMinor = oNode.InnerText;
            else
                m_strVersionMinor = "0";

            // determine project directory from the full file path
            String strProjectDir = Path.GetDirectoryName(strFileName);
            string StringTablePath = Path.Combine(strProjectDir, STRINGTABLES);

            // create ProjectPart objects
            XmlNodeList projectPartList = oXmlDoc.DocumentElement.SelectNodes("ProjectParts/ProjectPart");
            foreach (XmlNode xmlNode in projectPartList)
            {
                XmlAttribute xmlAttr = null;
                xmlAttr = (XmlAttribute)xmlNode.Attributes.GetNamedItem("name");
                if (xmlAttr != null)
                {
                    string prjpartname = xmlAttr.Value;                    
                    m_projParts.Add(prjpartname, null, xmlNode);
                }
            }

            // store file name in object
            m_strFileName = strFileName;
        }
        #endregion

        /// <summary>
        /// Saves to the current FileName and swallows any exception. EnableDocumentManagement,
        /// DisableDocumentManagement and LoadProjectFromServer therefore receive no sign of
        /// failure; Save(string) lets errors through.
        /// </summary>
        public void Save()
        {
            try
            {
                this.Save(m_strFileName);
            }
            catch {}
        }

        /// <summary>
        /// Rebuilds Project.xml from scratch instead of editing the existing file, so elements not
        /// produced here are not kept. It writes the header, one ProjectPart per part, one
        /// ProjectPartDirectory per entry, and a DocumentServer element only for a non-default
        /// server. FileName changes only after the write succeeds.
        /// </summary>
        public void Save(string strFileName)
        {
            // replace xml file

            XmlDocument oXmlDoc = new XmlDocument();
            // The template root carries only the xsi namespace declaration; every other element is
            // appended below in a fixed order.
            oXmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Project xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />");

            // create ProjectName element
            XmlNode oChildNode = oXmlDoc.CreateElement("ProjectName");
            oChildNode.InnerText = m_strName;
            oXmlDoc.DocumentElement.AppendChild(oChildNode);

            oChildNode = oXmlDoc.CreateElement("ProjectDescription");
            oChildNode.InnerText = m_strDesc;
            oXmlDoc.DocumentElement.AppendChild(oChildNode);

            oChildNode = oXmlDoc.CreateElement("ProjectVersion");
            oChildNode.InnerText = m_strVersion;
            oXmlDoc.DocumentElement.AppendChild(oChildNode);

            oChildNode = oXmlDoc.CreateElement("ProjectVersionMinor");
            oChildNode.InnerText = m_strVersionMinor;
            oXmlDoc.DocumentElement.AppendChild(oChildNode);

            XmlNode oList = oXmlDoc.CreateElement("ProjectParts");
            oXmlDoc.DocumentElement.AppendChild(oList);

            // Create WD Project Element
            foreach (Project wdprj in m_projParts)
            {
                oChildNode = oXmlDoc.CreateElement("ProjectPart");
                oList.AppendChild(oChildNode);
                string sWDPartName = "PnId";
                // The literal "PnId" is replaced at once by the part's name from the collection,
                // so each part is written under the name it was registered with.
                string prjpartname = ProjectPartName(wdprj);
                sWDPartName = prjpartname;// Should be same regardless if it is plant or civil  
                XmlAttribute xmlAttr = oXmlDoc.CreateAttribute("name");
                xmlAttr.Value = sWDPartName;
                oChildNode.Attributes.Append(xmlAttr);

                // Each part file is saved as it is listed, before Project.xml itself is written; a
                // part whose Save throws leaves Project.xml unwritten and FileName unchanged.
                FileHelper.SetPathInXmlnode(oXmlDoc, wdprj.ProjectDirectory, ref oChildNode, wdprj.ProjectXmlFile);

                // save project file
                wdprj.Save();
            }

            // Create Directories Element                
            XmlNode childNode = oXmlDoc.CreateElement("ProjectPartDirectories");
            oXmlDoc.DocumentElement.AppendChild(childNode);

            // Directory paths are based on the folder of the target file, not the current
            // FileName, so saving to a new location writes them against that new folder.
            String strDirectory = Path.GetDirectoryName(strFileName);
            foreach (var pdir in m_projPartDirs)
            {                    
                oChildNode = oXmlDoc.CreateElement("ProjectPartDirectory");
                childNode.AppendChild(oChildNode);

                XmlAttribute xmlAttr = oXmlDoc.CreateAttribute("name");
                xmlAttr.Value = pdir.Key;
                oChildNode.Attributes.Append(xmlAttr);

                FileHelper fh = pdir.Value;
                FileHelper.SetDirectoryInXmlnode(oXmlDoc, strDirectory, ref oChildNode, fh.FileName);
            }

            // The document is built fresh, so the lookup finds no DocumentServer element, and a
            // non-default server always gets a new one with its Name and with Url set to
            // DocumentServerSlnk.
            if (m_docsrv != null && !(m_docsrv is DocumentServerDefault))
            {
                XmlNode node = oXmlDoc.DocumentElement.SelectSingleNode("DocumentServer");
                if (node == null)
                {
                    node = oXmlDoc.CreateElement("DocumentServer");
                    oXmlDoc.DocumentElement.AppendChild(node);
                    XmlAttribute xmlAttr = oXmlDoc.CreateAttribute("Name");
                    xmlAttr.Value = m_docsrv.Name;
                    node.Attributes.Append(xmlAttr);
                    xmlAttr = oXmlDoc.CreateAttribute("Url");
                    xmlAttr.Value = DocumentServerSlnk;
                    node.Attributes.Append(xmlAttr);
                }
            }
            else
            {
                // if default server, remove it if it's there
                XmlNode node = oXmlDoc.DocumentElement.SelectSingleNode("DocumentServer");
                if (node != null)
                {
                    oXmlDoc.DocumentElement.RemoveChild(node);
                }                    
            }


            oXmlDoc.Save(strFileName);

            m_strFileName = strFileName;
        }

        /// <summary>
        /// When a file is replaced by a new file during add or remove drawing,
        /// we need to make sure the xml file is updated so that the project can
        /// be loaded again after closing.
        /// </summary>
        /// <param name="unresolvedPaths">A set of file and a set of unresolved paths</param>
        public void RemovePaths(Dictionary<string, StringCollection> unresolvedPaths)
        {
            // load the file again to remove unresolved paths referenced in the file
            foreach (KeyValuePair<string, StringCollection> kvp in unresolvedPaths)
            {
                // Each file is loaded, edited and saved on its own; a file that fails to load or
                // save is skipped and the remaining files are still processed.
                try
                {
                    XmlDocument oXmlDoc = new XmlDocument();
                    oXmlDoc.Load(kvp.Key);

                    XmlNode root = oXmlDoc.DocumentElement;
                    if (root != null)
                    {
                        foreach (string unresolvedPath in kvp.Value)
                        {
                            RemovePath(root, unresolvedPath);
                        }
                    }

                    oXmlDoc.Save(kvp.Key);
                }
                catch (Exception)
                { 
                }
            }
        }

        /// <summary>
        /// Walks the node tree depth first. A matching uncFileName or fileName (case ignored) is
        /// cut to its bare file name, so fileName="X:\Dwg\P1.dwg" becomes "P1.dwg"; otherwise a
        /// matching uncDirectoryName or directoryName is emptied. Children are searched only when
        /// this node had no match.
        /// </summary>
        private void RemovePath(XmlNode node, string unresolvedPath)
        {
            bool bFound = false;
            if (node.Attributes != null)
            {
                XmlAttribute fileNameAttr = node.Attributes["uncFileName"];
                if (fileNameAttr != null && String.Compare(fileNameAttr.Value, unresolvedPath, true) == 0)
                {
                    fileNameAttr.Value = Path.GetFileName(unresolvedPath);
                    bFound = true;
                }

                fileNameAttr = node.Attributes["fileName"];
                if (fileNameAttr != null && String.Compare(fileNameAttr.Value, unresolvedPath, true) == 0)
                {
                    fileNameAttr.Value = Path.GetFileName(unresolvedPath);
                    bFound = true;
                }

                // Directory attributes are checked only when neither file attribute matched, so
                // one pass never changes both a file and a directory attribute on the same node.
                if (!bFound)
                {
                    XmlAttribute dirNameAttr = node.Attributes["uncDirectoryName"];
                    if (dirNameAttr != null && String.Compare(dirNameAttr.Value, unresolvedPath, true) == 0)
                    {
                        dirNameAttr.Value = "";
                        bFound = true;
                    }

                    dirNameAttr = node.Attributes["directoryName"];
                    if (dirNameAttr != null && String.Compare(dirNameAttr.Value, unresolvedPath, true) == 0)
                    {
                        dirNameAttr.Value = "";
                        bFound = true;
                    }
                }
            }
            if (!bFound && node.HasChildNodes)
            {
                foreach (XmlNode n in node.ChildNodes)
                {
                    RemovePath(n, unresolvedPath);
                }
            }
        }

        /// <summary>
        /// Order matters here. The server prepares the project, VersionMinor is filled if empty,
        /// and Project.xml is saved with m_docsrv null so it has no DocumentServer element. The
        /// server is then serialized to DocumentServer.slnk, and a second save adds an element
        /// pointing at that file. Save swallows its own errors, so only EnableProject and Serialize
        /// failures reach the catch, which leaves m_docsrv null.
        /// </summary>
        public void EnableDocumentManagement(DocumentServer docserver, string masterdb, string docFolder, object data,
            Dictionary<PnPProjectFile, List<ProjectFileAssociation>> assoc)
        {
            try
            {
                m_docsrv = docserver;
                // prepare for server
                docserver.EnableProject(this, masterdb, docFolder, data, assoc);

                // assign VersionMinor so server project's minor version is set.
                if (string.IsNullOrEmpty(VersionMinor))
                {
                    VersionMinor = PnPProjectMigrationHelper.MINOR_VERSION_CURRENT;
                }

                // write plant project proper and keep m_docsrv = null so
                // data server knows exactly what to save.
                m_docsrv = null;
                Save();

                // setup document server again and save it to slink file
                m_docsrv = docserver;
                string basepath = Path.GetDirectoryName(FileName);
                m_docsrv.Serialize(Path.Combine(basepath, DocumentServerSlnk));

                // write it again so XML is properly set.
                Save();

            }
            catch (Exception e)
            {
                m_docsrv = null;
                throw e;
            }
        }

        /// <summary>
        /// Creates a StringTables folder under the server's project folder and adds each *.xml file
        /// found directly in the local StringTables folder, with empty properties. A file that
        /// fails to upload is skipped, nothing is sent when the server returns no folder, and
        /// GetFiles throws DirectoryNotFoundException when the local folder is missing.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public void UploadFilesContentToDocumentServer(DocumentServer srv)
        {
            //upload StringTables directory etc to the server
            string stringTableDir = "StringTables";

            DocFolder docProjFolder = srv.GetProjectFolder();

            DocFolder stringTableFolder = srv.CreateFolder(docProjFolder, stringTableDir);

            if (stringTableFolder != null)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(this.ProjectFolderPath, stringTableDir));
                FileInfo[] filearray = dirInfo.GetFiles("*.xml");
                foreach (FileInfo fileInfo in filearray)
                {
                    try
                    {
                        // don't set any properties; it's best to let the project object
                        // know how to set the properties for LT objects, etc
                        DocFile doc = srv.AddFile(stringTableFolder, fileInfo.Name, fileInfo.FullName, string.Empty);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        public void DisableDocumentManagement()
        {
            // Does nothing for a null server or one named Default (case ignored). Otherwise it
            // informs and disposes the server, installs a fresh default server and saves, so the
            // rewritten Project.xml has no DocumentServer element.
            if (m_docsrv == null || String.Compare(m_docsrv.Name, "Default", StringComparison.OrdinalIgnoreCase) == 0)
            {
                //Nothing to do.
                return;
            }
            // inform the document server
            m_docsrv.DisableProject(this);
            m_docsrv.Dispose();
            m_docsrv = new DocumentServerDefault();
            
            // since document service is cleared, do not specify Server in plantproject file.
            Save();
        }

        public static PlantProject LoadProjectFromServer(DocumentServer srv, DocProject prj, string localworkspace)
        {
            return LoadProjectFromServer(srv, prj, localworkspace, false);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public static PlantProject LoadProjectFromServer(DocumentServer srv, DocProject docprj, string localworkspace, bool bShallow)
        {
            PlantProject plantProject = srv.DownloadProject(docprj, localworkspace, bShallow);
            string basepath = Path.GetDirectoryName(plantProject.FileName);
            srv.Serialize(Path.Combine(basepath, DocumentServerSlnk));
            plantProject.Save();
            return plantProject;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public void DownloadFilesContentFromDocumentServer(DocumentServer srv)
        {
            //download StringTables directory etc from the server
            string stringTableDir = "StringTables";
                        
            Project.CreateLocalFolder(ProjectFolderPath, stringTableDir);

            DocFolder stringTableFolder = srv.GetDocFolder(stringTableDir);

            if (stringTableFolder != null)
            {
                DocItem[] items = srv.GetDocItems(stringTableFolder);
                foreach (DocItem item in items)
                {
                    string localfile = Path.Combine(ProjectFolderPath, stringTableDir, item.Name);
                    if (item is DocFile)
                    {
                        DocFile docfile = item as DocFile;
                        DocVersion docver = srv.GetLatestDocumentVersion(docfile);
                        if (docver != null)
                        {
                            srv.DownloadDocVersion(docfile, docver, localfile);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// After pulling metadata, clears the loaded flag so the string reader is rebuilt with the
        /// current culture and PnId standard, then each part drops cached support files and reloads
        /// its import/export maps and picklists. If StringsTableDirectory was never set, as after a
        /// partial load, the reader is not rebuilt.
        /// </summary>
        public void GetSettingsFromDocumentServer(MetadataSyncHandler handler)
        {
            if (DocumentService == null)
                return;

            DocumentService.DownloadProjectMetadata(this, handler);
            m_bIsStringTableLoaded = false;
            LoadStringsTableFile();
            foreach (Project prj in ProjectParts)
            {
                prj.ClearProjectSupportFilesCache();
                prj.ImportExportMaps.Refresh();
                prj.ReloadPicklists();
            }
        }

        public void SubmitSettingsToDocumentServer(string comments, MetadataSyncHandler handler)
        {
            if (DocumentService == null)
                return;

            DocumentService.SubmitProjectMetadata(this, comments, handler);
        }

        /// <summary>
        /// Each part adds its own changed setting files first, with the Unknown setting, and the
        /// string tables are compared afterwards.
        /// </summary>
        public void CollectChangedSettingFiles(ChangedFiles changes)
        {
            foreach (Project prj in ProjectParts)
            {
                prj.CollectChangedSettingFiles(changes, CollectChangedSettingFilesSetting.Unknown);
            }
            CollectStringTables(changes);
        }
        /// <summary>
        /// Lists files, not folders, in the server's StringTables folder and *.xml names in the
        /// local one, then passes both to CollectChangedFiles with "StringTables" as the relative
        /// local directory. Without a server folder, every local file is reported as having no
        /// server copy and carries a null folder; a missing local folder makes GetFiles throw.
        /// </summary>
        public void CollectStringTables(ChangedFiles changes)
        {
            //check for changes in string tables
            DocumentServer srv = DocumentService;
            string localdir = ProjectFolderPath;
            string stringTableDir = "StringTables";

            //get information about the stringtables
            List<DocFile> stringTableServerFiles = new List<DocFile>();
            DocFolder docfolder = srv.GetDocFolder(stringTableDir);
            if(docfolder != null)
            {
                DocItem[] items = srv.GetDocItems(docfolder);
                foreach(DocItem item in items)
                {
                    if (item is DocFile)
                    {
                        DocFile stringtablefile = item as DocFile;
                        stringTableServerFiles.Add(stringtablefile);
                    }
                }
            }

            //get local project stringtables
            StringCollection localFiles = new StringCollection();
            DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(localdir, stringTableDir));
            FileInfo[] filearray = dirInfo.GetFiles("*.xml");
            foreach (FileInfo fileInfo in filearray)
            {
                localFiles.Add(fileInfo.Name);
            }

            CollectChangedFiles(docfolder, stringTableServerFiles.ToArray(), 
                stringTableDir, localFiles, changes);
        }
        
        // This method is made public because plant project part does not exist
        // anymore so the functionality required for checking project directory
        // while updating project via docs must move into plant project class.
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public void CollectChangedFiles(DocFolder folder, DocFile[] docfiles, string localdir, StringCollection localfiles, 
            ChangedFiles changes)
        {
            DocumentServer srv = DocumentService;
            Dictionary<string, string> localTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string s in localfiles)
            {
                // Maps each given name to its file-name part; that value, not the key, is used to
                // build the path compared against the server copy.
                localTable[s] = Path.GetFileName(s);
            }

            Dictionary<string, DocFile> serverTable = new Dictionary<string, DocFile>(StringComparer.OrdinalIgnoreCase);
            foreach (DocFile doc in docfiles)
            {
                serverTable[doc.Name] = doc;
                string local = Path.Combine(localdir, doc.Name);

                string localval = null;
                if (!localTable.TryGetValue(doc.Name, out localval))
                {
                    changes.AddNoLocalFile(new ChangedFile(folder, doc, localdir, local));
                }
                else
                {
                    // found in local, check for SHA conflict
                    string file = Path.Combine(ProjectFolderPath, localdir, localval);
                    // localdir is relative here, so with the project folder C:\Plant and localdir
                    // StringTables, the content check reads C:\Plant\StringTables\en-US.xml.
                    if (!srv.IsLocalFileTheSame(doc, file))
                    {
                        changes.AddUpdatedFile(new ChangedFile(folder, doc, localdir, local));
                    }
                }
            }

            foreach (string file in localfiles)
            {
                // serverTable ignores case, so a local c.xml matches a server C.xml and is not
                // reported as missing on the server.
                if (!serverTable.ContainsKey(file))
                {
                    string local = Path.Combine(localdir, file);
                    changes.AddNoServerFile(new ChangedFile(folder, null, localdir, local));
                }
            }
        }              

        /// <summary>
        /// Joins the two parts with an underscore: prefix "Plant1" and part "PnId" give
        /// "Plant1_PnId".
        /// </summary>
        public static string MakeSQLServerDatabaseName(string prefix, string partname)
        {
            return string.Format("{0}_{1}", prefix, partname);
        }

        /// <summary>
        /// Returns the inner text of the named child of the root, or defval when the element is
        /// absent; an empty element returns an empty string, not defval.
        /// </summary>
        private static string GetDocElement(XmlDocument doc, string elementName, string defval)
        {
            XmlNode oNode = null;
            oNode = doc.DocumentElement.SelectSingleNode(elementName);
            if (oNode != null)
                return oNode.InnerText;
            else
                return defval;
        }

        /// <summary>
        /// Both ids are cached once they are non-null; a null result is looked up again on the next
        /// read.
        /// </summary>
        string m_LocalProjectId;
        string m_ServerProjectId;

        // PnPGuid
        public string LocalProjectId
        {
            get
            {
                // Read lazily from the PnId part's General/PnPGuid property. When the part lookup
                // gives null or the property value is null, the field stays null and the next read
                // tries again.
                if (m_LocalProjectId == null)
                {
                    Project prj = ProjectParts["PnId"];
                    if (prj != null)
                    {
                        ProjectProperty guidprop = new ProjectProperty("General", "PnPGuid");
                        m_LocalProjectId = prj.GetProjectPropertyValue(guidprop);
                    }
                }
                return m_LocalProjectId;
            }
        }

        // SERVER PROJECT ID
        public string ServerProjectId        // Database ID or URL
        {
            get
            {
                // Asked only of a non-default server. The server project's id is cached once
                // found, and lookup errors are swallowed, leaving it null so a later read retries.
                if (m_ServerProjectId == null && m_docsrv != null && !(m_docsrv is DocumentServerDefault))
                {
                    try 
                    { 
                        DocProject docprj = m_docsrv.GetDocProject(this);
                        if (docprj != null)
                        {
                            m_ServerProjectId = docprj.Id;
                        }
                    }
                    catch {}
                }
                return m_ServerProjectId;
            }
        }
    }
}
