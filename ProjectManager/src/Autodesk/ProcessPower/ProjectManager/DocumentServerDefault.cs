/*
 * Answers every document-server request for a project that lives only on local disk. Queries give
 * fixed answers: the local copy counts as checked out by the user and as the server copy and head
 * revision, lookups of server items give null or an empty array, and transfer calls only assign
 * null to their conflicts out parameter. Requests to create, fetch or revise server content throw
 * the exception built by the private NotSupported helper. The only state is the Region property,
 * which no other member reads, so no call order is needed and Dispose has nothing to release.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The document server of a project with no document management ("Default"). Every file is a
    /// local file of the project: paths resolve to the project's own files, local files are the
    /// latest ones and always editable, and no file is under document control. Operations that
    /// would make or fetch items on a server fail with ErrorCode.NotSupported; synchronizing has
    /// nothing to do.
    /// </summary>
    public class DocumentServerDefault : DocumentServer
    {
        /// <summary>
        /// Name returns this constant and Serialize writes it to the link file, so that file
        /// carries only this name.
        /// </summary>
        public const string DefaultName = "Default";

        /// <summary>
        /// No setup is needed: the class holds no connection, cache or session.
        /// </summary>
        public DocumentServerDefault()
        {
        }

        #region DocumentServer information
        public string Name { get { return DefaultName; } }
        /// <summary>
        /// A new empty collection on each call, since there are no connection settings; any change
        /// a caller makes to it is not kept.
        /// </summary>
        public StringCollection ConnectionParameters { get { return new StringCollection(); } }
        /// <summary>
        /// Every parameter name gives null, matching the empty parameter list above.
        /// </summary>
        public object GetParameter(string parname) { return null; }
        /// <summary>
        /// No working folder is enforced, which is why RequiredWorkingFolder below is empty.
        /// </summary>
        public bool IsWorkingFolderEnforced { get { return false; } }
        public bool IsProductVersionOk(string productName, string productVersion) { return true; }
        public string RequiredWorkingFolder { get { return string.Empty; } }
        /// <summary>
        /// Usable at once: there is nothing to connect to or sign in to first.
        /// </summary>
        public bool ReadyForUse { get { return true; } }
        /// <summary>
        /// The only stored value; it starts null, no other member of this class reads it, and
        /// Serialize does not write it.
        /// </summary>
        public string Region { get; set; }
        /// <summary>
        /// Every permission and every life-cycle permission is granted, whatever the item.
        /// </summary>
        public bool HasPermissionTo(AccessPermission perm) { return true; }
        public bool HasLifeCycleStatePermissionTo(DocItem item, LifeCycleAccessPermission perm) { return true; }

        /// <summary>Writes the server link file: only the server's name.</summary>
        public void Serialize(string fname)
        {
            // The result is a single DocumentServer element whose Name attribute is "Default";
            // Save replaces any file already at fname.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("DocumentServer");
            root.SetAttribute("Name", Name);
            doc.AppendChild(root);
            doc.Save(fname);
        }
        #endregion

        #region project management functions
        /// <summary>
        /// Enabling would create the project on a server, so it throws a DocumentServiceException
        /// with ErrorCode.NotSupported, as do both site master database link calls and both
        /// DownloadProject overloads.
        /// </summary>
        public DocFolder EnableProject(PlantProject project, string mdburl, string docFolder, object data = null, Dictionary<PnPProjectFile, List<ProjectFileAssociation>> assoc = null) { throw NotSupported(); }
        public void AddSiteMasterDatabaseLink(DocProject project, string projectpart, string Server, string sitemasterdb) { throw NotSupported(); }
        public void RemoveSiteMasterDatabaseLink(DocProject project, string projectpart, string Server) { throw NotSupported(); }
        public PlantProject DownloadProject(DocProject docprj, string localpath, bool bShallow) { throw NotSupported(); }
        public PlantProject DownloadProject(DocProject docprj, string localpath) { throw NotSupported(); }
        /// <summary>
        /// Style lookups and downloads give null instead of throwing, since there are no server
        /// styles to fetch.
        /// </summary>
        public string GetProjectStyleFolderURN(string style) { return null; }
        public string DownloadIsoStyles(DocProject docprj, string localpath) { return null; }
        /// <summary>
        /// Nothing was enabled on a server, so disabling does nothing.
        /// </summary>
        public void DisableProject(PlantProject prj) { }
        #endregion

        #region check-in/check-out
        /// <summary>
        /// The local workspace is the project itself, so it always passes, and check-in, undo and
        /// reconcile below have nothing to do.
        /// </summary>
        public bool ValidateLocalWorkspace() { return true; }
        /// <summary>
        /// Null, because there is no server project to check out.
        /// </summary>
        public DocProject CheckOutProject(PlantProject prj) { return null; }
        public void CheckInProject(PlantProject prj, string comments, MetadataSyncHandler handler) { }
        public void UndoCheckOutProject(PlantProject prj, MetadataSyncHandler handler, bool bAdmin = false) { }
        public void ReconcileProjectDatabase(PlantProject prj) { }
        /// <summary>
        /// A new, empty set of differences: the local project has nothing to fetch.
        /// </summary>
        public ProjectDifferences GetToLocalDiffs(Project prj) { return new ProjectDifferences(); }
        public void UpdateProjectFiles(PlantProject prj, ChangedFiles files, string comments, MetadataSyncHandler handler) { }
        /// <summary>
        /// True because the local project is the only copy; LocalProjectModified likewise records
        /// nothing.
        /// </summary>
        public bool IsLocalProjectTheSame(PlantProject prj) { return true; }
        public void LocalProjectModified(PlantProject prj) { }
        #endregion

        #region Service Server Project operations methods
        /// <summary>
        /// No server project exists for a plant project or a path, and its size counts as 0.
        /// </summary>
        public DocProject GetDocProject(PlantProject prj) { return null; }
        public DocProject GetDocProject(string path) { return null; }
        public long GetProjectSize(DocProject prj) { return 0; }
        /// <summary>The local project is the only copy, so the server's version and the local one are the same.</summary>
        public Tuple<string, string> GetProjectVersion(PlantProject plantProj)
        {
            // Both items of the pair are major.minor of the local project; for Version 3 and
            // VersionMinor 1 the result is ("3.1", "3.1"). A null plantProj throws
            // NullReferenceException.
            string version = string.Format("{0}.{1}", plantProj.Version, plantProj.VersionMinor);
            return new Tuple<string, string>(version, version);
        }
        /// <summary>
        /// Always treated as checked out by the current user, in line with local files being always
        /// editable.
        /// </summary>
        public bool ProjectCheckedOutByMe(PlantProject prj) { return true; }
        public CheckOutByStatus ProjectCheckedOutByType(PlantProject prj) { return CheckOutByStatus.CheckedOutByMe; }
        /// <summary>
        /// Never out of sync, as there is no server copy to differ from.
        /// </summary>
        public bool IsLocalPlantProjectOutOfSync(PlantProject prj) { return false; }
        public bool IsLocalProjectOutOfSync(Project prj) { return false; }
        #endregion

        #region login/logout
        /// <summary>
        /// No sign-in exists: LogIn and InitializeLogIn give null, CompleteLogIn gives false and
        /// leaves its ref argument as passed, and IsLoggedIn reports false.
        /// </summary>
        public DocLogIn LogIn() { return null; }
        public bool IsLoggedIn() { return false; }
        public DocLogIn InitializeLogIn(ref string url) { return null; }
        public bool CompleteLogIn(ref DocLogIn docLogIn) { return false; }
        /// <summary>
        /// Both SignIn overloads and SignOut do nothing, so SignedIn stays false and SignInUrl
        /// stays empty.
        /// </summary>
        public void SignIn(string url) { }
        public void SignIn(DocLogIn login, string url) { }
        public void SignOut() { }
        public bool SignedIn { get { return false; } }
        public string SignInUrl { get { return string.Empty; } }
        #endregion

        #region Service Server Project Folder operations methods
        /// <summary>
        /// There is no server folder tree: no root name, no projects, no child folders, and no
        /// folder accepts plant projects.
        /// </summary>
        public string RootFolderName { get { return null; } }
        public DocProject[] GetDocProjects() { return new DocProject[0]; }
        public StringCollection GetChildFolders(string vaultDir) { return new StringCollection(); }
        public bool IsValidDocFolderForPlantProjects(string vaultDir) { return false; }
        /// <summary>
        /// Managing a project needs no server step.
        /// </summary>
        public void ManageProject(PlantProject plantProj) { }
        #endregion

        #region DocFolder operations
        public string ProjectName { get { return string.Empty; } }
        /// <summary>
        /// No optional capability is offered, whatever value is asked about.
        /// </summary>
        public bool SupportCapability(Capabilities capability) { return false; }
        /// <summary>
        /// Making folders would create server items, so both calls throw.
        /// </summary>
        public DocFolder CreateProjectFolder(string projectName) { throw NotSupported(); }
        public DocFolder CreateFolder(DocFolder parent, string name) { throw NotSupported(); }
        /// <summary>
        /// Folder lookups find nothing: searches and listings give empty arrays, and single lookups
        /// give null.
        /// </summary>
        public DocFolder[] FindFolders(DocFolder parent, string name, bool shallow) { return new DocFolder[0]; }
        public DocFolder GetDocFolder(PnPProjectFolder folder) { return null; }
        public DocFolder GetDocFolder(string folderpath) { return null; }
        public DocFolder GetParentDocFolder(DocFolder folder) { return null; }
        public DocFolder GetFileDocFolder(DocFile file) { return null; }
        public DocFolder GetProjectFolder() { return null; }
        /// <summary>
        /// There is no cache to clear.
        /// </summary>
        public void InvalidateCache(bool bDeep) { }
        public DocItem[] GetDocItems(DocFolder parent) { return new DocItem[0]; }
        public DocFolder[] GetDocFolders(DocFolder parent) { return new DocFolder[0]; }
        #endregion

        #region DocFile operations
        /// <summary>
        /// Adding or removing server files throws; the AddProjectItem overloads and
        /// AddProjectFileToFolder throw before their conflicts out parameter is set.
        /// </summary>
        public DocFile AddFile(DocFolder folder, string docname, string docpath, string comments) { throw NotSupported(); }
        public void AddNonProjectFile(DocFolder folder, string filename, string comments) { throw NotSupported(); }
        public DocItem AddProjectItem(PnPProjectItem projectItem, string comments, bool bKeepCheckedOut, SyncHandler syncHandler, List<ProjectFileAssociation> assoc, out PnPSyncConflicts conflicts) { throw NotSupported(); }
        public DocItem AddProjectItem(PnPProjectItem projectItem, string comments, bool bKeepCheckedOut, bool bSyncMasterDb, SyncHandler syncHandler, List<ProjectFileAssociation> assoc, out PnPSyncConflicts conflicts) { throw NotSupported(); }
        public DocItem AddProjectFileToFolder(PnPProjectDrawing dwg, string comments, DocFolder folder, bool bSyncMasterDb, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { throw NotSupported(); }
        public void RemoveFile(DocFolder folder, DocFile file) { throw NotSupported(); }
        /// <summary>
        /// Removing, moving or renaming a project item has no server copy to update, so these do
        /// nothing.
        /// </summary>
        public void RemoveProjectItem(PnPProjectItem projectItem) { }
        public void RemoveProjectItem(PnPProjectItem projectItem, bool isRecycle) { }
        public void RemoveProjectItems(PnPProjectItem[] projectItems, bool isRecycle) { }
        public void UpdateProjectItemParent(PnPProjectItem projectItem, PnPProjectFolder newparent) { }
        public void RenameProjectItem(PnPProjectItem projectItem, string name) { }
        /// <summary>
        /// Check-out, check-in and undo have no server step; conflicts must be assigned as an out
        /// parameter, so callers get null rather than a conflict set.
        /// </summary>
        public void CheckOut(PnPProjectFile projectFile, string comments, bool downloadFile, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { conflicts = null; }
        public void CheckIn(PnPProjectFile projectItem, string comments, bool bKeepCheckedOut, SyncHandler syncHandler, List<ProjectFileAssociation> assoc, out PnPSyncConflicts conflicts) { conflicts = null; }
        public void CheckIn(PnPProjectFile[] projectItems, string comments, bool bKeepCheckedOut, SyncHandler syncHandler, Dictionary<PnPProjectFile, List<ProjectFileAssociation>> assoc, out PnPSyncConflicts conflicts) { conflicts = null; }
        public void UndoCheckOut(PnPProjectFile projectItem, SyncHandler syncHandler, out PnPSyncConflicts conflicts, bool bForce) { conflicts = null; }
        public void Reconcile(PnPProjectFile projectFile, DocFile docfile) { }
        /// <summary>
        /// Every file counts as checked out by the current user, whether asked by project file or
        /// by DocFile.
        /// </summary>
        public bool CheckedOutByMe(PnPProjectFile pfile) { return true; }
        public bool CheckedOutByMe(DocFile docfile) { return true; }
        public void ClearLocalCheckOutStatus(PnPProjectFile file) { }
        /// <summary>
        /// No file is under document control, none was added to a server, none is a new duplicate,
        /// and each is on site.
        /// </summary>
        public bool IsUnderDocumentControl(PnPProjectFile pfile) { return false; }
        public bool WasAddedToServer(PnPProjectItem pitem) { return false; }
        public bool IsNewDuplicate(PnPProjectFile pfile) { return false; }
        public bool IsOnSite(PnPProjectFile pfile) { return true; }
        /// <summary>
        /// A file's server path is its local resolved path, the same value LocalResolvedFilePath
        /// gives; a null pitem throws NullReferenceException.
        /// </summary>
        public string GetFilePath(PnPProjectFile pitem) { return pitem.ResolvedFilePath; }
        public bool IsCloaked(PnPProjectItem pitem) { return false; }
        /// <summary>
        /// Associations are not stored, so setting them is ignored and both getters give an empty
        /// array.
        /// </summary>
        public void SetAssociations(PnPProjectFile item, ProjectFileAssociation[] assocs, string comments) { }
        public ProjectFileAssociation[] GetAssociations(PnPProjectFile item, DocVersion ver) { return new ProjectFileAssociation[0]; }
        public ProjectFileAssociation[] GetAssociations(DocFile docfile, string partname, string guid, DocVersion ver) { return new ProjectFileAssociation[0]; }
        /// <summary>
        /// No file has a server counterpart, so every DocFile lookup gives null.
        /// </summary>
        public DocFile GetDocFile(PnPProjectFile projectItem) { return null; }
        public DocFile GetDocFile(PnPProjectFile projectItem, DocVersion ver) { return null; }
        public DocFile GetDocFile(DocFile dfile, DocVersion ver) { return null; }
        public DocFile GetDocFile(string relpath) { return null; }
        public DocFile GetDocFile(DocFolder folder, string relath) { return null; }
        public DocFile GetDocFileByServerPath(string abspath) { return null; }
        /// <summary>
        /// An array as long as pitems with every entry null, so pairing by index still holds; for 3
        /// files the result is three nulls. A null pitems throws NullReferenceException.
        /// </summary>
        public DocFile[] GetDocFiles(PnPProjectFile[] pitems) { return new DocFile[pitems.Length]; }
        /// <summary>
        /// Nothing is checked out on a server, so the list is empty.
        /// </summary>
        public DocFile[] GetCheckedOutFiles(PnPProjectFolder folder) { return new DocFile[0]; }
        #endregion

        #region revisions
        /// <summary>
        /// Visualizations, labels and revision schemes are not kept, and the lookups give empty
        /// arrays.
        /// </summary>
        public void AttachVisualization(PnPProjectFile pfile, string visualizationFile) { }
        public DocLabel[] FetchLabels() { return new DocLabel[0]; }
        public DocRevDef[] GetRevisionDefinitions() { return new DocRevDef[0]; }
        public string[] GetNextFileRevisionNumber(PnPProjectFile pfile, DocRevDef revdef) { return new string[0]; }
        public string[] GetNextFileRevisionNumber(DocFile docfile, DocRevDef revdef) { return new string[0]; }
        /// <summary>
        /// Revising needs server revisions, so both overloads throw.
        /// </summary>
        public void ReviseDocFiles(PnPProjectFile[] pfiles, DocRevDef[] revdefs, string[] revnumbers, string comments) { throw NotSupported(); }
        public void ReviseDocFiles(DocFile[] docfile, DocRevDef[] revdefs, string[] revnumbers, string comments) { throw NotSupported(); }
        /// <summary>
        /// No revisions or versions exist, so selections are empty and the latest version is null.
        /// </summary>
        public DocRevision[] SelectDocumentRevisions(PnPProjectFile item, bool bReleased) { return new DocRevision[0]; }
        public DocRevision[] SelectDocumentRevisions(DocFile docitem, bool bReleased) { return new DocRevision[0]; }
        public DocVersion[] SelectDocumentVersions(PnPProjectFile item) { return new DocVersion[0]; }
        public DocVersion[] SelectDocumentVersions(DocFile docitem) { return new DocVersion[0]; }
        public DocVersion GetLatestDocumentVersion(PnPProjectFile item) { return null; }
        public DocVersion GetLatestDocumentVersion(DocItem docitem) { return null; }
        /// <summary>
        /// No download or submit happens; conflicts comes back null.
        /// </summary>
        public void DownloadDocVersion(PnPProjectFile file, DocVersion ver, SyncHandler syncHandler, out PnPSyncConflicts conflicts, bool bSync, bool bResetTimeStamp) { conflicts = null; }
        public void SubmitProjectItems(Project prj, string comments, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { conflicts = null; }
        public void SubmitProjectItems(Project prj, StringCollection guids, string comments, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { conflicts = null; }
        /// <summary>
        /// Fetching a file's content from a server throws, so bytes is never assigned because the
        /// call never returns.
        /// </summary>
        public void DownloadDocVersion(DocFile docfile, DocVersion ver, string localpath) { throw NotSupported(); }
        public void DownloadDocFile(DocFile docfile, out Byte[] bytes) { throw NotSupported(); }
        #endregion

        #region sync
        /// <summary>
        /// The local file always counts as the same as the head revision and as holding it, and the
        /// head is never deleted.
        /// </summary>
        public bool IsLocalFileTheSame(PnPProjectFile pfile) { return true; }
        public bool IsLocalFileTheSame(PlantProject prj, string fpath) { return true; }
        public bool IsLocalFileTheSame(DocFile file, string fpath) { return true; }
        public bool IsLocalFileTheSameVersion(DocVersion ver, string fpath) { return true; }
        public bool HaveHeadRevision(PnPProjectFile pfile) { return true; }
        public bool HaveHeadRevisionData(PnPProjectFile pfile) { return true; }
        public bool HaveHeadRevision(string fpath) { return true; }
        public bool HaveHeadRevision(DocFile file, string fpath) { return true; }
        public bool IsHeadRevisionDeleted(PnPProjectFile pfile) { return false; }
        public bool IsHeadRevisionDeleted(DocFile docfile) { return false; }
        public bool IsHeadRevisionDeleted(string pfath) { return false; }
        /// <summary>
        /// Metadata and head-revision transfers and Submit do nothing; the conflicts out parameter
        /// is null.
        /// </summary>
        public void DownloadProjectMetadata(PlantProject prj, MetadataSyncHandler handler) { }
        public void SubmitProjectMetadata(PlantProject prj, string comment, MetadataSyncHandler handler) { }
        public void DownloadHeadRevision(Project prj, bool bFoldersOnly, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { conflicts = null; }
        public void DownloadHeadRevision(Project prj, StringCollection guids, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { conflicts = null; }
        public void DownloadHeadRevision(PnPProjectFolder folder, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { conflicts = null; }
        public void DownloadHeadRevision(Project prj, string guid, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { conflicts = null; }
        public void Submit(Project prj, string notes, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { conflicts = null; }
        /// <summary>
        /// Labels are server snapshots, so creating or getting one throws.
        /// </summary>
        public DocLabel CreateLabel(PlantProject prj, string name) { throw NotSupported(); }
        public void GetLabel(PlantProject prj, DocLabel label) { throw NotSupported(); }
        #endregion

        #region audition
        /// <summary>
        /// There is nothing on a server to audit, so the audit reports eOk.
        /// </summary>
        public Project.CompressAuditError Audit(Project prj, PnPProjectAuditionEventHandler handler) { return Project.CompressAuditError.eOk; }
        /// <summary>
        /// There is no server-side upgrade step.
        /// </summary>
        public void Upgrade(PlantProject plantPrj) { }
        #endregion

        #region helper functions
        /// <summary>
        /// The local paths are the project item's own resolved file and folder paths.
        /// </summary>
        public string LocalResolvedFilePath(PnPProjectFile pfile) { return pfile.ResolvedFilePath; }
        public string LocalResolvedFolderPath(PnPProjectFolder pfile) { return pfile.ResolvedFolderPath; }
        /// <summary>
        /// There is no server file to choose, so the result is null.
        /// </summary>
        public DocFile SelectDocFile(string caption, List<Tuple<string, string>> flts) { return null; }
        public void ProjectFileAdded(PnPProjectFile file) { }
        /// <summary>
        /// A non-project file would have to come from a server, so this throws.
        /// </summary>
        public string DownloadNonProjectFile(DocFile dfile, PlantProject plantproj) { throw NotSupported(); }
        /// <summary>
        /// No thumbnail, folder URL or recycle bin exists on a server, so these give null.
        /// </summary>
        public Stream GetThumbnail(PnPProjectDrawing dwg) { return null; }
        public string GetProjectFolderUrl(DocFolder dfolder, PlantProject plantPrj) { return null; }
        public DocFolder GetDocRecycleBin() { return null; }
        #endregion

        #region events
        // Nothing is ever transferred or signed in, so these are never raised.
        public event NotifyDocumentActivityProgressEventHandler DocProgressEventHandler { add { } remove { } }
        /// <summary>
        /// The empty accessors drop every handler, so subscribing keeps no reference to the
        /// subscriber.
        /// </summary>
        public event UnableToSignInEventHandler UnableToSignIn { add { } remove { } }
        public event FileTransferEventHandler FileTransferHandler { add { } remove { } }
        #endregion

        /// <summary>
        /// Nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Builds the exception without throwing it, so each caller writes throw NotSupported() and
        /// the throw happens at that call; every unsupported call raises ErrorCode.NotSupported
        /// with a null second argument.
        /// </summary>
        private static DocumentServiceException NotSupported()
        {
            return new DocumentServiceException(ErrorCode.NotSupported, null);
        }
    }
}
