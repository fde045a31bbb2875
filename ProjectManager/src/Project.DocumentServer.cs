/*
 * Moves a plant project's folders and files between the local project folder and a document
 * server, and keeps per-drawing custom properties in the project database. The download methods
 * mirror server folders locally: each target local folder is created before the latest server
 * version is fetched into it. The upload methods find a server folder by name or create it, then
 * add the local files. The workspace path resolvers apply only when a document service other than
 * the one named "Default" controls the file; they collect XREF-related files and fire a
 * cancellable downloading event before fetching head revisions inside show/hide progress calls.
 * Most failures go to FireErrorOccurred or are swallowed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.SyncExtension;


namespace Autodesk.ProcessPower.ProjectManager
{
	public abstract partial class Project : XmlDocument
	{
		///
		/// Document Server Integration
		/// 
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public virtual void DownloadAssociatedFilesFromDocumentServer(DocumentServer srv)
		{
		}


		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public virtual void DownloadFromDocumentServer(DocumentServer srv, bool bDownloadFiles)
		{
			// The returned folder is not used below; the steps that follow address server items by
			// relative path or through the project items.
			DocFolder prjfolder = srv.GetProjectFolder();

			string localpath = this.OwnerPlantProject.ProjectFolderPath;

			// The drawing directory is created locally even if it holds no items, so it exists
			// before DownloadProjectItems walks the tree.
			CreateLocalDir("ProjectDirectories/ProjectDwgDirectory");
			DownloadProjectItems(srv, ProjectItems, localpath, bDownloadFiles);
			
			// Each optional section is handled only when the project refers to it; a section
			// without a reference is left untouched locally.
			if (ContainsReferenceTo("ProjectDirectories/ReportQueriesDirectory"))
			{
				CreateLocalDir("ProjectDirectories/ReportQueriesDirectory");

				foreach (string name in GetReportNames())
				{
					// Each report is looked up on the server by its project-relative path, and its
					// directory is created locally first so DownloadDocVersion has a destination.
					string reportrelative = GetReportRelativePathName(name);
					string reportdir = System.IO.Path.GetDirectoryName(reportrelative);
					CreateLocalFolder(localpath, reportdir);

					DocFile docReportFile = srv.GetDocFile(reportrelative);
					// A report missing on the server, or one with no version, is skipped without
					// error.
					if (docReportFile != null)
					{
						DocVersion docReportVersion = srv.GetLatestDocumentVersion(docReportFile);
						if (docReportVersion != null)
						{
							string reportlocalpath = System.IO.Path.Combine(localpath, reportrelative);
							srv.DownloadDocVersion(docReportFile, docReportVersion, reportlocalpath);
						}
					}
				}
			}
			if (ContainsReferenceTo("ProjectDirectories/ImportExportSettingsDirectory"))
			{
				DownloadProjectDirectory(srv, "ProjectDirectories/ImportExportSettingsDirectory");
			}
			if (ContainsReferenceTo("ProjectFiles/SymbolAndStyleCacheFile"))
			{
				DownloadProjectFile(srv, "ProjectFiles/SymbolAndStyleCacheFile");
			}
			if (ContainsReferenceTo("ProjectFiles/SubstitutionPalettesFile"))
			{
				DownloadProjectFile(srv, "ProjectFiles/SubstitutionPalettesFile");
			}
		}

		/// <summary>
		/// Walks the project item tree depth-first. Each folder is created locally before its
		/// children are visited, so every file's directory exists when its download runs. With
		/// bDownloadFiles false, only the local folder structure is built.
		/// </summary>
		protected void DownloadProjectItems(DocumentServer srv, List<PnPProjectItem> items, string localpath, bool bDownloadFiles)
		{
			foreach (PnPProjectItem i in items)
			{
				// The two type checks are independent, so an item that is both a folder and a file
				// is handled by both branches.
				if (i is PnPProjectFolder)
				{
					PnPProjectFolder pnpfolder = i as PnPProjectFolder;
					string relFolderPath = pnpfolder.RelativeFolderPath;
					CreateLocalFolder(localpath, relFolderPath);
					DownloadProjectItems(srv, pnpfolder.Children, localpath, bDownloadFiles);
				}
				if (i is PnPProjectFile)
				{
					PnPProjectFile prjfile = i as PnPProjectFile;
					// Files with no relative name are skipped entirely; no folder is created and
					// nothing is downloaded.
					if (!String.IsNullOrEmpty(prjfile.RelativeFileName))
					{
						string localdir = System.IO.Path.GetDirectoryName(prjfile.RelativeFileName);
						CreateLocalFolder(localpath, localdir);

						if (bDownloadFiles)
						{
							try
							{
								DocVersion docVersion = srv.GetLatestDocumentVersion(prjfile);
								// Cloaked versions and files with no version on the server are
								// left alone.
								if (docVersion != null && !docVersion.IsCloaked)
								{
									PnPSyncConflicts conflicts = null;
									srv.DownloadDocVersion(prjfile, docVersion, null, out conflicts, false, true);
								}
							}
							catch (DocumentServiceException dse)
							{
								// A file that has no counterpart on the server is skipped quietly;
								// any other server error stops the whole walk and reaches the
								// caller.
								if (dse.Error != ErrorCode.NoReferenceToServerFile)
								{
									throw dse;
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Resolves a project directory section to its path relative to the project folder and
		/// creates it; an empty relative path creates nothing.
		/// </summary>
		protected void CreateLocalDir(string xmlnode)
		{
			string projdir = this.OwnerPlantProject.ProjectFolderPath;
			string reldir = getProjectDirectoryRelative(xmlnode);
			if (!String.IsNullOrEmpty(reldir))
			{
				CreateLocalFolder(projdir, reldir);
			}
		}


		/// <summary>
		/// Splits relpath on System.IO.Path.PathSeparator and appends each piece to basepath in
		/// turn, creating every level that is missing. With an empty relpath, the single empty
		/// piece leaves localdir equal to basepath, so only basepath itself is created if missing.
		/// </summary>
		protected internal static void CreateLocalFolder(string basepath, string relpath)
		{
			string[] names = relpath.Split(new char[] { System.IO.Path.PathSeparator });
			string localdir = basepath;
			foreach (string name in names)
			{
				localdir = System.IO.Path.Combine(localdir, name);

				if (!System.IO.Directory.Exists(localdir))
				{
					System.IO.Directory.CreateDirectory(localdir);
				}
			}
		}
		/// <summary>
		/// Finds or creates: the first folder matching name under parent is reused; otherwise a new
		/// folder is created. Repeated uploads therefore reuse the same server folder.
		/// </summary>
		protected DocFolder CreateFolderCheck(DocumentServer srv, DocFolder parent, string name)
		{
			DocFolder[] folders = srv.FindFolders(parent, name, true);
			if (folders != null && folders.Length > 0)
			{
				return folders[0];
			}
			else
			{
				return srv.CreateFolder(parent, name);
			}
		}

		/// <summary>
		/// A null parent starts at the project's top-level items. Each item is added to the server,
		/// and a folder's children are added only when the server returns a DocFolder for it.
		/// </summary>
		private void AddDocumentsFolder(DocumentServer srv, PnPProjectFolder parent)
		{
			List<PnPProjectItem> projectItems = null;
			if (parent == null)
			{
				projectItems = this.ProjectItems;
			}
			else
			{
				projectItems = parent.Children;
			}
			if (projectItems == null || projectItems.Count == 0)
				return;

			foreach (PnPProjectItem i in projectItems)
			{
				PnPSyncConflicts conflicts = null;
				if (i.ItemType == PnPProjectItemType.Folder)
				{
					DocFolder subdocFolder = srv.AddProjectItem(i, string.Empty, false, false, null, null, out conflicts) as DocFolder;
					if (subdocFolder != null)
					{
						PnPProjectFolder datafolder = i as PnPProjectFolder;
						AddDocumentsFolder(srv, datafolder);
					}
				}
				else
				{
					DocItem newitem = srv.AddProjectItem(i, string.Empty, false, false, null, null, out conflicts);
				}
			}
			return;
		}

		public virtual void SubmitProjectItems(DocumentServer srv, string notes, SyncHandler syncHandler,
			out PnPSyncConflicts conflicts)
		{
			srv.SubmitProjectItems(this, notes, syncHandler, out conflicts);
		}

		/// <summary>
		/// Creates or reuses a server folder named after the section's relative directory, then
		/// adds every local file matching wcard. Nothing happens when the section has no relative
		/// directory or the local directory does not exist. Errors are reported through
		/// FireErrorOccurred rather than thrown.
		/// </summary>
		protected internal void UploadProjectDirectory(DocumentServer srv, DocFolder prjfolder, string section, string wcard)
		{
			try
			{
				string reldir = getProjectDirectoryRelative(section);
				if (!String.IsNullOrEmpty(reldir))
				{
					DocFolder sfolder = CreateFolderCheck(srv, prjfolder, reldir);
					string syspath = getProjectDirectory(section);

					if (System.IO.Directory.Exists(syspath))
					{
						System.IO.DirectoryInfo ssd = new System.IO.DirectoryInfo(syspath);
						System.IO.FileInfo[] docs = ssd.GetFiles(wcard);
						foreach (System.IO.FileInfo doc in docs)
						{
							DocFile docFile = srv.AddFile(sfolder, doc.Name, doc.FullName, String.Empty);
						}
					}
				}
			}
			catch (System.Exception e)
			{
				FireErrorOccurred(new ProjectErrorOccurredEventArgs(this, e.Message, e));
			}
		}

		/// <summary>
		/// Same selection as UploadProjectDirectory but returns full local paths instead of
		/// uploading. The result is empty, never null, when the section has no relative directory
		/// or the directory is missing.
		/// </summary>
		protected internal System.Collections.Generic.List<string> CollectProjectDirectoryFileNames(string section, string wcard)
		{
			System.Collections.Generic.List<string> files = new System.Collections.Generic.List<string>();
			string reldir = getProjectDirectoryRelative(section);

			if (!String.IsNullOrEmpty(reldir))
			{
				string syspath = getProjectDirectory(section);

				if (System.IO.Directory.Exists(syspath))
				{
					System.IO.DirectoryInfo ssd = new System.IO.DirectoryInfo(syspath);
					System.IO.FileInfo[] docs = ssd.GetFiles(wcard);
					foreach (System.IO.FileInfo doc in docs)
					{
						files.Add(doc.FullName);
					}
				}
			}
			return files;
		}

		protected internal string CollectProjectFileName(string section)
		{
			return getProjectFile(section);
		}

		protected internal string CollectProjectFileByRelativeName(string relname)
		{
			return System.IO.Path.Combine(this.OwnerPlantProject.ProjectFolderPath, relname);
		}

		/// <summary>
		/// A file directly under the project folder has an empty directory part and goes straight
		/// into prjfolder; otherwise a server folder named after the directory part is found or
		/// created.
		/// </summary>
		protected internal void UploadProjectFile(DocumentServer srv, DocFolder prjfolder, string section)
		{
			try
			{
				string fsyspath = getProjectFile(section);
				string freldir = getProjectFileRelative(section);

				string reldir = System.IO.Path.GetDirectoryName(freldir);
				DocFolder docfolder = prjfolder;
				if (!String.IsNullOrEmpty(reldir))
				{
					docfolder = CreateFolderCheck(srv, prjfolder, reldir);
				}
				if (docfolder != null)
				{
					DocFile docFile = srv.AddFile(docfolder, System.IO.Path.GetFileName(fsyspath), fsyspath, String.Empty);
				}
			}
			catch (System.Exception e) {
				FireErrorOccurred(new ProjectErrorOccurredEventArgs(this, e.Message, e));
			}
		}

		/// <summary>
		/// Unlike UploadProjectFile, this checks that the local file exists first and discards any
		/// exception without raising an error event.
		/// </summary>
		protected internal void UploadProjectFileByRelativeName(DocumentServer srv, DocFolder prjfolder, string relname)
		{
			try
			{
				string fsyspath = System.IO.Path.Combine(this.OwnerPlantProject.ProjectFolderPath, relname);
				string reldir = System.IO.Path.GetDirectoryName(relname);

				if (System.IO.File.Exists(fsyspath))
				{
					DocFolder docfolder = prjfolder;
					if (!String.IsNullOrEmpty(reldir))
					{
						docfolder = CreateFolderCheck(srv, prjfolder, reldir);
					}
					if (docfolder != null)
					{
						DocFile docFile = srv.AddFile(docfolder, System.IO.Path.GetFileName(fsyspath), fsyspath, String.Empty);
					}
				}
			}
			catch (System.Exception) {
			}
		}

		[Browsable(false)]
		public void DownloadProjectDirectory(DocumentServer srv, string section)
		{
			try
			{
				string localdir = this.OwnerPlantProject.ProjectFolderPath;
				string reldir = getProjectDirectoryRelative(section);

				// The local directory is created even when the server has no such folder.
				CreateLocalDir(section);

				DocFolder docfolder = srv.GetDocFolder(reldir);
				if (docfolder != null)
				{
					// Only file items are downloaded, each to the same name under the local
					// section directory; subfolders are not followed.
					DocItem[] docs = srv.GetDocItems(docfolder);
					foreach (DocItem d in docs)
					{
						string localpath = System.IO.Path.Combine(localdir, reldir, d.Name);
						if (d is DocFile)
						{
							DocFile docFile = d as DocFile;
							DocVersion docVersion = srv.GetLatestDocumentVersion(docFile);
							if (docVersion != null)
							{
								srv.DownloadDocVersion(docFile, docVersion, localpath);
							}
						}
					}
				}
			}
			catch (System.Exception e) {
				FireErrorOccurred(new ProjectErrorOccurredEventArgs(this, e.Message, e));
			}
		}

		/// <summary>
		/// Any failure in resolving the section, creating the folder or downloading is discarded
		/// without an error event.
		/// </summary>
		protected internal void DownloadProjectFile(DocumentServer srv, string section)
		{
			try
			{
				string localdir = this.OwnerPlantProject.ProjectFolderPath;
				string freldir = getProjectFileRelative(section);
				string localpath = System.IO.Path.Combine(localdir, freldir);

				string reldir = System.IO.Path.GetDirectoryName(freldir);
				if (!String.IsNullOrEmpty(reldir))
				{
					CreateLocalFolder(localdir, reldir);
				}

				DocFile docFile = srv.GetDocFile(freldir);
				if (docFile != null)
				{
					DocVersion docVersion = srv.GetLatestDocumentVersion(docFile);
					if (docVersion != null)
					{
						srv.DownloadDocVersion(docFile, docVersion, localpath);
					}
				}
			}
			catch (System.Exception) {
			}
		}

		/// <summary>
		/// Example: relpath "Reports\\a.xml" creates the "Reports" folder under the project folder
		/// and downloads the latest version to that combined path.
		/// </summary>
		protected internal void DownloadProjectFileByRelativeName(DocumentServer srv, string relpath)
		{
			try
			{
				string localdir = this.OwnerPlantProject.ProjectFolderPath;
				string localdirpath = System.IO.Path.GetDirectoryName(relpath);
				CreateLocalFolder(localdir, localdirpath);
				DocFile docFile = srv.GetDocFile(relpath);
				if (docFile != null)
				{
					string localpath = System.IO.Path.Combine(localdir, relpath);
					DocVersion docVersion = srv.GetLatestDocumentVersion(docFile);
					if (docVersion != null)
					{
						srv.DownloadDocVersion(docFile, docVersion, localpath);
					}
				}
			}
			catch (System.Exception) {
			}
		}

		/// <summary>
		/// The local workspace path is used only when a service other than "Default" controls the
		/// file; otherwise the file's own resolved path is checked. The existence check receives
		/// 3000 as given.
		/// </summary>
		public bool IsFileExistInWorkspace(PnPProjectFile oFile)
		{
			DocumentServer docservice = this.OwnerPlantProject.DocumentService;
			string filepath = oFile.ResolvedFilePath;
			if (docservice != null && String.CompareOrdinal(docservice.Name, "Default") != 0 && docservice.IsUnderDocumentControl(oFile))
			{
				filepath = docservice.LocalResolvedFilePath(oFile);
			}
			if (Autodesk.ProcessPower.Common.FileExistsChecker.FileExists(filepath, 3000))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Passes bDownload for both flags, so a download also resolves related files.
		/// </summary>
		public string GetResolvedWorkspaceFilePath(PnPProjectFile oFile, bool bDownload)
		{
			return GetResolvedWorkspaceFilePath(oFile, bDownload, bDownload);
		}

		/// <summary>
		/// Returns the path the file should be opened from. For a controlled file with a signed-in
		/// service and bDownload set, the head revision is fetched when the file is missing locally
		/// or related files need it. A cancelled downloading event returns an empty string;
		/// download errors are reported and the path is still returned.
		/// </summary>
		public string GetResolvedWorkspaceFilePath(PnPProjectFile oFile, bool bDownload, bool bResolveRelated)
		{
			DocumentServer docservice = this.OwnerPlantProject.DocumentService;
			string filepath = oFile.ResolvedFilePath;
			if (docservice != null && String.CompareOrdinal(docservice.Name, "Default") != 0 && docservice.IsUnderDocumentControl(oFile))
			{
				filepath = docservice.LocalResolvedFilePath(oFile);
				if (bDownload && docservice.SignedIn)
				{
					List<ProjectFileAssociation> checkoutfiles = new List<ProjectFileAssociation>();
					List<ProjectFileAssociation> xreffiles = new List<ProjectFileAssociation>();
					// With bResolveRelated false, checkoutfiles stays empty, so no XREF
					// associations are passed on and only the file itself can trigger a download.
					if (bResolveRelated)
					{
						checkoutfiles = DocumentManagementUtils.CollectFilesForCheckOut(oFile);
					}
					foreach (ProjectFileAssociation assoc in checkoutfiles)
					{
						if (String.Compare(assoc.AssocType, "XREF", StringComparison.OrdinalIgnoreCase) == 0)
						{
							xreffiles.Add(assoc);
						}
					}
					StringCollection guids = new StringCollection();
					// Fills guids with the related files that need download; a non-empty result
					// forces a download even when the file itself exists.
					List<RelatedCheckOutFile> related = DocumentManagementUtils.CollectRelatedFilesNeedDownload(oFile, xreffiles, guids, true, true);
					if (!Autodesk.ProcessPower.Common.FileExistsChecker.FileExists(filepath, 3000) || guids.Count > 0)
					{
						try
						{
							DocFile docFile = docservice.GetDocFile(oFile);
							DocVersion docVersion = docservice.GetLatestDocumentVersion(oFile);
							// The file itself is appended to the related list so event handlers
							// see the complete set before deciding whether to cancel.
							related.Add(new RelatedCheckOutFile(filepath, docFile, docVersion, oFile, "XREF", false));
							DocFileDownloadingEventArgs args = new DocFileDownloadingEventArgs(oFile, docFile, filepath, related);
							OnDocFileDownloading(args);
							if (!args.Cancel)
							{
								if (!Autodesk.ProcessPower.Common.FileExistsChecker.FileExists(filepath, 3000))
								{
									// The file's own GUID is added only if it is still missing
									// after the event handlers ran, so a present file is not
									// fetched again.
									guids.Add(oFile.Guid);
								}
								if (guids.Count > 0)
								{
									DownloadProgressEventArgs progress = new DownloadProgressEventArgs();
									this.OwnerPlantProject.FireShowDownloadProgress(progress);
									PnPSyncConflicts conflicts = null;
									try
									{
										// Progress is hidden in the finally block, so it closes
										// even when the download throws.
										docservice.DownloadHeadRevision(this, guids, true, null, out conflicts);
									}
									finally
									{
										this.OwnerPlantProject.FireHideDownloadProgress(progress);
									}
									// Only the first conflict is inspected; a SYNC_ERROR there is
									// reported as an error event naming the file path.
									if (conflicts != null && conflicts.Count > 0 && conflicts[0].Status == PnPSyncConflict.SYNC_ERROR)
									{
										System.Exception error = conflicts[0].Error;
										FireErrorOccurred(new ProjectErrorOccurredEventArgs(this, String.Format("Failed to download project file {0} or its dependencies", filepath), error));
									}
								}
							}
							else
							{
								filepath = string.Empty;
							}
						}
						catch (System.Exception e)
						{
							ProjectErrorOccurredEventArgs errargs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
							FireErrorOccurred(errargs);
						}
					}
				}
			}
			return filepath;
		}

		/// <summary>
		/// Batch form of GetResolvedWorkspaceFilePath: it gathers missing files and their XREF
		/// dependencies across all files and downloads them in one head-revision call. It returns
		/// true when there is no service, the service is "Default", the user is not signed in, or
		/// nothing needs fetching; it returns false only when a handler cancels the downloading
		/// event.
		/// </summary>
		public bool ResolvedWorkspaceFiles(PnPProjectFile[] oFiles)
		{
			DocumentServer docservice = this.OwnerPlantProject.DocumentService;
			StringCollection guids = new StringCollection();
			List<RelatedCheckOutFile> related = new List<RelatedCheckOutFile>();
			if (docservice == null || String.CompareOrdinal(docservice.Name, "Default") == 0)
			{
				return true;
			}
			if (!docservice.SignedIn)
			{
				return true;
			}
			foreach (PnPProjectFile file in oFiles)
			{
				string filepath = file.ResolvedFilePath;
				// Files not under document control add nothing to the batch.
				if (docservice.IsUnderDocumentControl(file))
				{
					filepath = docservice.LocalResolvedFilePath(file);
					List<ProjectFileAssociation> checkoutfiles = DocumentManagementUtils.CollectFilesForCheckOut(file);
					List<ProjectFileAssociation> xreffiles = new List<ProjectFileAssociation>();
					foreach (ProjectFileAssociation assoc in checkoutfiles)
					{
						if (String.Compare(assoc.AssocType, "XREF", StringComparison.OrdinalIgnoreCase) == 0)
						{
							xreffiles.Add(assoc);
						}
					}
					StringCollection relatedguids = new StringCollection();
					List<RelatedCheckOutFile> relatedfiles = DocumentManagementUtils.CollectRelatedFilesNeedDownload(file, xreffiles, relatedguids, true, true);
					if (!Autodesk.ProcessPower.Common.FileExistsChecker.FileExists(filepath, 3000))
					{
						DocFile docFile = docservice.GetDocFile(file);
						DocVersion docVersion = docservice.GetLatestDocumentVersion(file);
						related.Add(new RelatedCheckOutFile(filepath, docFile, docVersion, file, "XREF", false));
						guids.Add(file.Guid);
					}
					// Related files are always added to the list shown to handlers; the file
					// itself is added only when missing locally.
					related.AddRange(relatedfiles);
					foreach (string guid in relatedguids)
					{
						guids.Add(guid);
					}
				}
			}
			if (guids.Count > 0)
			{
				try
				{
					// A single event covers the whole batch, so the file and path arguments are
					// null and empty.
					DocFileDownloadingEventArgs args = new DocFileDownloadingEventArgs(null, null, string.Empty, related);
					OnDocFileDownloading(args);
					if (args.Cancel)
					{
						return false;
					}
					DownloadProgressEventArgs progress = new DownloadProgressEventArgs();
					this.OwnerPlantProject.FireShowDownloadProgress(progress);
					try
					{
						PnPSyncConflicts conflicts = null;
						docservice.DownloadHeadRevision(this, guids, true, null, out conflicts);
					}
					finally
					{
						this.OwnerPlantProject.FireHideDownloadProgress(progress);
					}
				}
				catch (System.Exception e)
				{
					ProjectErrorOccurredEventArgs errargs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
					FireErrorOccurred(errargs);
				}
			}
			return true;
		}

		protected virtual void OnDocFileDownloading(DocFileDownloadingEventArgs args)
		{
			this.OwnerPlantProject.FireDocFileDownloading(args);
		}


		/// <summary>
		/// Settles duplicated-tag conflicts: the row that already holds the tag in the tag registry
		/// has "?" appended, and the incoming row named by the conflict takes the plain tag.
		/// Example: with tag "P-101", the existing row becomes "P-101?" and the row with tcd.RowId
		/// gets "P-101". All edited rows are committed together.
		/// </summary>
		public void OverrideTargetConflictTags(PnPSyncConflicts conflicts)
		{
			try
			{
				PnPDatabase db = this.DataLinksManager.GetPnPDatabase();
				List<KeyValuePair<string, string>> tagcolumns = this.DataLinksManager.GetTagEnlistedColumns(TAGREGISTRYTABLE);
				PnPRowIdArray modified = new PnPRowIdArray();

				for (int j = 0; j < conflicts.Count; j++)
				{
					PnPSyncConflict conflict = conflicts[j];
					// Conflicts with any other status are left unchanged.
					if (conflict.Status == DataLinksManager.DLM_DUPLICATED_TAG)
					{
						TagConflictData tcd = conflict.Data as TagConflictData;
						if (db.Tables.Contains(tcd.TableName))
						{
							int rowid = this.DataLinksManager.FindRowByTag(TAGREGISTRYTABLE, tcd.TagValue);
							// FindRowByTag returns -1 when no row holds the tag; the conflict is
							// then skipped.
							if (rowid != -1)
							{
								PnPRow row = db.GetRow(rowid);

								if (row != null)
								{
									PnPTable table = row.Table;

									string colname = GetTagColumn(db, tagcolumns, table);
									if (!string.IsNullOrEmpty(colname))
									{
										row[colname] = String.Format("{0}?", tcd.TagValue);
										modified.AddLast(rowid);
									}
									// A RowId of -1 means there is no incoming row to retag, so
									// only the existing row is changed and Status stays as it was.
									if (tcd.RowId != -1)
									{
										row = db.GetRow(tcd.RowId);

										if (row != null)
										{
											table = row.Table;

											colname = GetTagColumn(db, tagcolumns, table);
											if (!string.IsNullOrEmpty(colname))
											{
												row[colname] = tcd.TagValue;
												modified.AddLast(tcd.RowId);
											}
											// Status is set to 1 once the incoming row is found,
											// even when its table has no tag column.
											tcd.Status = 1;
										}
									}
								}
							}
						}
					}
				}
				// AcceptChanges runs only when at least one row was edited; an exception anywhere
				// skips it and raises an error event.
				if (modified.Count > 0)
				{
					db.AcceptChanges(modified);
				}
			}
			catch (System.Exception e)
			{
				ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e.Message, e);
				FireErrorOccurred(args);
			}
		}

		/// <summary>
		/// Returns the tag column of the first entry whose key table tab is a kind of, so list
		/// order decides between overlapping base tables; it returns empty when none match.
		/// </summary>
		string GetTagColumn(PnPDatabase db, List<KeyValuePair<string, string>> tagcolumns, PnPTable tab)
		{
			foreach (KeyValuePair<string, string> x in tagcolumns)
			{
				if (tab.IsKindOf(x.Key))
				{
					return x.Value;
				}
			}
			return string.Empty;
		}



		/// <summary>
		/// Each get builds a new resolver that settles direct conflicts by downloading.
		/// </summary>
		[XmlIgnore]
		public virtual PnPSyncDirectFilteredConflictResolver LocalWorkspaceConflictResolver
		{
			get
			{
				return new PnPSyncDirectFilteredConflictResolver(PnPSyncDirection.Direct, PnPSyncConflictResolution.Download);
			}
		}

		/// <summary>
		/// Returns a List of all the report Query file names listed in  a project file
		/// </summary>
		internal System.Collections.Specialized.StringCollection GetReportFileNames(XmlDocument doc)
		{
			return GetFileNamesFromElement(doc, "/Project/ReportQueryFiles");
		}
		/// <summary>
		/// Returns a List of all the import/export settings file names listed in  a project file
		/// </summary>
		internal System.Collections.Specialized.StringCollection GetImexSettingsFileNames(XmlDocument doc)
		{
			return GetFileNamesFromElement(doc, "/Project/ImportExportSettingsFiles");
		}
		/// <summary>
		/// Collects the fileName attribute of every child of the selected node, keeping only the
		/// file-name part; an empty collection is returned when the node is missing or has no
		/// children.
		/// </summary>
		internal System.Collections.Specialized.StringCollection GetFileNamesFromElement(XmlDocument doc, string nodename)
		{
			System.Collections.Specialized.StringCollection fileNames = new System.Collections.Specialized.StringCollection();

			XmlNode reportsNode = doc.SelectSingleNode(nodename);
			if ((reportsNode != null) && reportsNode.HasChildNodes)
			{
				XmlNodeList fileNamesNodes = reportsNode.ChildNodes;
				foreach (XmlNode fileNameNode in fileNamesNodes)
				{
					XmlAttributeCollection attrs = fileNameNode.Attributes;
					fileNames.Add(System.IO.Path.GetFileName(attrs.GetNamedItem("fileName").Value));
				}
			}
			return fileNames;
		}

		/// <summary>
		/// Returns true only when the table was created by this call; an existing table is left
		/// unchanged and false is returned. The index on PnPDrawingGuid backs the per-drawing
		/// selects below.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public bool CreateDrawingCustomPropertiesTable()
		{
			PnPDatabase db = this.DataLinksManager.GetPnPDatabase();
			PnPTable basetab = db.Tables[PnPDatabase.PnPBase];
			if (!db.Tables.Contains(DWGCUSTOMTABLENAME))
			{
				PnPTable dwgprop = new PnPTable(DWGCUSTOMTABLENAME, basetab, false);
				PnPColumn guidcol = new PnPColumn("PnPDrawingGuid", typeof(string), 255);
				dwgprop.Columns.Add(guidcol);
				PnPColumn namecol = new PnPColumn("Name", typeof(string), 255);
				dwgprop.Columns.Add(namecol);
				PnPColumn desccol = new PnPColumn("Description", typeof(string), 255);
				dwgprop.Columns.Add(desccol);
				PnPColumn valcol = new PnPColumn(DWGCUSTPROPVALUECOLUMN, typeof(string), 255);
				dwgprop.Columns.Add(valcol);

				db.Tables.Add(dwgprop);

				StringCollection cols = new StringCollection();
				cols.Add("PnPDrawingGuid");
				PnPTableIndex idx = new PnPTableIndex(DWGCUSTPROPIDXNAME, DWGCUSTOMTABLENAME, cols);
				db.CreateIndex(idx);

				return true;
			}
			return false;
		}
		/// <summary>
		/// Deletes every custom property row of the drawing and commits them together; on failure
		/// the collected rows are rolled back and an error event is raised.
		/// </summary>
		public void RemoveDrawingCustomProperties(string sGuid) 
		{
			if (string.IsNullOrEmpty(sGuid))
				return; // no results, nothing to remove

			PnPDatabase db = this.DataLinksManager.GetPnPDatabase();
			PnPRowIdArray modifiedids = new PnPRowIdArray();
			try
			{
				PnPRow[] dwgrows = SelectCustomPropertiesRows(sGuid);

				if (dwgrows != null && dwgrows.Length > 0)
				{
					foreach (PnPRow r in dwgrows)
					{
						modifiedids.AddLast(r.RowId);
						r.Delete();
					}
					db.AcceptChanges(modifiedids);
				}
			}
			catch (System.Exception e1)
			{
				db.RejectChanges(modifiedids);
				ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e1.Message, e1);
				this.FireErrorOccurred(args);
			}
		}
		/// <summary>
		/// Rows whose fields cannot be read still produce a property with defaults for those
		/// fields. Errors leave a partial or empty list, never null.
		/// </summary>
		internal List<DrawingCustomProperty> GetDrawingCustomPropertiesAsList(string sGuid)
		{
			List<DrawingCustomProperty> props = new List<DrawingCustomProperty>();
			try
			{
				PnPRow[] dwgrows = SelectCustomPropertiesRows(sGuid);

				if (dwgrows != null)
				{
					foreach (PnPRow r in dwgrows)
					{
						DrawingCustomProperty prop = RowToCustomProperty(r);
						props.Add(prop);
					}
				}
			}
			catch (System.Exception e)
			{
				FireErrorOccurred(new ProjectErrorOccurredEventArgs(this, e.Message, e));
			};
			return props;
		}
		public DrawingCustomProperty[] GetDrawingCustomProperties(string sGuid)
		{
			List<DrawingCustomProperty> props = GetDrawingCustomPropertiesAsList(sGuid);
			if (props == null)
				return new DrawingCustomProperty[] { };
			return props.ToArray();
		}

		/// <summary>
		/// Makes the drawing's stored properties match props. Existing rows are keyed by Name,
		/// ignoring case: matched rows are updated, unmatched props are added, and leftover rows
		/// are deleted. Example: stored A and B with props a and C updates A, adds C and deletes B.
		/// Returns false only for a null list.
		/// </summary>
		public bool SetDrawingCustomProperties(string dguid, List<DrawingCustomProperty> props)
		{
			if (props == null)
				return false;
			PnPDatabase db = this.DataLinksManager.GetPnPDatabase();
			PnPTable dwgprop = db.Tables[Project.DWGCUSTOMTABLENAME];

			Dictionary<string, PnPRow> dprops = new Dictionary<string, PnPRow>(StringComparer.OrdinalIgnoreCase);
			PnPRow[] rows = SelectCustomPropertiesRows(dguid);
			PnPRowIdArray modifiedids = new PnPRowIdArray();
			foreach (PnPRow r in rows)
			{
				// If two stored rows share a name, the later row wins the key, and the earlier one
				// is neither updated nor deleted.
				dprops[(string)r["Name"]] = r;
				modifiedids.AddLast(r.RowId);
			}

			foreach (DrawingCustomProperty prop in props)
			{
				PnPRow r = null;
				if (dprops.TryGetValue(prop.Name, out r))
				{
					r.BeginEdit();
					DrawingCustomPropertyToRow(prop, r);
					r.EndEdit();
					// Removing the matched name means a repeated name later in props is added as a
					// new row.
					dprops.Remove(prop.Name);
				}
				else
				{
					r = dwgprop.NewRow();
					r["PnPDrawingGuid"] = dguid;
					DrawingCustomPropertyToRow(prop, r);
					dwgprop.Rows.Add(r);
					// New rows' ids join the same commit as the updated and deleted ones.
					modifiedids.AddLast(r.RowId);
				}
			}
			foreach (KeyValuePair<string, PnPRow> kp in dprops)
			{
				kp.Value.Delete();
			}
			db.AcceptChanges(modifiedids);

			return true;
		}

		/// <summary>
		/// Each column is read separately, so a missing or non-string value leaves only that field
		/// at its default.
		/// </summary>
		internal DrawingCustomProperty RowToCustomProperty(PnPRow row)
		{
			DrawingCustomProperty prop = new DrawingCustomProperty();
			prop.Id = row.RowId;
			try
			{
				prop.Name = (string)row["Name"];
			}
			catch
			{ };
			try
			{
				prop.Description = (string)row["Description"];
			}
			catch { };
			try
			{
				prop.Value = (string)row[Project.DWGCUSTPROPVALUECOLUMN];
			}
			catch { };
			return prop;
		}

		/// <summary>
		/// Copies the row id back into prop, then writes each field separately, ignoring any column
		/// that rejects its value.
		/// </summary>
		internal void DrawingCustomPropertyToRow(DrawingCustomProperty prop, PnPRow row)
		{
			prop.Id = row.RowId;
			try
			{
				row["Name"] = prop.Name;
			}
			catch
			{ };
			try
			{
				row["Description"] = prop.Description;
			}
			catch { };
			try
			{
				row[Project.DWGCUSTPROPVALUECOLUMN] = prop.Value;
			}
			catch { };
			return;
		}

		/// <summary>
		/// The GUID is quoted with ToSQLLiteral, so the filter compares against a literal string
		/// value.
		/// </summary>
		internal PnPRow[] SelectCustomPropertiesRows(string dwgguid)
		{
			PnPDatabase db = this.DataLinksManager.GetPnPDatabase();
			PnPTable customtab = db.Tables[Project.DWGCUSTOMTABLENAME];
			return customtab.Select(string.Format("{0}={1}", "PnPDrawingGuid", PnPDatabase.ToSQLLiteral(dwgguid)));
		}
	}
}
