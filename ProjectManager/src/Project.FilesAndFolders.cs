namespace Autodesk.ProcessPower.ProjectManager
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using Autodesk.ProcessPower.Common;
    using Autodesk.ProcessPower.PnPSchema;
    using Autodesk.ProcessPower.DataLinks;
    using Autodesk.ProcessPower.DataObjects;
    using Autodesk.ProcessPower.DataObjects.Synchronization;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Interop;
    using System.Xml;
    using System.IO;
    using acApp = Autodesk.AutoCAD.ApplicationServices.Application;
    using System.ComponentModel;
    using ProcessPower.Common.JobProcessor;

    /// <summary>
    /// This class provides attributes and methods to load/save an AutoCAD project (.apj) and work with the project drawing files.
    /// </summary>
    public abstract partial class Project : XmlDocument
    {
        #region Project Synchronization

        #region Clound methods

        /// <summary>
        /// Checks if the drawing contains crossed xreferences. 
        /// </summary>
        /// <returns></returns>
        protected bool NestedXRefsAreLegal(Database db, string sProjType, bool bTreatNonProjectFileAsValid, ref bool bNonProject, ref bool bCrossPart, StringCollection xrefPath)
        {
            // Starts legal, so a drawing with no xref blocks passes.
            bool xrefsAreLegal = true;

            Transaction atrans = db.TransactionManager.StartTransaction();
            using (atrans)
            {
                BlockTable blockTable = atrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId objId in blockTable)
                {
                    BlockTableRecord blockTableRecord = atrans.GetObject(objId, OpenMode.ForRead) as BlockTableRecord;
                    if (blockTableRecord.IsFromExternalReference || blockTableRecord.IsFromOverlayReference)
                    {
                        // Relative xref paths are resolved against the host drawing's folder;
                        // Path.Combine returns PathName unchanged when it is already absolute.
                        string xrefFile = Path.Combine(Path.GetDirectoryName(db.Filename), blockTableRecord.PathName);
                        string sFullPath = Path.GetFullPath(xrefFile);

                        // A missing, unresolvable or already visited xref counts as legal, and the
                        // scan goes on with the next block of this drawing.
                        if (String.IsNullOrEmpty(sFullPath) || !File.Exists(sFullPath) || xrefPath.Contains(sFullPath.ToLower()))
                        {
                            xrefsAreLegal = true;
                            continue;
                        }

                        // Paths are stored lower-cased so the visited test ignores case, matching
                        // Windows file names.
                        if (!xrefPath.Contains(sFullPath.ToLower()))
                            xrefPath.Add(sFullPath.ToLower());

                        // The xref is read into a side database (no default objects, no document)
                        // so nothing is opened in the editor.
                        using (Database xdb = new Database(false, true))
                        {
                            try
                            {
                                xdb.ReadDwgFile(sFullPath, FileShare.ReadWrite, true, null);
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception)
                            {
                                xrefsAreLegal = true;
                                continue;
                            }

                            bool bNoPnPAttributes = false;

                            string sDwgGuid = xdb.FingerprintGuid;
                            int drawingId = DataLinksManager.GetDrawingId(sDwgGuid);

                            string sFileProjPartType = PnPProjectUtils.GetProjectPartTypeFromDrawingFile(xdb); // p&id, plant, etc

                            if (string.IsNullOrEmpty(sFileProjPartType))
                            {
                                // A drawing with no part type but with a version stamp belongs to
                                // some plant part; it only fits a P&ID project. A drawing with
                                // neither is treated as a plain AutoCAD file.
                                if (PnPProjectUtils.DoesDrawingHaveVersion(xdb))
                                {
                                    if (String.Compare(sProjType, "PnId", true) != 0) // we can always add drawing to p&id project
                                        bCrossPart = true;
                                }
                                else
                                    bNoPnPAttributes = true;
                            }
                            else
                            {
                                if (String.Compare(sFileProjPartType, sProjType, true) != 0)
                                    bCrossPart = true;
                            }

                            // bCrossPart is shared by reference across the recursion; once set by
                            // any xref it stays set and forces an illegal result all the way up.
                            xrefsAreLegal = !bCrossPart;

                            if (bCrossPart)
                            {
                                break;
                            }

                            // Rules for a non-project xref: Piping rejects plain files and files
                            // not registered in the DataLinks store (id -1); P&ID accepts
                            // everything; other parts reject only registered-type drawings that
                            // lack a store id.
                            if (bTreatNonProjectFileAsValid)
                                bNonProject = false;// treat it as if we know all xreference are proj type
                            else if (String.Compare(sProjType, "Piping", true) == 0)
                                bNonProject = (bNoPnPAttributes || drawingId == -1);
                            else if (String.Compare(sProjType, "PnId", true) == 0)
                                bNonProject = false; // we can always add drawing to p&id project
                            else
                                bNonProject = (!bNoPnPAttributes && drawingId == -1);

                            xrefsAreLegal = !bNonProject;

                            if (bNonProject)
                            {
                                break;
                            }

                            // Recurse into the xref's own references with the same visited set, so
                            // each file is opened at most once per check.
                            xrefsAreLegal = NestedXRefsAreLegal(xdb, sProjType, bTreatNonProjectFileAsValid, ref bNonProject, ref bCrossPart, xrefPath);

                            if (!xrefsAreLegal)
                            {
                                break;
                            }

                        } // Database using block

                    } // if xref or overlay ref block
                } // for each block in block table collection
            } // using transaction block

            return xrefsAreLegal;
        }

        /// <summary>
        /// Check is the xrefs associated with this file are compatible with this project (if it is a project file)
        /// </summary>
        /// <param name="sFile">file to check</param>
        /// <param name="bTreatNonProjectFileAsValid">if true, the method treats non project files as if they are valid</param>
        /// <returns>true if the file or one of the its xrefs are of a different project type and false if its non project</returns>
        /// 
        public virtual bool AllXrefsAreLegal(string sFile, bool bTreatNonProjectFileAsValid)
        {
            bool xrefsAreLegal = true;
            string sProjectPartName = string.Empty;
            sProjectPartName = OwnerPlantProject.ProjectPartName(this);      // p&id, piping, plant ...

            // A P&ID part accepts drawings from anywhere, so the non-project check is switched off
            // for the whole walk.
            if (String.Compare(sProjectPartName, "PnId", true) == 0)
                bTreatNonProjectFileAsValid = true;

            using (Database db = new Database(false, true))
            {
                try
                {
                    db.ReadDwgFile(sFile, FileShare.ReadWrite, true, null);
                }
                catch (Exception)
                {
                    return true;  // it's forbidden for cloud projects - if the file is corrupted we don't know what kind of xrefs are in the drawing
                }

                bool bNonProject = false;   // True if the drawing has non project xrefs in it or the drawing itself is non-project
                bool bCrossPart = false;    // true if the drawing xrefs contain another project part types (p&id, plant ...)
                StringCollection xrefPath = new StringCollection();
                // The top drawing goes into the visited set first, so an xref that loops back to
                // it stops the walk instead of recursing forever.
                xrefPath.Add(sFile.ToLower());
                xrefsAreLegal = NestedXRefsAreLegal(db, sProjectPartName, bTreatNonProjectFileAsValid, ref bNonProject, ref bCrossPart, xrefPath);
            }

            return xrefsAreLegal;
        }

        #endregion Clound methods

        /// <summary>
        /// Moves an item from one folder to another
        /// </summary>
        /// <param name="id">id of the drawing to be moved</param>
        /// <param name="parentid">id of the folder to which the drawing needs to be moved to. -1 is the root folder</param>
        /// <param name="rootRelPath">When target folder is root, its relative path. Is used only when bMoveFile==false</param>
        /// <param name="bCommit">Should the changes be commited</param>
        /// <param name="bMoveFile">Should the file (or folder with files) get moved or only the record is moved</param>
        /// <returns></returns>
        public bool MoveProjectItem(int id, int parentid, string rootRelPath, bool bCommit, bool bMoveFile)
        {
            // Ids 0 and below are never valid items; -1 stands for the root only as parentid.
            if (id <= 0)
                return false;

            PnPProjectFolder targetFolder = null;

            string targetFolderGuid = string.Empty;
            // A parentid of 0 or less means the root folder, so targetFolderGuid stays empty and
            // the item is re-parented to the root.
            if (parentid > 0)
            {
                targetFolder = GetFolder(parentid);

                if (targetFolder == null)
                    return false;

                targetFolderGuid = targetFolder.Guid;
            }

            PnPProjectItem item = GetProjectItem(id);

            if (item is PnPProjectFile)
            {
                PnPProjectFile dwg = item as PnPProjectFile;
                if (bMoveFile)
                {
                    string targetFolderLocal = string.Empty;
                    if (targetFolder == null)
                        targetFolderLocal = ResolvedProjectDwgDirectory;
                    else
                        targetFolderLocal = GetLocalResolvedFolderPath(targetFolder);

                    if (string.IsNullOrEmpty(targetFolderLocal))
                        return false;

                    string sourceFullFilePath = GetLocalResolvedFilePath(dwg);

                    string targetFullFilePath = Path.Combine(targetFolderLocal, dwg.Name);

                    // Paths are compared case-insensitively after normalising, so moving a drawing
                    // to the folder it is already in skips the disk rename. The record is still
                    // re-parented below.
                    if (string.Compare(
                        Path.GetFullPath(sourceFullFilePath),
                        Path.GetFullPath(targetFullFilePath), true) != 0)
                    {
                        // The rename is not committed here; the commit, if any, happens with the
                        // parent change in SetItemParent.
                        if (!RenameFile(dwg, targetFullFilePath, false))
                            return false;
                    }
                }
                else
                {
                    // Record-only move: the file stays where it is and only the stored relative
                    // path is rewritten, e.g. relPath "Plant\Area1" and name "P-01.dwg" give
                    // "Plant\Area1\P-01.dwg".
                    string relPath = string.Empty;
                    if (targetFolder == null)
                        relPath = rootRelPath;
                    else
                        relPath = targetFolder.RelativeFolderPath;

                    if (string.IsNullOrEmpty(relPath))
                        return false;

                    string oldRelPath = dwg.RelativeFileName;
                    string newRelPath = Path.Combine(relPath, dwg.Name);

                    if (string.Compare(oldRelPath, newRelPath, true) != 0)
                    {
                        dwg.RelativeFileName = Path.Combine(relPath, dwg.Name);
                        if (!UpdateProjectItem(dwg, false))
                            return false;
                    }
                }
            }
            else if (item is PnPProjectFolder)
            {
                PnPProjectFolder folder = item as PnPProjectFolder;
                if (bMoveFile)
                {
                    string targetFolderLocal = string.Empty;
                    if (targetFolder == null)
                        targetFolderLocal = ResolvedProjectDwgDirectory;
                    else
                        targetFolderLocal = GetLocalResolvedFolderPath(targetFolder);

                    if (string.IsNullOrEmpty(targetFolderLocal))
                        return false;

                    try
                    {
                        string sourceFolderPath = GetLocalResolvedFolderPath(folder);

                        string targetFolderPath = Path.Combine(targetFolderLocal, folder.Name);
                        // An existing folder of the same name at the target is not merged or
                        // overwritten; the move is refused.
                        if (Directory.Exists(targetFolderPath))
                            return false;


                        // The disk move happens before the record update. If the update then
                        // fails, the folder has moved on disk while the record still points at the
                        // old place.
                        Directory.Move(sourceFolderPath, targetFolderPath);

                        // Relative and UNC paths are stored against the folder that holds the
                        // project file.
                        string projectRootFolder = Path.GetDirectoryName(m_strProjectXML);

                        FileHelper fh = new FileHelper(projectRootFolder, targetFolderPath);

                        folder.RelativeFolderPath = fh.RelativeFileName;
                        folder.UniversalFileName = fh.UNCFileName;
                        folder.AbsoluteFolderPath = targetFolderPath;

                        UpdateFolder(folder.Guid, folder);
                    }
                    // when it fails, return false so that it can be handle in the caller code
                    //
                    catch (Exception e)
                    {
                        ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                        FireErrorOccurred(args);
                        return false;
                    }
                }
            }

            // Both file and folder moves, and an item that is neither, end here; with bCommit
            // false the caller must accept the pending row change later.
            return SetItemParent(id, targetFolderGuid, bCommit);
        }

        /// <summary>
        /// This method set the parent for the specified file or folder item in the DataLinksManagerr
        /// having the specified id.
        /// </summary>
        /// <param name="id">the id of a file or folder item</param>
        /// <param name="parentguid">the guid of a folder item</param>
        /// <param name="bCommit"></param>
        /// <returns>true if the file/folder item is updated successfully, false otherwise</returns>
        [Browsable(false)]
        protected bool SetItemParent(int id, string parentguid, bool bCommit)
        {
            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            PnPRowIdArray rowIds = new PnPRowIdArray();
            // Only this one row is accepted or rejected, so other pending edits in the store are
            // left alone.
            rowIds.AddLast(id);

            try
            {
                DataLinksManager.SetItemParent(id, parentguid);

                if (bCommit)
                    db.AcceptChanges(rowIds);
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                FireErrorOccurred(args);

                // Rollback is best-effort; a failing reject is swallowed so the original error is
                // the one reported.
                try
                {
                    db.RejectChanges(rowIds);
                }
                catch { };

                return false;
            }

            return true;
        }

        /// <summary>
        /// Update a dwg file with the latest dwg changes. It is used for dwg files under
        /// managed projects.
        /// </summary>
        /// <param name="pdwg"></param>
        /// <returns></returns>
        public PnPProjectFile UpdateDrawing(PnPProjectFile pdwg)
        {
            try
            {
                // The old record is dropped first so the drawing can be registered again under a
                // new guid. If re-reading or re-adding fails, the result is null and the old
                // record stays removed.
                PnPProjectUtils.RemoveDrawingFromDataLinksManager(pdwg.OwnerProject, pdwg.Guid, pdwg.ResolvedFilePath);

                using (Database db = new Database(false, true))
                {
                    db.ReadDwgFile(pdwg.AbsoluteFileName, FileShare.ReadWrite, true, null);

                    PnPSyncConflicts conflicts = null;
                    // bForceNewGuid true writes a fresh fingerprint guid into the drawing, so it
                    // cannot collide with the record just removed.
                    string guid = AddDrawingToProject(null, db, pdwg.AbsoluteFileName, pdwg.Name, pdwg.OwnerProject.PartName, false, ref conflicts, true); // need a new guid
                    return GetDwgFile(guid);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Renames the drawing file
        /// </summary>
        /// <param name="pdwg"></param>
        /// <param name="newDwgName"></param>
        /// <param name="bCommit"></param>
        /// <returns></returns>
        public bool RenameFile(PnPProjectFile pdwg, string newDwgName, bool bCommit)
        {
            if (pdwg == null)
                return false;

            string path = pdwg.ResolvedFilePath;
            // A missing source file is not an error: only the stored names are updated, so this
            // also serves to repoint a record at a file that was moved already.
            if (File.Exists(path))
            {
                FileAttributes fa = FileAttributes.Normal;
                try
                {
                    // File.Move fails on some read-only files, so the flag is cleared for the move
                    // and put back on the new name afterwards.
                    fa = File.GetAttributes(path);
                    if ((fa & FileAttributes.ReadOnly) != 0)
                        File.SetAttributes(path, fa & ~FileAttributes.ReadOnly);

                    File.Move(path, newDwgName);

                    // set it back to readonly if it is
                    if ((fa & FileAttributes.ReadOnly) != 0)
                    {
                        try
                        {
                            File.SetAttributes(newDwgName, fa);
                        }
                        catch { }
                    }
                }
                catch
                {
                    // On failure the original attributes are restored on the old path, since the
                    // file was not moved.
                    if ((fa & FileAttributes.ReadOnly) != 0)
                    {
                        try
                        {
                            File.SetAttributes(path, fa);
                        }
                        catch { }
                    }
                    return false;
                }
            }

            string projectRootFolder = Path.GetDirectoryName(m_strProjectXML);

            // newDwgName is a full path; the stored name is only the file part, e.g.
            // "C:\Proj\Dwg\P-02.dwg" gives "P-02.dwg".
            pdwg.Name = Path.GetFileName(newDwgName);

            pdwg.AbsoluteFileName = newDwgName;
            pdwg.RelativeFileName = FileHelper.RelativePathTo(projectRootFolder, newDwgName);

            pdwg.UniversalFileName = ShareCollection.PathToUnc(newDwgName);

            return UpdateProjectItem(pdwg, bCommit);
        }

        /// <summary>
        /// Renames a drawing file.
        /// The project itself doesn't own the drawing file. Instead
        /// it keeps track the drawing file location.
        /// </summary>
        /// <param name="dwgid">the id of the drawing to be renamed</param>
        /// <param name="newDwgName">the new drawing path</param>
        /// <returns></returns>
        public bool RenameFile(int dwgid, string newDwgName)
        {
            return RenameFile(GetProjectItem(dwgid) as PnPProjectFile, newDwgName, true);
        }

        /// <summary>
        /// Renames a drawing file.
        /// The project itself doesn't own the drawing file. Instead
        /// it keeps track the drawing file location.
        /// </summary>
        /// <param name="dwgGuid">the guid of the drawing to be renamed</param>
        /// <param name="newDwgName">the new drawing path</param>
        /// <returns></returns>
        public bool RenameFile(string dwgGuid, string newDwgName)
        {
            return RenameFile(GetProjectItem(dwgGuid) as PnPProjectFile, newDwgName, true);
        }

        public virtual bool RemovePnPDrawingFile(string drawinguid)
        {
            PnPProjectDrawing pdwg = GetDwgFile(drawinguid);
            if (pdwg == null)
                return false;

            int nDrawingId = pdwg.Id;

            // The open database is looked up only so handlers can see it; when the drawing is not
            // loaded they get null.
            Database db = null;
            try
            {
                db = DataLinksManager.GetDrawing(nDrawingId);
            }
            catch { }

            // Handlers run before the record is removed, while the drawing id still resolves.
            if (m_DrawingToBeRemovedEvent != null)
            {
                m_DrawingToBeRemovedEvent(this, new DrawingToBeRemovedEventArgs(nDrawingId, db));
            }

            if (s_AddOrRemoveDwgEvent != null && OwnerPlantProject != null)
            {
                string sOwnerPartName = OwnerPlantProject.ProjectPartName(this);

                if (!string.IsNullOrEmpty(sOwnerPartName))
                    s_AddOrRemoveDwgEvent(this, new AddOrRemoveDrawingEventArgs(drawinguid, sOwnerPartName, false));
            }

            string sDwgFilePath = pdwg.ResolvedFilePath;
            if (!PnPProjectUtils.RemoveDrawingFromDataLinksManager(this, drawinguid, sDwgFilePath))
                return false;

            return true;
        }

        /// <summary>
        /// Updates the specified item (file or folder) to project Project items.
        /// Project will manager the folder/file structures database so we can
        /// easily manage the folder and drawing files.
        /// </summary>
        /// <param name="pdwg"></param>
        /// <param name="bCommit"></param>
        /// <returns></returns>
        public bool UpdateProjectDrawing(PnPProjectDrawing pdwg, bool bCommit)
        {
            return UpdateProjectItem(pdwg, bCommit);
        }

        /// <summary>
        /// Updates the specified item (file or folder) to project Project items.
        /// Project will manager the folder/file structures database so we can
        /// easily manage the folder and drawing files.
        /// </summary>
        /// <param name="pdwg"></param>
        /// <param name="bCommit"></param>
        /// <returns></returns>
        public bool UpdateProjectItem(PnPProjectItem pdwg, bool bCommit)
        {
            // Unsaved items have no row yet and cannot be updated here.
            if (pdwg.Id <= 0)
                return false;

            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            PnPRow pdwgRow = db.GetRow(pdwg.Id);
            if (pdwgRow == null)
                return false;

            PnPRowIdArray rowIdArray = new PnPRowIdArray();
            rowIdArray.AddLast(pdwg.Id);

            try
            {
                // Update the drawing record in the DLM
                pdwg.UpdateRow(pdwgRow);

                // Accept the row changes
                if (bCommit)
                    db.AcceptChanges(rowIdArray);

                return true;
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                FireErrorOccurred(args);

                // Without a commit the row edit is left as is for the caller to accept or reject.
                if (bCommit)
                {
                    try
                    {
                        db.RejectChanges(rowIdArray);
                    }
                    catch { };
                }
            }

            return false;
        }

        public static event DrawingToBeRemovedEventHandler DrawingToBeRemovedEvent
        {
            add { m_DrawingToBeRemovedEvent += value; }
            remove { m_DrawingToBeRemovedEvent -= value; }
        }

        /// <summary>
        /// The method returns the fingerprint guid for a drawing in the project. It will add
        /// new drawing to the project if it doesn't already exist.
        /// </summary>
        /// <param name="sFile">the full path of the drawing</param>
        /// <param name="sTitle"></param>
        /// <param name="bSameFileAlreadyExists"></param>
        /// <param name="conflicts"></param>
        /// <returns></returns>
        public virtual string GetFingerprintGuid(
            string sFile,
            string sTitle,
            ref bool bSameFileAlreadyExists,
            ref PnPSyncConflicts conflicts)
        {
            return string.Empty;
        }

        /// <summary>
        /// The method returns the fingerprint guid for a drawing in the project. It will add
        /// new drawing to the project if it doesn't already exist.
        /// </summary>
        /// <param name="sFile">the full path of the drawing</param>
        /// <param name="sTitle"></param>
        /// <param name="bSameFileAlreadyExists">True if file already exists</param>
        /// <param name="conflicts">PnPSyncConflicts to collect conflicts in</param>
        /// <returns>the drawing guid for the specified file</returns>
        protected internal string GetFingerprintGuid(
            string sFile,
            string sTitle,
            string sProjectPartType,
            ref bool bSameFileAlreadyExists,
            ref PnPSyncConflicts conflicts)
        {
            // Scan through opened drawings, open the file if not found
            //
            DocumentCollection dwgs = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
            // Read-only open documents are skipped, so such a drawing is opened again from disk
            // below.
            foreach (Document dwg in dwgs)
            {
                if (dwg.IsReadOnly)
                    continue;

                // Document names hold the full path, compared case-insensitively with sFile.
                if (String.Compare(dwg.Name, sFile, true) == 0)
                {
                    try
                    {
                        // The open document's database is used so the guid and hint go into the
                        // copy the user is editing.
                        return AddDrawingToProject(dwg, dwg.Database, sFile, sTitle, sProjectPartType, bSameFileAlreadyExists, ref conflicts);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception e)
                    {
                        HandleAcadException(e, sFile);
                        return string.Empty;
                    }
                }
            }

            // Create a new database instance and read the drawing file
            //
            using (Database db = new Database(false, true))
            {
                try
                {
                    db.ReadDwgFile(sFile, FileShare.ReadWrite, true, null);
                    return AddDrawingToProject(null, db, sFile, sTitle, sProjectPartType, bSameFileAlreadyExists, ref conflicts);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception e)
                {
                    HandleAcadException(e, sFile);
                    return string.Empty;
                }
                catch (Exception e)
                {
                    ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                    FireErrorOccurred(args);
                }
            }
            return string.Empty;
        }

        // There are three scenarios:
        // a. the drawing is in the opened document collections and writtable: use the database
        //    object in the document object
        // b. the drawing is in the opened document collections and not writtable: open the drawing
        //    for writting
        // c. the drawing is not opened: open the drawing for writting
        //
        private string AddDrawingToProject(
                    Document doc,
                    Database db,
                    string sFile,
                    string sTitle,
                    string sProjectPartType,
                    bool bSameFileAlreadyExists,
                    ref PnPSyncConflicts conflicts,
                    bool bForceNewGuid = false)
        {
            bool bWriteHint = false;
            bool bSaveDrawing = false;

            string sGuid = string.Empty;

            // define drawing guid and force newGuid if necessary
            // it will write it to the drawing database if it is necessary
            //
            if (bForceNewGuid)
            {
                // "B" format gives a braced guid like "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}",
                // the form stored as the fingerprint.
                sGuid = System.Guid.NewGuid().ToString("B");

                if (doc != null)
                {
                    // An open document must be locked before its database is written from outside
                    // a command.
                    using (doc.LockDocument())
                    {
                        db.FingerprintGuid = sGuid;
                    }
                }
                else db.FingerprintGuid = sGuid;
            }
            else
            {
                sGuid = DefineDrawingGuid(db, doc, ref bForceNewGuid, sProjectPartType, sTitle);
            }

            // Add drawing to DataLinks Manager and write hint
            //
            if (!bSameFileAlreadyExists)
            {
                bWriteHint = AddDrawingToDLMWriteHint(db, doc, sTitle, sFile, sProjectPartType, bForceNewGuid, ref conflicts);
                bSaveDrawing = bWriteHint;
            }

            // inform document service that project file was added
            if (OwnerPlantProject != null && OwnerPlantProject.DocumentService != null)
            {
                //do it only for PnPProjectFile. not PnPDrawingHintInfo
                PnPProjectFile file = GetProjectItem(sGuid) as PnPProjectFile;
                if (file != null)
                {
                    OwnerPlantProject.DocumentService.ProjectFileAdded(file);
                }
            }

            // save with qsave or save only if the hint was written
            //
            if (bSaveDrawing)
            {
                if (!SaveDrawing(doc, db, sFile))
                    return string.Empty;
            }

            // An empty result means the drawing was not newly registered, even when a guid was
            // defined.
            if (bWriteHint)
                return sGuid;

            return string.Empty;
        }

        private string DefineDrawingGuid(Database db, Document doc, ref bool bNewGuid, string sProjectPartType, string sTitle)
        {
            string sGuid = db.FingerprintGuid;
            bool validGuid = true;
            try
            {
                System.Guid gui = new System.Guid(sGuid);
            }
            catch
            {
                validGuid = false;
            }

            // Exists in DLM or not valid guid - force new guid
            bNewGuid = !validGuid || DataLinksManager.GetDrawingId(db.FingerprintGuid) > 0;

            // Only a non-default document service goes on to the cloud checks; with the default
            // service a valid, unused guid is kept.
            if (!bNewGuid && OwnerPlantProject != null && OwnerPlantProject.DocumentService != null && !(OwnerPlantProject.DocumentService is DocumentServerDefault))
            {
                //HUBBUG: #18680145 Copying P&ID and Piping drawings with the same name using Windows

                try
                {
                    if (OwnerPlantProject.IsCloudProject())
                    {
                        if (sProjectPartType == "PnId" || sProjectPartType == "Piping")
                        {
                            // GetProject return document with TRANSACTION but rows don't show properly (there is no way to force reload in the mean time)
                            // It seems that some dangling transaction caused it to not show created rows

                            PnPDatabase newPdb = DataLinksManager.ReadCacheBlob(db);

                            if (newPdb != null)
                            {
                                var tableDrawings = newPdb.Tables["PnPDrawings"];
                                var rowsDrawings = tableDrawings.Select();

                                foreach (var row in rowsDrawings)
                                {
                                    string name = row["Dwg Name"].ToString();
                                    // Stored names carry an extension; it is cut at the last dot
                                    // before comparing with sTitle, e.g. "P-01.dwg" gives "P-01".
                                    name = name.Substring(0, name.LastIndexOf('.'));

                                    // Any stored row whose name differs from the title forces a
                                    // new guid; the loop does not stop at the first match.
                                    if (name != sTitle)
                                    {
                                        // Always force new guid for Merged projects 
                                        bNewGuid = true;
                                    }
                                }
                            }
                            else
                            {
                                bNewGuid = true;
                            }
                        }
                        else
                        {
                            bNewGuid = true;
                        }
                    }
                    else
                    {
                        bNewGuid = true;
                    }
                }
                catch
                {
                    bNewGuid = true;
                }
            }

            if (bNewGuid)
            {
                sGuid = System.Guid.NewGuid().ToString("B");

                if (doc != null)
                {
                    using (doc.LockDocument())
                    {
                        db.FingerprintGuid = sGuid;
                    }
                }
                else db.FingerprintGuid = sGuid;
            }
            return sGuid;
        }

        private bool AddDrawingToDLMWriteHint(Database db, Document doc, string sTitle, string sFile, string sProjectPartType, bool bNewGuid, ref PnPSyncConflicts conflicts)
        {
            DocumentLock docLock = null;
            bool bWriteHint = false;
            try
            {
                // The lock is held across both the store registration and the dictionary write,
                // and released in finally even when they throw.
                if (doc != null)
                {
                    docLock = doc.LockDocument();
                }

                bWriteHint = PnPProjectUtils.AddDrawingToDataLinksManager(
                              this,
                              db,
                              sTitle,
                              sFile,
                              bNewGuid,
                        ref   conflicts);

                if (bWriteHint)
                {
                    string dwgGuid = db.FingerprintGuid;

                    //NOTE: Must use start foreground transaction
                    using (Transaction tran = db.TransactionManager.StartTransaction())
                    {
                        WriteHintToDictionary(tran, db, dwgGuid, sFile, sProjectPartType);
                        PnPDrawingHintInfo hint = new PnPDrawingHintInfo(tran, db);
                        hint.LastWriteNonProject = false;
                        tran.Commit();
                    }
                }
            }
            finally
            {
                if (docLock != null)
                {
                    docLock.Dispose();
                }
            }
            return bWriteHint;
        }

        private bool SaveDrawing(Document doc, Database db, string sFile)
        {
            bool bRes = true;

            try
            {
                if (doc != null)
                {
                    string qsaveCmd = string.Empty;
                    // The COM document saves directly; if it cannot be obtained, QSAVE is queued,
                    // which runs only after the current command ends, so a true result does not
                    // yet mean the file is saved.
                    AcadDocument aDoc = doc.GetAcadDocument() as AcadDocument;
                    if (aDoc == null)
                    {
                        qsaveCmd = "_.qsave\n";
                    }
                    else
                    {
                        aDoc.Save();
                        qsaveCmd = null;
                    }

                    if (qsaveCmd != null)
                        doc.SendStringToExecute(qsaveCmd, false, false, false);
                }
                else if (db != null)
                {
                    System.Drawing.Bitmap thumb = db.ThumbnailBitmap;
                    // Keeps the existing preview image, since a side database cannot render a new
                    // one.
                    db.RetainOriginalThumbnailBitmap = true;

                    //HUBBUG: Always write dwg with DCF embedded, we need it for KICK
                    //NOTE: That needs to happen before FingerprintGuid is written
                    using (new DatabaseForceDcfCommitOnSave(db))
                    {
                        Database workingDb = null;
                        try
                        {
                            //create a temp database if not exists
                            if (HostApplicationServices.WorkingDatabase == null)
                            {
                                workingDb = new Database();
                                HostApplicationServices.WorkingDatabase = workingDb;
                            }

                            // Always saved in the AC1032 file format, whatever the drawing's
                            // original version.
                            db.SaveAs(sFile, DwgVersion.AC1032);
                        }
                        finally
                        {
                            if (workingDb != null)
                            {
                                HostApplicationServices.WorkingDatabase = null;
                                workingDb.Dispose();
                            }
                        }
                    }
                }

            }
            catch
            {
                bRes = false;
            }
            return bRes;
        }

        private void HandleAcadException(Autodesk.AutoCAD.Runtime.Exception ex, string sFile)
        {
            string message = string.Empty;
            // Missing and damaged files get their own localized messages; other errors pass the
            // exception text through.
            if (ex.ErrorStatus == Autodesk.AutoCAD.Runtime.ErrorStatus.FileNotFound)
            {
                message = string.Format(LocalResources.IDS_ERR_FILE_NOT_FOUND, sFile);
            }
            else if (ex.ErrorStatus == Autodesk.AutoCAD.Runtime.ErrorStatus.DwgNeedsRecovery)
            {
                message = string.Format(LocalResources.IDS_ERR_DWG_NEEDS_RECOVERY, sFile);
            }
            else message = ex.Message;

            ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, message, ex);
            FireErrorOccurred(args);
        }

        #endregion Project Synchronization

        #region Drawing History Status Methods

        /// <summary>
        /// Returns the list of the defined drawing history statuses in the project
        /// </summary>
        public List<DrawingHistoryStatus> DrawingHistoryStatuses
        {
            get
            {
                return GetDrawingHistoryStatusMetadata();
            }
        }

        private List<DrawingHistoryStatus> GetDrawingHistoryStatusMetadata()
        {
            assertLatestXmlState();
            List<DrawingHistoryStatus> sc = new List<DrawingHistoryStatus>();

            XmlNode statusNode;
            statusNode = DocumentElement.SelectSingleNode("DrawingHistoryStatus");
            if (statusNode == null)
                return sc;

            // "//StatusItem" searches from the document root, not just under statusNode, so status
            // items anywhere in the project file are returned.
            foreach (XmlNode node in statusNode.SelectNodes("//StatusItem"))
            {
                string sKey = node.InnerText;

                // Empty entries are skipped; a key without a localized string is shown as the key
                // itself.
                if (string.IsNullOrEmpty(sKey))
                    continue;

                string sValue = null;
                OwnerPlantProject.GetStringTableReader().FindLocalizedString(AppStringTableReader.StringTableType.StringTable_UIStrings, sKey, ref sValue);

                var dhs = new DrawingHistoryStatus(sKey, string.IsNullOrEmpty(sValue)? sKey : sValue);
                sc.Add(dhs);
            }
            return sc;
        }

        /// <summary>
        /// Returns the list of the defined drawing history statuses in the project
        /// </summary>
        [Obsolete("Use Project.DrawingHistoryStatuses property instead")]
        public StringCollection GetDrawingHistoryStatuses()
        {
            assertLatestXmlState();
            XmlNode statusNode;
            statusNode = DocumentElement.SelectSingleNode("DrawingHistoryStatus");
            StringCollection sc = new StringCollection();

            if (statusNode != null)
            {
                // Same document-wide search as above, but empty entries are kept here.
                foreach (XmlNode node in statusNode.SelectNodes("//StatusItem"))
                {
                    sc.Add(node.InnerText);
                }
            }
            return sc;
        }

        /// <summary>
        /// Clears all the status from the project
        /// </summary>
        public void ClearDrawingHistoryStatuses()
        {
            assertLatestXmlState();
            XmlNode statusNode;
            statusNode = DocumentElement.SelectSingleNode("DrawingHistoryStatus");
            if (statusNode != null)
            {
                XmlNode parentNode = statusNode.ParentNode;
                // Removes the whole container; AddDrawingHistoryStatus creates it again when
                // needed.
                parentNode.RemoveChild(statusNode);
            }
        }

        /// <summary>
        /// Adds a status to the list of the defined drawing history statuses in the project
        /// </summary>
        /// <param name="stat">the status to be added. It must be a valid drawing history status defined in LocalResource.resx file</param>
        public void AddDrawingHistoryStatus(string stat)
        {
            assertLatestXmlState();
            XmlNode statusNode;
            statusNode = DocumentElement.SelectSingleNode("DrawingHistoryStatus");
            // Duplicates are not checked; adding the same status twice lists it twice.
            if (statusNode == null)
            {
                statusNode = CreateElement("DrawingHistoryStatus");
                DocumentElement.AppendChild(statusNode);
            }
            XmlNode stateItem;
            stateItem = CreateElement("StatusItem");
            stateItem.InnerText = stat;
            statusNode.AppendChild(stateItem);
        }

        #endregion "Drawing History Status Methods"

        #region Folder Related Methods

        /// <summary>
        /// Creates a folder in the specified parent folder
        /// </summary>
        /// <param name="record"></param>
        /// <returns>the guid of the folder</returns>
        public string CreateFolder(string parentFolder, PnPProjectFolder folder)
        {
            // Create the python folder record
            int fid = DataLinksManager.CreateFolder(parentFolder, folder.Name);
            // A negative id means the store refused to create the folder.
            if (fid < 0)
                return string.Empty;

            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            // Update folder records from DLM using the folder id
            PnPRow pRow = db.GetRow(fid);
            if (pRow == null)
                return string.Empty;

            // Prepare an array of id used to sync record contents to DLM
            PnPRowIdArray rowIdArray = new PnPRowIdArray();
            rowIdArray.AddLast(fid);

            try
            {
                // Update guid
                //
                string sFolderGuid = Convert.ToString(pRow["PnPDrawingGuid"]);
                folder.Guid = sFolderGuid;
                folder.Id = pRow.RowId;

                // Update the drawing record in the DLM
                //
                folder.UpdateRow(pRow);

                // Accept the row changes
                //
                db.AcceptChanges(rowIdArray);

                return sFolderGuid;
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                FireErrorOccurred(args);
                try
                {
                    db.RejectChanges(rowIdArray);
                }
                catch { };
            }

            return string.Empty;
        }

        /// <summary>
        /// Updates the folder record
        /// </summary>
        /// <param name="fid"></param>
        /// <param name="folder"></param>
        public void UpdateFolder(string fid, PnPProjectFolder folder)
        {
            assertLatestXmlState();
            int folderId = DataLinksManager.GetFolderId(fid);
            // An unknown guid or path silently does nothing.
            if (folderId <= 0)
                return;

            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            // Update folder records from DLM using the folder id
            PnPRow pRow = db.GetRow(folderId);
            if (pRow == null)
                return;

            // Prepare an array of id used to sync record contents to DLM
            PnPRowIdArray rowIdArray = new PnPRowIdArray();
            rowIdArray.AddLast(folderId);

            try
            {
                // Update the drawing record in the DLM
                folder.UpdateRow(pRow);

                // Accept the row changes
                db.AcceptChanges(rowIdArray);
                return;
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                FireErrorOccurred(args);

                try
                {
                    db.RejectChanges(rowIdArray);
                }
                catch { };
            }
        }

        /// <summary>
        /// Removes the subfolder tree using the xml file
        /// </summary>
        /// <param name="folder"></param>
        public void RemoveFolder(string fid)
        {
            int folderId = DataLinksManager.GetFolderId(fid);
            if (folderId <= 0)
                return;
            RemoveFolder(folderId);
        }

        /// <summary>
        /// Removes the subfolder tree using the xml file
        /// </summary>
        /// <param name="folder"></param>
        public void RemoveFolder(int rid)
        {
            // Remove the folder
            //
            RemoveProjectItem(rid);
        }

        /// <summary>
        /// Rename the given folder and its subfolders
        /// </summary>
        /// <param name="fid">Folder path or guid</param>
        /// <param name="newname">New folder name</param>
        public void RenameFolder(string fid, string newname)
        {
            int folderId = DataLinksManager.GetFolderId(fid);
            if (folderId <= 0)
                return;
            RenameFolder(folderId, newname);
        }

        /// <summary>
        /// Rename the given folder and its subfolders
        /// </summary>
        /// <param name="rid">DWG Row id</param>
        /// <param name="newname">New folder name</param>
        public void RenameFolder(int rid, string newname)
        {
            RenameFolder(rid, newname, true);
        }

        /// <summary>
        /// Rename the given folder and its subfolders
        /// </summary>
        /// <param name="rid">DWG Row id</param>
        /// <param name="newname">New folder name</param>
        public void RenameFolder(int rid, string newname, bool bCommit)
        {
            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            // Update folder records from DLM using the folder id
            PnPRow pRow = db.GetRow(rid);
            if (pRow == null)
                return;

            // Prepare an array of id used to sync record contents to DLM
            PnPRowIdArray rowIdArray = new PnPRowIdArray();
            rowIdArray.AddLast(rid);

            // Only the stored name changes; the folder on disk is not renamed.
            try
            {
                // Update the record with the new name
                pRow["DWG NAME"] = newname;

                // Accept the row changes
                if (bCommit)
                    db.AcceptChanges(rowIdArray);
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                FireErrorOccurred(args);

                try
                {
                    // CancelEdit undoes the pending name even when nothing was committed.
                    pRow.CancelEdit();
                    if (bCommit)
                        db.RejectChanges(rowIdArray);
                }
                catch { };
            }
        }

        /// <summary>
        /// Gets the Folder associated with the given folderpath
        /// </summary>
        /// <param name="folderpath">folderpath</param>
        /// <returns>Folder</returns>
        public PnPProjectFolder GetFolder(int folderid)
        {
            PnPProjectItem item = GetProjectItem(folderid);
            return item as PnPProjectFolder;
        }

        public PnPProjectFolder GetFolder(string fguid)
        {
            if (DataLinksManager == null)
                return null;

            int folderid = DataLinksManager.GetItemId(fguid);
            return GetFolder(folderid);
        }

        public PnPProjectFolder GetChildFolder(string folderguid, string fname)
        {
            PnPProjectFolder folder = null;
            // An empty guid means search the project root.
            if (!string.IsNullOrEmpty(folderguid))//Bug: #9374996 .. Crash in Add Datasheets. 
            {
                folder = GetFolder(folderguid);
                if (folder == null)
                    return null;
            }

            return GetChildFolder(folder, fname);
        }

        public PnPProjectFolder GetChildFolder(int fid, string fname)
        {
            PnPProjectFolder folder = null;
            // An id of 0 or less means search the project root.
            if (fid > 0)
            {
                folder = GetFolder(fid);
                if (folder == null)
                    return null;
            }

            return GetChildFolder(folder, fname);
        }

        public PnPProjectFolder GetChildFolder(PnPProjectFolder folder, string fname)
        {
            List<PnPProjectItem> folderItems = null;
            if (folder == null)
            {
                folderItems = ProjectItems;
            }
            else
            {
                folderItems = folder.Children;
            }

            if (folderItems != null)
            {
                foreach (PnPProjectItem item in folderItems)
                {
                    PnPProjectFolder fld = item as PnPProjectFolder;
                    if (fld != null)
                    {
                        // Folder names match ignoring case, as Windows paths do.
                        if (String.Compare(fld.Name, fname, StringComparison.OrdinalIgnoreCase) == 0)
                            return fld;
                    }
                }
            }

            return null;
        }

        public PnPProjectItem GetProjectItem(int id)
        {
            return CreateProjectItem(id);
        }

        public PnPProjectItem GetProjectItem(System.Guid guid)
        {
            return CreateProjectItem(guid);
        }

        #endregion  // Folder Related Methods
    } // Project class
}
