using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.ProcessPower.DataObjects.Synchronization;

using AcDb = Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.ProjectManager 
{
    /// <summary>
    /// Project Data Server to be implemented by data manager providers (Autodesk DataLink, Vault and DocLink)
    /// </summary>
    public interface DocumentServer : IDisposable 
    {
        #region DocumentServer information

        /// <summary>
        /// Server name
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Connection parameters
        /// </summary>
        StringCollection ConnectionParameters { get; }

        /// <summary>
        /// Get a connection parameter value by name
        /// </summary>
        /// <param name="parname">parameter name</param>
        /// <returns>parameter value</returns>
        object GetParameter(string parname);
        
        /// <summary>
        /// Determine whether the server enforces a specific working folder for the projects
        /// </summary>
        bool IsWorkingFolderEnforced { get; }

        /// <summary>
        /// Determine whether the given product usage is allowed on this server
        /// </summary>
        /// <param name="productName">Product name</param>
        /// <param name="productVersion">Product version</param>
        /// <returns>boolean value to indicate whether or not the product name, version is OK to use</returns>
        bool IsProductVersionOk( string productName, string productVersion );

        /// <summary>
        /// If IsWorkingFolderEnforced is true then this property will return
        /// the required working folder. Otherwise it will return an empty string.
        /// </summary>
        string RequiredWorkingFolder { get; }
        
        /// <summary>
        /// After calling Activate, this property is checked to determine
        /// whether this service is ready for use.
        /// </summary>
        bool ReadyForUse { get; }

        /// <summary>
        /// Vault region
        /// </summary>
        string Region { get; set; }

        /// <summary>
        /// Determine whether the server supports given access permission
        /// </summary>
        /// <param name="perm"></param>
        /// <returns></returns>
        bool HasPermissionTo( AccessPermission perm );

        /// <summary>
        /// Determine whether the item's state supports given life cycle access permission
        /// </summary>
        /// <param name="item"></param>
        /// <param name="perm"></param>
        /// <returns></returns>
        bool HasLifeCycleStatePermissionTo(DocItem item, LifeCycleAccessPermission perm);

        /// <summary>
        /// Serialize the server connection parameters to xml file
        /// Backward compatibility support only
        /// </summary>
        /// <param name="fname"></param>
        void Serialize(string fname);
        #endregion

        #region project management functions
        /// Steps to create a new project
        /// 1. call EnableProject to create new PlantProject in provider specific way
        /// 2. fill the plantProject.PnPProject part of the plant project with Project and folders and files
        /// 3. call ManageProject to save the projectFile (optinally you can call prj.Save)
        /// 
        DocFolder EnableProject(PlantProject project, string mdburl, string docFolder, object data = null, Dictionary<PnPProjectFile, List<ProjectFileAssociation>> assoc=null);

        /// <summary>
        /// Adds the Master database to a physical doclink project
        /// </summary>
        /// <param name="project"></param>
        /// <param name="Server"></param>
        /// <param name="sitemasterdb"></param>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void AddSiteMasterDatabaseLink(DocProject project, string projectpart, string Server, string sitemasterdb);

        /// <summary>
        /// Removes the Master database from a physical doclink project
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void RemoveSiteMasterDatabaseLink(DocProject project, string projectpart, string Server);

        /// <summary>
        /// Read project from document server and create plant project in local side
        /// This is basically half of the ManageProject function
        /// </summary>
        /// <param name="docprj">doc project</param>
        /// <param name="localpath">local project path</param>
        /// <param name="bShallow">flag to indicate if only download head revision data</param>
        /// <returns>returns the downloaded project</returns>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        PlantProject DownloadProject(DocProject docprj, string localpath, bool bShallow);
        /// <summary>
        /// Overload without the shallow flag; whether it downloads only head revision data or the
        /// full history is left to the provider.
        /// </summary>
        PlantProject DownloadProject(DocProject docprj, string localpath);

        /// <summary>
        /// Get project style folder's Server URN
        /// </summary>
        /// <param name="style">project style folder name</param>
        /// <returns>Server URN</returns>
        string GetProjectStyleFolderURN(string style);

        /// <summary>
        /// Download Iso styles from the specified folder into the database
        /// </summary>
        /// <param name="folder">URN of the source folder</param>
        /// <param name="localpath">Access path of local target folder</param>
        /// <returns>The local downloaded file path of stylesheet main file</returns>
        string DownloadIsoStyles(DocProject docprj, string localpath);

        /// <summary>
        /// Disable project:
        /// Major tasks are
        /// 1. remove project entry and all child items from providers's info unit
        /// 2. reset all link iterators
        /// 3. mark the project XML file as disabled ( <Enabled>0</Enabled> )
        /// 4. all connection management objects should be de-assigned, otherwise the database cannot be saved
        ///    this function should call ClearProjectInfo to clear the provider specific data first in its implementation
        /// </summary>
        /// <param name="prj">plant project (it might not be locally enabled) on which operation is performed</param>
        /// <returns>none</returns>
        void DisableProject(PlantProject prj);
        #endregion

        #region check-in/check-out
        /// <summary>
        /// Verify if ready to call sync, returns false if the server cannot access to files in local temp dir.
        /// </summary>
        /// <returns></returns>
        bool ValidateLocalWorkspace();

        /// <summary>
        /// Checkout the project:
        /// 1. If puller object exists then the puller object should be de-assigned first
        /// 2. clear all the existing project item link information
        ///    Entity->Annotation, Inst->Tag, Layout->Drawing
        /// 3. clean-up downloaded project (folder) information
        ///    Today, the code first call ReleaseLocalProject
        ///    what I mean is do not call ReleaseLocalProject in its child implementation
	    ///    this can be further improved to speed up a little bit by checking if the local file sync with
	    ///    the service or not
        /// 4. call providers checkout functions
        /// 5. redownload the project
        ///    this function will call InitializeLocalProject to perform the redownload operation
        ///    this function is NOT supposed to call ClearCheckOutStatus so throw the exception
        ///    up to CheckOutProject
        /// </summary>
        /// <param name="prj">Project to be checked out</param>
        /// <returns></returns>
        DocProject CheckOutProject(PlantProject prj);

        /// <summary>
        /// Checks the whole project back in. The handler receives SyncType callbacks so the caller
        /// can resolve metadata conflicts before the check-in completes.
        /// </summary>
        void CheckInProject(PlantProject prj, string comments, MetadataSyncHandler handler);
        /// <summary>
        /// Releases the project check-out and discards local changes. bAdmin defaults to false, so
        /// an ordinary call acts only as the current user.
        /// </summary>
        void UndoCheckOutProject(PlantProject prj, MetadataSyncHandler handler, bool bAdmin = false);

        /// <summary>
        /// Brings the local project database back into line with the server copy. It is hidden from
        /// the editor and from browsing, so callers outside this assembly are not expected to use
        /// it.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void ReconcileProjectDatabase(PlantProject prj);

        /// <summary>
        /// Takes a Project rather than a PlantProject, so it can compare any local project type
        /// against the server.
        /// </summary>
        ProjectDifferences GetToLocalDiffs(Project prj);
            
        /// Checkout metadata on the checked out project.
        /// Upload metadata on metadata checked out items or
        /// all metadata if this is brand new project.
        /// Checkin metadata and metadata checked out items.
        /// Create a new folder path of the group node of the added items Entity->Annotation, Inst->Tag, Layout->Drawing
        /// 
        /// Set existing files checked out
        /// Copy the added files to the new folder location
        /// Check in the files
        /// Revert checked immediately
        /// Update providers UpdateProjectFiles(?)
        /// Update project object
        void UpdateProjectFiles(PlantProject prj, ChangedFiles files, string comments, MetadataSyncHandler handler);

        /// <summary>
        /// Determine whether the given project has modification in the local branch
        /// </summary>
        /// <param name="prj"></param>
        /// <returns></returns>
        bool IsLocalProjectTheSame(PlantProject prj);
        /// <summary>
        /// Informs the provider that the local project has changed, so later calls to
        /// IsLocalProjectTheSame can report the difference.
        /// </summary>
        void LocalProjectModified(PlantProject prj);
        #endregion

        #region Service Server Project operations methods
        /// <summary>
        /// Get a doc project from a plant project
        /// </summary>
        /// <param name="prj">plant project</param>
        /// <returns></returns>
        DocProject GetDocProject(PlantProject prj);

        /// <summary>
        /// Get a doc project from a path
        /// For doclink project, the method obtain project through referring

        /// To the SiteXML file
        /// Forvault project, the sitexml file is the actual project
        /// for DataLink, the [Project] Projects.SitePath = xxx can be referenced 
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns></returns>
        DocProject GetDocProject(string path);

        /// <summary>
        /// Get the total size of a given project in megabyte
        /// </summary>
        /// <param name="prj"></param>
        /// <returns></returns>
        long GetProjectSize(DocProject prj);

        /// <summary>
        /// Gets the latest version of a project available on the server and the version of the local project
        /// Used by the PnP Communicator to check if the project should be syncronized 
        /// </summary>
        /// <param name="localProj">The local copy of the project</param>
        /// <returns>Tuple with release/version for project on server and the release/version for the local copy of the project</returns>
        Tuple<string, string> GetProjectVersion(PlantProject plantProj);

        /// <summary>
        /// Whether the given project is checked out by me
        /// The function is an alias of CheckedOutByMe(DocProject docprj)
        /// </summary>
        /// <param name="prj"></param>
        /// <returns></returns>
        bool ProjectCheckedOutByMe(PlantProject prj);

        /// <summary>
        /// Determine whether the given project is checked out by anyone or pending admin approval
        /// </summary>
        /// <param name="prj"></param>
        /// <returns></returns>
        CheckOutByStatus ProjectCheckedOutByType(PlantProject prj);

        /// <summary>
        /// Determine whether a local project is outdated (not latest version on server)
        /// </summary>
        /// <param name="prj"></param>
        /// <returns></returns>
        bool IsLocalPlantProjectOutOfSync(PlantProject prj);

        /// <summary>
        /// Determine whether a local project is out of sync with the project
        /// Can be used for all local project types
        /// </summary>
        /// <param name="prj"></param>
        /// <returns></returns>
        bool IsLocalProjectOutOfSync(Project prj);
        #endregion

        #region login/logout
        /// <summary>
        /// Synchronously log in
        /// Layout Activity BeginLogIn/CompleteLogIn
        /// </summary>
        /// <returns></returns>
        DocLogIn LogIn();

        /// <summary>
        /// Whether current user has been logged in without error
        /// </summary>
        /// <returns></returns>
        bool IsLoggedIn();

        /// <summary>
        /// Asynchronously begin logging in:
        /// Structure
        /// DocLogIn.service = DocumentServer
        /// DocLogIn.LCResult.Return = bool
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        DocLogIn InitializeLogIn(ref string url);

        /// <summary>
        /// Complete logging in
        /// </summary>
        /// <param name="docLogIn"></param>
        /// <returns></returns>
        bool CompleteLogIn(ref DocLogIn docLogIn);

        /// <summary>
        /// Signs in using only a URL. The provider must set up its own login state before SignedIn
        /// and SignInUrl are valid.
        /// </summary>
        void SignIn(string url);
        /// <summary>
        /// Completes sign-in with a DocLogIn that was already prepared, normally the one produced
        /// by InitializeLogIn and CompleteLogIn.
        /// </summary>
        void SignIn(DocLogIn login, string url);
        /// <summary>
        /// Clears the signed-in state. SignInUrl still describes the previously logged in server.
        /// </summary>
        void SignOut();

        /// <summary>
        /// The signed-in state
        /// </summary>
        bool SignedIn { get; }
        /// <summary>
        /// The signed-in url of the previously logged in server
        /// </summary>
        string SignInUrl { get; }
        #endregion

        #region Service Server Project Folder operations methods
        /// <summary>
        /// Return the projects folder path string
        /// </summary>
        string RootFolderName { get; }

        /// <summary>
        /// Return the child projects folder paths
        /// </summary>
        /// <remarks>
        /// The current data manager should be able to handle folders
        /// returned using this method, however, other data managers could
        /// return folders that they cannot handle - the caller should
        /// call GetDocProject(string path) to get the appropriate doc project
        /// </remarks>
        /// <param name="vaultDir"></param>
        /// <returns></returns>
        DocProject[] GetDocProjects();
        /// <summary>
        /// Lists child folder paths under a server directory. It returns a StringCollection of
        /// paths, not DocFolder objects.
        /// </summary>
        StringCollection GetChildFolders(string vaultDir);
        /// <summary>
        /// Reports whether plant projects may be placed in the given server directory. Call it
        /// before CreateProjectFolder or EnableProject to avoid failing partway.
        /// </summary>
        bool IsValidDocFolderForPlantProjects(string vaultDir);

        /// <summary>
        /// Setup project link on the server
        /// </summary>
        /// <param name="plantProj"></param>
        void ManageProject(PlantProject plantProj);
        #endregion

        #region DocFolder operations
        /// <summary>
        /// Get project name
        /// </summary>
        string ProjectName { get; }

        /// <summary>
        /// Test if the data server support a certain capability
        /// </summary>
        /// <param name="capability"></param>
        /// <returns></returns>
        bool SupportCapability(Capabilities capability);

        /// <summary>
        /// Create a project sub-folder under root vault folder call the method under the project folder so it
        /// should be consistent with project-library relationships
        /// This function has different behaviour in DataLink/Vault/DocLink
        /// In DataLink, this function return a pseudo Doc Folder that will fake the parent obtein click
        /// so that folder create dialog popup ( means no effect on the server )
        /// For Vault, folder is created before the project is enabled
        /// For DocLink, this method does nothing but return the project name as a folder
        /// 
        /// Add permission checking in this function
        /// </summary>
        /// <param name="projectName"></param>
        /// <returns></returns>
        DocFolder CreateProjectFolder(string projectName);

        /// <summary>
        /// Create a folder under the parent. if name is an absolute path then the parent property will be
        /// ignored.
        /// The function fires two exceptions: FolderAlreadyExists and FailedToCreateFolder
        /// </summary>
        /// <param name="parent">parent folder; if it is null then create a root folder, of cause you need appropriate permission</param>
        /// <param name="name">name of folder to be created</param>
        /// <returns>the created DocFolder</returns>
        DocFolder CreateFolder(DocFolder parent, string name);
        /// <summary>
        /// When shallow is true the search is limited to the parent's direct children. Otherwise it
        /// may search deeper in the tree.
        /// </summary>
        DocFolder[] FindFolders(DocFolder parent, string name, bool shallow);
        /// <summary>
        /// Maps a local project folder to its server folder.
        /// </summary>
        DocFolder GetDocFolder(PnPProjectFolder folder);
        /// <summary>
        /// Looks up a server folder by its path string rather than by a local project folder.
        /// </summary>
        DocFolder GetDocFolder(string folderpath);

        /// <summary>
        /// Get parent folder for given file folder
        /// </summary>
        /// <param name="folder">DocFolder</param>
        /// <returns>DocFolder</returns>
        DocFolder GetParentDocFolder(DocFolder folder);

        /// <summary>
        /// Get the folder where a DocFile is located
        /// </summary>
        /// <param name="file">A doc file</param>
        /// <returns>the folder that the file is located in</returns>
        DocFolder GetFileDocFolder(DocFile file);

        /// <summary>
        /// Get the project folder. a server
        /// </summary>
        /// <returns></returns>
        DocFolder GetProjectFolder();

        /// <summary>
        /// Clear the cache
        /// </summary>
        /// <param name="bDeep">bDeep reserved</param>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void InvalidateCache(bool bDeep);

        /// <summary>
        /// Get child doc and folder items of a folder
        /// </summary>
        /// <param name="parent">folder</param>
        /// <returns>doc items</returns>
        DocItem[] GetDocItems(DocFolder parent);

        /// <summary>
        /// Get child doc folder
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        DocFolder[] GetDocFolders(DocFolder parent);
        #endregion

        #region DocFile operations
        /// <summary>
        /// Add new ProjectFile to the provider database
        /// </summary>
        /// <param name="folder">folder for file</param>
        /// <param name="docname">if given the file name will be the parameter and the file id will be a guid</param>
        /// <param name="docpath">local path of doc file</param>
        /// <param name="comments">doc comments</param>
        /// <returns>DocFile</returns>
        DocFile AddFile(DocFolder folder, string docname, string docpath, string comments);

        /// <summary>
        /// Adds a file that is not a project item, so no associations or sync handler are involved.
        /// The comments become its check-in comments.
        /// </summary>
        void AddNonProjectFile(DocFolder folder, string filename, string comments);

        /// <summary>
        /// Add a ProjectItem to the service provider database
        /// </summary>
        /// <param name="projectItem"></param>
        /// <param name="comments"></param>
        /// <param name="bKeepCheckedOut"></param>
        /// <param name="SyncHandler"></param>
        /// <param name="conflicts"></param>
        /// <returns></returns>
        DocItem AddProjectItem(PnPProjectItem projectItem, string comments, bool bKeepCheckedOut, SyncHandler syncHandler, List<ProjectFileAssociation> assoc, out PnPSyncConflicts conflicts);

		/// <summary>
		/// Overload with bSyncMasterDb, which lets the caller decide whether the master database is
		/// synchronised along with the item. It is hidden from browsing.
		/// </summary>
		[Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        DocItem AddProjectItem(PnPProjectItem projectItem, string comments, bool bKeepCheckedOut, bool bSyncMasterDb, SyncHandler syncHandler, List<ProjectFileAssociation> assoc, out PnPSyncConflicts conflicts);

        /// <summary>
        /// Add a project file to a particular doc folder
        /// Note that this must be a file that is not already a project file
        /// To add a project file use AddProjectItem
        /// </summary>
        /// <param name="dwg"></param>
        /// <param name="comments"></param>
        /// <param name="folder"></param>
        /// <param name="bSyncMasterDb"></param>
        /// <param name="syncHandler"></param>
        /// <param name="conflicts"></param>
        /// <returns></returns>
        DocItem AddProjectFileToFolder(PnPProjectDrawing dwg, string comments, DocFolder folder, bool bSyncMasterDb, SyncHandler syncHandler, out PnPSyncConflicts conflicts);

        /// <summary>
        /// Remove a file from the folder. note that the local file will not be moved
        /// </summary>
        /// <param name="folder">file's parent folder</param>
        /// <param name="file">file entry to be removed</param>
        void RemoveFile(DocFolder folder, DocFile file);

        /// <summary>
        /// Remove linked project item from the provider's database, but do not
        /// remove local file or checkin the removal to the provider
        /// </summary>
        /// <param name="projectItem"></param>
        void RemoveProjectItem(PnPProjectItem projectItem);

        /// <summary>
        /// When isRecycle is true the item is moved to the recycle bin returned by
        /// GetDocRecycleBin, instead of being removed outright.
        /// </summary>
        void RemoveProjectItem(PnPProjectItem projectItem, bool isRecycle);

        /// <summary>
        /// Batch form of RemoveProjectItem. The same isRecycle flag applies to every item in the
        /// array.
        /// </summary>
        void RemoveProjectItems(PnPProjectItem[] projectItems, bool isRecycle);

        /// <summary>
        /// Change the parent folder of the provider folder and all
        /// child files to be under a new parent folder. Note that
        /// in doclink implementation the file paths will not be changed
        /// 
        /// File paths inside the local DB, DWG, provider and projectItems will all change
        /// </summary>
        /// <param name="projectItem">project item to be moved</param>
        /// <param name="newparent">target folder</param>
        void UpdateProjectItemParent(PnPProjectItem projectItem, PnPProjectFolder newparent);

        /// <summary>
        /// Rename a file. For Dlink/Doclink this might involve obtaining the file on client side. 
        /// </summary>
        /// <param name="projectFile">project file</param>
        /// <param name="name">full path of file</param>
        void RenameProjectItem(PnPProjectItem projectItem, string name);

        /// <summary>
        /// Check out doc file.
        /// Question: Check in happens immediately here with no project sync, exception is thrown if sync is necessary.
        /// </summary>
        /// <param name="projectFile"></param>
        /// <param name="downloadFile">determine whether to download the file during checkout</param>
        /// <param name="syncHandler"></param>
        /// <param name="conflicts"></param>
        void CheckOut(PnPProjectFile projectFile, string comments, bool downloadFile, SyncHandler syncHandler, out PnPSyncConflicts conflicts);

        /// <summary>
        /// Checkin a checked out file.
        /// Question: Make sure that the dwgowner variable which will exist
        /// for the DWGOwner type from any previous Checkout commands is
        /// compatible with the new account - overrides dfile.CheckoutUser
        /// </summary>
        /// <param name="projectItem"></param>
        /// <param name="comments"></param>
        /// <param name="syncHandler"></param>
        /// <param name="conflicts"></param>
        void CheckIn(PnPProjectFile projectItem, string comments, bool bKeepCheckedOut, SyncHandler syncHandler, List< ProjectFileAssociation> assoc, out PnPSyncConflicts conflicts);

        /// <summary>
        /// Check In a batch of files
        /// </summary>
        /// <param name="projectItems"></param>
        /// <param name="comments"></param>
        /// <param name="syncHandler"></param>
        /// <param name="conflicts"></param>
        void CheckIn(PnPProjectFile[] projectItems, string comments, bool bKeepCheckedOut, SyncHandler syncHandler, Dictionary< PnPProjectFile, List<ProjectFileAssociation> > assoc, out PnPSyncConflicts conflicts);

        /// <summary>
        /// Doc file undo checkout.
        /// Question: Undo checkout happens immediately here with no project
        /// sync (is this true - must investigate), exception is thrown if sync
        /// is neccesary, not if there are conflicts
        /// </summary>
        /// <param name="projectItem">project file to undo checkout</param>
        /// <param name="syncHandler"></param>
        /// <param name="conflicts"></param>
        /// <param name="bForce"></param>
        void UndoCheckOut(PnPProjectFile projectItem, SyncHandler syncHandler, out PnPSyncConflicts conflicts, bool bForce);

        /// <summary>
        /// When revert a project file, some provider might create new file path so it
        /// has to reconcile the new file location to the project
        /// </summary>
        /// <param name="projectFile">projectfile</param>
        /// <param name="docfile">doc file</param>
        void Reconcile( PnPProjectFile projectFile, DocFile docfile);

        /// <summary>
        /// Whether the project file is checked out by current working used
        /// Checkout properties - Check Database now (PnPProjectFile not DocFile)
        /// E.G. dfile.GetDistinctProp("CheckInStatus"), print values to log now
        /// </summary>
        /// <param name="pfile"></param>
        /// <returns></returns>
        bool CheckedOutByMe( PnPProjectFile pfile );

        /// <summary>
        /// Whether a DocFile is checked out by the current working user
        /// </summary>
        /// <param name="docfile"></param>
        /// <returns></returns>
        bool CheckedOutByMe( DocFile docfile );

        /// <summary>
        /// Reset the cached doc file's lock information so next time we fetch latest data
        /// </summary>
        /// <param name="file">projet file</param>
        void ClearLocalCheckOutStatus(PnPProjectFile file);

        /// <summary>
        /// Determine whether the given project file has been added to server controlled repository
        /// </summary>
        /// <param name="pfile"></param>
        /// <returns></returns>
        bool IsUnderDocumentControl(PnPProjectFile pfile);

        /// <summary>
        /// Determine whether the given project item was added to server
        /// if the provider can record the activites done to the project items
        /// </summary>
        /// <param name="pitem"></param>
        /// <returns></returns>
        bool WasAddedToServer( PnPProjectItem pitem );

        /// <summary>
        /// Determine whether a project item was recorded as 'added in the current working session' 
        /// This is mainly used for Doclink implementation to provide the capability of adding
        /// and checking out the same file within the same session without download the file to client side 
        /// </summary>
        /// <param name="pfile"></param>
        /// <returns></returns>
        bool IsNewDuplicate( PnPProjectFile pfile );

        /// <summary>
        /// Determine whether the project item has a head revision record on the server and
        /// whose data is avaliable in the current project folder
        /// if the provider support flexible version management then this function
        /// return true if the file is deleted from the head revision
        /// So far all providers returns the same result for the given project file
        /// therefore the same implementation can be re-used by different providers
        /// but there performance might vary
        /// </summary>
        /// <param name="pfile"></param>
        /// <returns></returns>
        bool IsOnSite(PnPProjectFile pfile);

        /// <summary>
        /// Get the path of a project file on the document server
        /// </summary>
        /// <param name="pitem">the project file to be queried</param>
        /// <returns>Server side path of the project file</returns>
        string GetFilePath(PnPProjectFile pitem);

        /// <summary>
        /// Determine whether the project item has been cloaked in the local project
        /// </summary>
        /// <param name="pitem"></param>
        /// <returns></returns>
        bool IsCloaked(PnPProjectItem pitem);

        /// <summary>
        /// Sets the associations for the specified file item in the doc proj.
        /// In Doclink implementation call this method after the file has been downloaded or added to the project with no conflict
        /// Applies to: Drawing clone/upgrade, instrument clone
        /// </summary>
        /// <param name="item">an item for the doc file</param>
        /// <param name="assocs">association items to be written to db</param>
        /// <param name="comments">Check-in comments</param>
        void SetAssociations(PnPProjectFile item, ProjectFileAssociation[] assocs, string comments);

        /// <summary>
        /// Obtain the associated property items of a DocFile
        /// Linked Properties - Check database
        /// </summary>
        /// <param name="item">an item for the doc file</param>
        /// <param name="ver">file version</param>
        /// <returns>Props</returns>
        ProjectFileAssociation[] GetAssociations(PnPProjectFile item, DocVersion ver);

        /// <summary>
        /// Get a ProjectFileAssociations array from a DocFile
        /// </summary>
        /// <param name="docfile">docfile</param>
        /// <param name="partname">part name</param>
        /// <param name="guid">guid</param>
        /// <returns></returns>
        ProjectFileAssociation[] GetAssociations(DocFile docfile, string partname, string guid, DocVersion ver);

        /// <summary>
        /// Get the doc file of a project file
        /// </summary>
        /// <param name="projectItem"></param>
        /// <returns></returns>
        DocFile GetDocFile(PnPProjectFile projectItem);

        /// <summary>
        /// Doc file - wrapper around Autodesk API - Get doc file
        /// Doc file versions - Web service call - Get doc file version
        /// </summary>
        /// <param name="projectItem">PnPItem being queried</param>
        /// <param name="ver">DocVersion of doc item to be returned (get version method inside)</param>
        /// <returns></returns>
        DocFile GetDocFile(PnPProjectFile projectItem, DocVersion ver);

        /// <summary>
        /// Doc file - Web service call - Get doc file
        /// </summary>
        /// <param name="dfile">reference to any doc file with unknow version</param>
        /// <param name="ver">doc version</param>
        /// <returns></returns>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        DocFile GetDocFile(DocFile dfile, DocVersion ver);

        /// <summary>
        /// Get DocFile by relative path of a project item. the path should match any parent folders in the chain
        /// </summary>
        /// <param name="relpath">relative path of file</param>
        /// <returns></returns>
        DocFile GetDocFile(string relpath);

        /// <summary>
        /// Get a doc file by relative path with respect to a parent doc folder.
        /// </summary>
        /// <param name="folder">parent folder. if null then root project folder</param>
        /// <param name="relath">relative file path</param>
        /// <returns>the doc file or null if not found</returns>
        DocFile GetDocFile(DocFolder folder, string relath);

        /// <summary>
        /// Get DocFile by abs path of a file recorded on the server
        /// </summary>
        /// <param name="abspath"></param>
        /// <returns></returns>
        DocFile GetDocFileByServerPath(string abspath);

        /// <summary>
        /// Get collection of doc files
        /// </summary>
        /// <param name="pitem"></param>
        /// <returns></returns>
        DocFile[] GetDocFiles(PnPProjectFile[] pitems);

        /// <summary>
        /// Returns the server files in the folder that are currently checked out.
        /// </summary>
        DocFile[] GetCheckedOutFiles(PnPProjectFolder folder);

        #endregion
       
        #region revisions
        /// <summary>
        /// Attach a visualization file to a project file
        /// </summary>
        /// <param name="dfile"></param>
        /// <param name="visualizationFile"></param>
        void AttachVisualization( PnPProjectFile pfile, string visualizationFile );

        /// <summary>
        /// Get the current labels on the server project
        /// </summary>
        /// <returns></returns>
        DocLabel[] FetchLabels();

        /// <summary>
        /// Get revision definitions from the service provider
        /// </summary>
        /// <returns></returns>
        DocRevDef[] GetRevisionDefinitions();

        /// <summary>
        /// Get the next revision number of a project file
        /// </summary>
        /// <param name="pfile"></param>
        /// <param name="revdef"></param>
        /// <returns></returns>
        string[] GetNextFileRevisionNumber(PnPProjectFile pfile, DocRevDef revdef);

        /// <summary>
        /// Get the next revision number of a doc file
        /// </summary>
        /// <param name="docfile"></param>
        /// <param name="revdef"></param>
        /// <returns></returns>
        string[] GetNextFileRevisionNumber(DocFile docfile, DocRevDef revdef);

        /// <summary>
        /// Check-in project files after updating the revision information
        /// </summary>
        /// <param name="pfiles"></param>
        /// <param name="revdefs"></param>
        /// <param name="revnumbers"></param>
        /// <param name="comments"></param>
        void ReviseDocFiles(PnPProjectFile[] pfiles, DocRevDef[] revdefs, string[] revnumbers, string comments);

        /// <summary>
        /// Check-in doc files after updating the revision information
        /// </summary>
        /// <param name="docfile"></param>
        /// <param name="revdefs"></param>
        /// <param name="revnumbers"></param>
        /// <param name="comments"></param>
        void ReviseDocFiles(DocFile[] docfile, DocRevDef[] revdefs, string[] revnumbers, string comments);

        /// <summary>
        /// When bReleased is true, only released revisions are listed; otherwise all revisions are
        /// returned.
        /// </summary>
        DocRevision[] SelectDocumentRevisions(PnPProjectFile item, bool bReleased);
        /// <summary>
        /// DocFile overload, for files the caller already holds as server objects.
        /// </summary>
        DocRevision[] SelectDocumentRevisions(DocFile docitem, bool bReleased);

        /// <summary>
        /// Versions are finer-grained than revisions: each check-in can produce a version without a
        /// new revision number.
        /// </summary>
        DocVersion[] SelectDocumentVersions(PnPProjectFile item);
        /// <summary>
        /// DocFile overload of SelectDocumentVersions.
        /// </summary>
        DocVersion[] SelectDocumentVersions(DocFile docitem);
        /// <summary>
        /// The result can be passed to DownloadDocVersion or GetDocFile to act on the head data.
        /// </summary>
        DocVersion GetLatestDocumentVersion(PnPProjectFile item);
        /// <summary>
        /// Accepts any DocItem, so folders as well as files can be queried.
        /// </summary>
        DocVersion GetLatestDocumentVersion(DocItem docitem);

        /// <summary>
        /// Download a particular version of the project file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="ver"></param>
        void DownloadDocVersion(PnPProjectFile file, DocVersion ver, SyncHandler syncHandler, out PnPSyncConflicts conflicts, bool bSync, bool bResetTimeStamp);

        /// <summary>
        /// Submits every project item in prj. Any conflicts come back through the conflicts out
        /// parameter rather than as an exception.
        /// </summary>
        void SubmitProjectItems(Project prj, string comments, SyncHandler syncHandler, out PnPSyncConflicts conflicts);

        /// <summary>
        /// Submits only the items whose GUIDs are listed. An empty collection gives the provider
        /// nothing to submit.
        /// </summary>
        void SubmitProjectItems(Project prj, StringCollection guids, string comments, SyncHandler syncHandler, out PnPSyncConflicts conflicts);

        /// <summary>
        /// Download the file of given version of a DocFile
        /// </summary>
        /// <param name="docfile">doc file to to downloaded</param>
        /// <param name="ver">version of the doc file</param>
        /// <param name="localpath">local download path</param>
        void DownloadDocVersion( DocFile docfile, DocVersion ver, string localpath);

        /// <summary>
        /// Helper function called to download doc file.
        /// For vault, the doc file with lastest version will be not refreshed, and the parent folder will be newly created
        /// So it is important to call Update code in the derived implementation ( ComponentMgr::LoadPropertyDump is a very useful function here )
        /// </summary>
        /// <param name="docfile">doc file to be downloaded</param>
        /// <param name="bytes">file bytes</param>
        void DownloadDocFile(DocFile docfile, out Byte[] bytes);
        
        #endregion
        
        #region sync
        /// <summary>
        /// Determine whether a local file of a doc has the same time stamp as the doc
        /// </summary>
        /// <param name="pfile"></param>
        /// <returns></returns>
        bool IsLocalFileTheSame( PnPProjectFile pfile );
        /// <summary>
        /// Compares a file path inside the given project against the server copy's time stamp.
        /// </summary>
        bool IsLocalFileTheSame( PlantProject prj, string fpath);
        /// <summary>
        /// Compares a local path against a known DocFile, without resolving the project item.
        /// </summary>
        bool IsLocalFileTheSame( DocFile file, string fpath);
        /// <summary>
        /// Compares against a specific version rather than the head, for example after
        /// DownloadDocVersion.
        /// </summary>
        bool IsLocalFileTheSameVersion( DocVersion ver, string fpath);

        /// <summary>
        /// Determine whether a doc has local file whose version match the file it current version
        /// </summary>
        /// <param name="pfile"></param>
        /// <returns></returns>
        bool HaveHeadRevision(PnPProjectFile pfile);
        /// <summary>
        /// Checks that the head revision data is present locally, not only that a head revision
        /// exists.
        /// </summary>
        bool HaveHeadRevisionData(PnPProjectFile pfile);
        /// <summary>
        /// Path-only form; the provider has to resolve the server file from the path itself.
        /// </summary>
        bool HaveHeadRevision(string fpath);
        /// <summary>
        /// Form for a DocFile the caller has already resolved, which avoids a second lookup.
        /// </summary>
        bool HaveHeadRevision(DocFile file, string fpath);


        /// <summary>
        /// Determine whether a project item has a head revision entry on the server and that
        /// entry contains a flag to tell whether the item was deleted for the head revision
        /// </summary>
        /// <param name="pfile"></param>
        /// <returns>whether it has been deleted at head revision</returns>
        bool IsHeadRevisionDeleted(PnPProjectFile pfile);
        /// <summary>
        /// DocFile overload of IsHeadRevisionDeleted.
        /// </summary>
        bool IsHeadRevisionDeleted(DocFile docfile);
        /// <summary>
        /// Path overload; the path is resolved to a server file first.
        /// </summary>
        bool IsHeadRevisionDeleted(string pfath);

        /// <summary>
        /// Refreshing local project metadata
        /// </summary>
        /// <param name="prj"></param>
        void DownloadProjectMetadata(PlantProject prj, MetadataSyncHandler handler);
        /// <summary>
        /// Uploads local project metadata with a comment. Metadata conflicts are sent to the
        /// handler.
        /// </summary>
        void SubmitProjectMetadata(PlantProject prj, string comment, MetadataSyncHandler handler);
        /// <summary>
        /// When bFoldersOnly is true, only the folder structure is fetched. bCreateFiles controls
        /// whether local files are written.
        /// </summary>
        void DownloadHeadRevision(Project prj, bool bFoldersOnly, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts);
        /// <summary>
        /// Limits the download to the project items whose GUIDs are listed.
        /// </summary>
        void DownloadHeadRevision(Project prj, StringCollection guids, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts);
        /// <summary>
        /// Limits the download to one folder of the project.
        /// </summary>
        void DownloadHeadRevision(PnPProjectFolder folder, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts);
        /// <summary>
        /// Downloads a single item, identified by its GUID.
        /// </summary>
        void DownloadHeadRevision(Project prj, string guid, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts);

        /// <summary>
        /// 1. commit the project artifacts to the server --> this is the major change for doclink in the current implementation
        /// 2. add a new revision with a new revision checksum to identify this particular revision of the project files
        /// 3. creates a label for all project files with the new revision
        /// The last step is shared by all providers and can be implemented in the base class
        /// This function is called at the release time to create a permanent snapshot of the project files
        /// 
        /// Commits files under projectroot/project
        /// Gets drawingdata and metadata
        /// </summary>
        /// <param name="prj">project</param>
        /// <param name="notes">notes for submit</param>
        /// <param name="ctx">execution context of the call</param>
        void Submit(Project prj, string notes, SyncHandler syncHandler, out PnPSyncConflicts conflicts);

        /// <summary>
        /// Saves pointers to revision archives
        /// Labels communicate with Vault and get server path labels from doclink
        /// And then accesses the archives
        /// </summary>
        /// <param name="prj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        DocLabel CreateLabel(PlantProject prj, string name);

        /// <summary>
        /// Restores the project to the state recorded by the label.
        /// </summary>
        void GetLabel(PlantProject prj, DocLabel label);
        #endregion

        #region audition
        /// <summary>
        /// Check integrity of the given project
        /// it uses a XMLReader to pre-validate the project XML
        /// If not valid, it simply returns FAILED so caller can switch to full application environment to 
        /// repair the project XML
        /// 
        /// The function will callback PnPProjectAuditionEventHandler to audit project items
        /// </summary>
        /// <param name="prj">project to be audited</param>
        /// <param name="handler">audition event to notify the progress of the project auditing process</param>
        /// <returns></returns>
        Project.CompressAuditError Audit(Project prj, PnPProjectAuditionEventHandler handler);
        /// <summary>
        /// Brings a project in an older format up to date; see ProjectVersion for the format
        /// numbers.
        /// </summary>
        void Upgrade(PlantProject plantPrj);
        #endregion

        #region helper functions
        /// <summary>
        /// Get actual local file path of doc file, in case when the the file is missing
        /// It will download the file first
        /// </summary>
        /// <param name="pfile"></param>
        /// <returns></returns>
        string LocalResolvedFilePath(PnPProjectFile pfile);
        /// <summary>
        /// Folder counterpart of LocalResolvedFilePath.
        /// </summary>
        string LocalResolvedFolderPath(PnPProjectFolder pfile);

        /// <summary>
        /// Select a doc file
        /// </summary>
        /// <param name="caption">dialog caption</param>
        /// <param name="flts">file filters (string caption, string pattern)</param>
        /// <returns></returns>
        DocFile SelectDocFile(string caption, List<Tuple<string, string>> flts);

        /// <summary>
        /// Take special care of the added file if the provider needs
        /// </summary>
        /// <param name="file"></param>
        void ProjectFileAdded(PnPProjectFile file);

        /// <summary>
        /// Download a non project file to local project folder on client:
        /// 1. Calls GetDocFile with docname returns _NonProjectFile_.[ext] with provider specific extension
        /// 2. For Vault implementation rename the file if name exists with prefix Copy of _NonProjectFile_
        /// 3. This is Vault specific - filename \ thumbnail name functionality
        /// 4. Inside DownloadFile inside DownloadDocVersion inside DownloadDocFile - Web call - GetFileDownloadTicket
        /// </summary>
        /// <param name="dfile">DocFile to be downloaded</param>
        /// <param name="plantproj">PlantProject for referencing the download folder</param>
        /// <returns>Path of downloaded file</returns>
        string DownloadNonProjectFile(DocFile dfile, PlantProject plantproj);

        /// <summary>
        /// Get the thumbnail image of a drawing
        /// </summary>
        /// <param name="dwg">the drawing</param>
        /// <returns></returns>
        Stream GetThumbnail(PnPProjectDrawing dwg);

        /// <summary>
        /// Build an URL providers might create a website url for navigation using a browser
        /// </summary>
        /// <param name="dfolder">target document folder</param>
        /// <param name="plantPrj">project part in the project</param>
        /// <returns></returns>
        string GetProjectFolderUrl(DocFolder dfolder, PlantProject plantPrj);


        /// <summary>
        /// Returns the recycle bin folder on the server (where project drawings go when they are deleted)
        /// This folder will not be found recursively
        /// </summary>
        /// <returns></returns>
        DocFolder GetDocRecycleBin();
        #endregion

        #region events
        /// <summary>
        /// Notification of document activity progress from some activities invoked in a document manager.
        /// </summary>
        event NotifyDocumentActivityProgressEventHandler DocProgressEventHandler;

        /// <summary>
        ///UnableToSignIn event raised by some activity or the activity caller
        /// when we know we're unable to sign in.
        /// </summary>
        event UnableToSignInEventHandler UnableToSignIn;

        /// <summary>
        /// Event to report file transfer
        /// Triggered by AttachDocFile, DownloadFile, DownloadFileVersion, DetachFile, DownloadProjectMetadata and SubmitProjectMetadata
        /// </summary>
        event FileTransferEventHandler FileTransferHandler;

        #endregion
       
    }
}
