using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Collections.Specialized;
using System.Security.Permissions;
using System.Security.Principal;

using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Misc;
using Autodesk.ProcessPower.DataObjects.Synchronization;

using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PnPCommonDbx;


using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.DatabaseServices;


using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.TransactionManager;
using Autodesk.ProcessPower.OEX;
using Autodesk.ProcessPower.DataLinks.ProjectPlants;

namespace Autodesk.ProcessPower.ProjectManager
{
	/// <summary>
	/// Project file
	/// </summary>
	public abstract partial class Project : XmlDocument
	{
        /// <summary>
        /// Collects every external reference of a drawing database that is not a project drawing:
        /// DWF, PDF and DGN underlays, external raster images, NW models, point clouds, and DWG
        /// xrefs that do not resolve to a drawing in this project. Each entry is a path paired with
        /// the tag "XREF". Duplicates are not removed, so a file referenced twice appears twice.
        /// </summary>
        protected List<Tuple<string, string>> CollectNonDwgXrefsForDatabase(string ownerPath, Database db)
        {
            var paths = new List<Tuple<string, string>>();

            // An OpenCloseTransaction works on the database directly, so it can read a side
            // database that is not open in the editor.
            using (OpenCloseTransaction t = new OpenCloseTransaction())
            {
                DBDictionary namedObjDict = (DBDictionary)t.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                // Attached and clipped XREFS of DWF images
                string key = UnderlayDefinition.GetDictionaryKey(typeof(DwfDefinition));
                // The underlay dictionaries only exist once an underlay of that kind has been
                // attached, so a missing key means there are none of that kind.
                if (namedObjDict.Contains(key))
                {
                    DBDictionary dict = (DBDictionary)t.GetObject(namedObjDict.GetAt(key), OpenMode.ForRead);
                    foreach (DBDictionaryEntry entry in dict)
                    {
                        DwfDefinition DwfDef = (DwfDefinition)t.GetObject(entry.Value, OpenMode.ForRead);
                        paths.Add(Tuple.Create(DwfDef.ActiveFileName, "XREF"));
                    }
                }

                // Attached and clipped PDF XREFS
                key = UnderlayDefinition.GetDictionaryKey(typeof(PdfDefinition));
                if (namedObjDict.Contains(key))
                {
                    DBDictionary dict = (DBDictionary)t.GetObject(namedObjDict.GetAt(key), OpenMode.ForRead);
                    foreach (DBDictionaryEntry entry in dict)
                    {
                        PdfDefinition PdfDef = (PdfDefinition)t.GetObject(entry.Value, OpenMode.ForRead);
                        paths.Add(Tuple.Create(PdfDef.ActiveFileName, "XREF"));
                    }
                }

                // Attached and clipped DGN underlays
                key = UnderlayDefinition.GetDictionaryKey(typeof(DgnDefinition));
                if (namedObjDict.Contains(key))
                {
                    DBDictionary dict = (DBDictionary)t.GetObject(namedObjDict.GetAt(key), OpenMode.ForRead);
                    foreach (DBDictionaryEntry entry in dict)
                    {
                        DgnDefinition DgnDef = (DgnDefinition)t.GetObject(entry.Value, OpenMode.ForRead);
                        paths.Add(Tuple.Create(DgnDef.ActiveFileName, "XREF"));
                    }
                }

                // raster images
                ObjectId rasterImageDict = RasterImageDef.GetImageDictionary(db);
                // A null id means the drawing has no image dictionary and no raster images.
                if (!rasterImageDict.IsNull)
                {
                    DBDictionary dict = (DBDictionary)t.GetObject(rasterImageDict, OpenMode.ForRead);
                    foreach (DBDictionaryEntry entry in dict)
                    {
                        RasterImageDef rasterDef = (RasterImageDef)t.GetObject(entry.Value, OpenMode.ForRead);
                        
                        // Embedded images have no file on disk, so they are skipped.
                        if (rasterDef != null && !rasterDef.IsEmbedded)
                        {
                            paths.Add(Tuple.Create(rasterDef.ActiveFileName, "XREF"));
                        }
                    }
                }

                // NW models
                StringCollection nwPaths = PnPCommonUtilsDbxMgd.CollectRefrencedNWModels(db);
                // These collectors may return null when nothing is referenced, so null is treated
                // as an empty list.
                if (nwPaths != null)
                {
                    foreach (string path in nwPaths)
                    {
                        paths.Add(Tuple.Create(path, "XREF"));
                    }
                }

                // PointCloud files
                StringCollection pointCloudRefs = PnPCommonUtilsDbxMgd.CollectRefrencedPointCloudModels(db);
                if (pointCloudRefs != null)
                {
                    foreach (string path in pointCloudRefs)
                    {
                        paths.Add(Tuple.Create(path, "XREF"));
                    }
                }                

                // Attached and overlaid DWG XREFS that are not in the project
                using (var bt = t.GetObject(db.BlockTableId, OpenMode.ForRead, false) as BlockTable)
                {
                    foreach (ObjectId dwgRecordId in bt)
                    {
                        using (var record = t.GetObject(dwgRecordId, OpenMode.ForRead, false) as BlockTableRecord)
                        {
                            // Layouts and anonymous blocks are never external references, so they
                            // are filtered out before the xref flags are checked.
                            if (record.IsAnonymous || record.IsLayout)
                                continue;

                            if (!record.IsFromExternalReference && !record.IsFromOverlayReference)
                                continue;

                            // Unloaded xrefs are skipped, so they never appear in the result.
                            if (record.IsUnloaded)
                                continue;

                            // The xref path is resolved against the owner drawing's folder, so
                            // relative xref paths can be matched against project drawings.
                            string xrefPath = GetXrefLocalResolvedPath(ownerPath, record.PathName);

                            PnPProjectFile drw = GetDwgByLocalResolvedPath(xrefPath);
                            // DWG xrefs that resolve to a drawing already in this project are left
                            // out. Only references to files outside the project are reported.
                            if (drw == null)
                                paths.Add(Tuple.Create(xrefPath, "XREF"));
                        }
                    }
                }

                // The commit only ends the read-only transaction. Nothing is written.
                t.Commit();
            }

            return paths;
        }

        /// <summary>
        /// Raised when a drawing is added to or removed from a project
        /// </summary>
        public static event AddOrRemoveDrawingEventHandler AddOrRemoveDrawingEvent
        {
            add
            {
                s_AddOrRemoveDwgEvent += value;
            }
            remove
            {
                s_AddOrRemoveDwgEvent -= value;
            }
        }

        /// <summary>
        /// Returns true only if the Guid constructor accepts the string. Null, empty or badly
        /// formatted strings return false.
        /// </summary>
        private bool IsGuid(string str)
        {
            bool bRet = true;

            try
            {
                Guid aGuid = new Guid(str);
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Retrieve a PnPProjectDrawing by sGuid
        /// </summary>
        /// <param name="guid">item Guid</param>
        /// <returns>the PnPProjectDrawing if found or null if not found</returns>
        public PnPProjectDrawing GetDwgFile(string guid)
        {
            // A null or empty key returns null without raising an error event.
            if (string.IsNullOrEmpty(guid))
                return null;

            try
            {
                // First treat string as guid, if that fails then retry as file name
                bool isguid = IsGuid(guid);
                if (isguid)
                    return GetDwgFile(DataLinksManager.GetDrawingId(guid));
                else
                    return GetDwgFileByName(guid);
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }

            return null;
        }

        /// <summary>
        /// Retrieve a PnPProjectDrawing by filename
        /// </summary>
        /// <param name="sFile">file name</param>
        /// <returns>the PnPProjectDrawing if found or null if not found</returns>
        public PnPProjectDrawing GetDwgFileByName(string sFile)
        {
            try
            {
                List<PnPProjectDrawing> pnpFiles = GetPnPDrawingFiles();

                // Match the local resolved path first, then the file names
                foreach (PnPProjectDrawing pnpFile in pnpFiles)
                {
                    string localPath = GetLocalResolvedFilePath(pnpFile);
                    if (String.Compare(localPath, sFile, StringComparison.OrdinalIgnoreCase) == 0)
                        return pnpFile;

                    if ((String.Compare(pnpFile.AbsoluteFileName, sFile, StringComparison.OrdinalIgnoreCase) == 0) ||
                        (String.Compare(pnpFile.UniversalFileName, sFile, StringComparison.OrdinalIgnoreCase) == 0) ||
                        (String.Compare(pnpFile.RelativeFileName, sFile, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        return pnpFile;
                    }
                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }

            return null;
        }               

        /// <summary>
        /// Returns the project file whose local resolved path equals localPath, ignoring case. A
        /// miscellaneous project searches its MISC entries; every other project searches its DWG
        /// entries.
        /// </summary>
        public PnPProjectFile GetDwgByLocalResolvedPath(string localPath)
        {
            try
            {
                string ptype = (this is MiscProject) ? "MISC" : "DWG";
                List<PnPProjectItem> pnpItems = GetProjectItemsByType(ptype);

                foreach (PnPProjectItem pnpItem in pnpItems)
                {
                    PnPProjectFile pnpFile = pnpItem as PnPProjectFile;
                    if (pnpFile != null)
                    {
                        string pnpLocalPath = GetLocalResolvedFilePath(pnpFile);
                        if (String.Compare(pnpLocalPath, localPath, StringComparison.OrdinalIgnoreCase) == 0)
                            return pnpFile;
                    }
                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }

            return null;
        }
           

        /// <summary>
        /// Retrieve a PnPProjectDrawing by filename without extension
        /// </summary>
        /// <param name="dwgname">drawing name name without extension</param>
        /// <returns>the PnPProjectDrawing if found or null if not found</returns>
        public PnPProjectDrawing GetDwgByName(string dwgname)
        {
            try
            {
                List<PnPProjectDrawing> pnpFiles = GetPnPDrawingFiles();

                foreach (PnPProjectDrawing pnpFile in pnpFiles)
                {
                    string pname = Path.GetFileNameWithoutExtension(pnpFile.Name);
                    if (String.Compare(pname, dwgname, StringComparison.OrdinalIgnoreCase) == 0)
                        return pnpFile;
                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }

            return null;
        }

        /// <summary>
        /// A folder id of zero or less means the project root. A positive id that does not resolve
        /// to a folder returns null instead of falling back to the root.
        /// </summary>
        public PnPProjectFile GetChildFileByName(int ifolder, string name)
        {
            try
            {
                PnPProjectFolder folder = null;
                if (ifolder > 0)
                {
                    folder = GetFolder(ifolder);
                    if (folder == null)
                        return null;
                }

                return GetChildFileByName(folder, name);
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }

            return null;
        }

        /// <summary>
        /// A null or empty folder GUID means the project root. An unknown GUID returns null.
        /// </summary>
        public PnPProjectFile GetChildFileByName(string fguid, string name)
        {
            try
            {
                PnPProjectFolder folder = null;
                if ( !String.IsNullOrEmpty(fguid) )
                {
                    folder = GetFolder(fguid);
                    if (folder == null)
                        return null;
                }

                return GetChildFileByName(folder, name);
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }

            return null;
        }

        /// <summary>
        /// With a null folder the search covers the top-level project items. Only the file name
        /// part of each item's Name is compared, ignoring case.
        /// </summary>
        public PnPProjectFile GetChildFileByName(PnPProjectFolder folder, string name)
        {
            try
            {
                List<PnPProjectItem> pnpItems = null;

                if (folder != null)
                    pnpItems = folder.Children;
                else
                    pnpItems = ProjectItems;

                foreach (PnPProjectItem pnpItem in pnpItems)
                {
                    PnPProjectFile pnpFile = pnpItem as PnPProjectFile;
                    if (pnpFile != null)
                    {
                        string fname = Path.GetFileName(pnpFile.Name);
                        if (String.Compare(fname, name, StringComparison.OrdinalIgnoreCase) == 0)
                            return pnpFile;
                    }
                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }

            return null;
        }


        /// <summary>
        /// Retrieve a PnPProjectDrawing by database id
        /// </summary>
        /// <param name="dwgid">item db ID</param>
        /// <returns>the PnPProjectDrawing if found or null if not found</returns>
        public PnPProjectDrawing GetDwgFile(int dwgid)
        {
            // Returns null when the id belongs to an item that is not a drawing, such as a folder
            // or a miscellaneous file.
            return GetProjectItem(dwgid) as PnPProjectDrawing;
        }

        /// <summary>
        /// Retrieve a list of all PnPProjectDrawing contained by this project
        /// </summary>
        /// <returns></returns>
        public virtual List<PnPProjectDrawing> GetPnPDrawingFiles()
        {
            List<PnPProjectDrawing> pnpDrawings = new List<PnPProjectDrawing>();

            try
            {
                // Only rows of entry type "DWG" are considered, so MISC entries are never returned
                // here.
                List<PnPProjectItem> pnpItems = GetProjectItemsByType("DWG");
                foreach (PnPProjectItem pnpItem in pnpItems)
                {
                    PnPProjectDrawing pnpDwg = pnpItem as PnPProjectDrawing;
                    if (pnpDwg != null)
                        pnpDrawings.Add(pnpDwg);
                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }

            return pnpDrawings;
        }

        /// <summary>
        /// A null or empty type selects every row of the drawings table. Any exception yields an
        /// empty or partial list and is reported through the error event.
        /// </summary>
        public List<PnPProjectItem> GetProjectItemsByType(string type)
        {
            List<PnPProjectItem> projectItems = new List<PnPProjectItem>();

            try
            {
                PnPDatabase pnpDb = DataLinksManager.GetPnPDatabase();
                PnPTable pnpTable = pnpDb.Tables[DRAWINGSTABLE];
                
                string filterString = null;
                // The type is passed as a SQL literal and the column as a SQL identifier, so
                // quotes in the type cannot break the filter.
                if (!String.IsNullOrEmpty(type))
                    filterString = String.Format("{0}={1}", PnPDatabase.ToSQLIdentifier(DWGENTRYTYPE), PnPDatabase.ToSQLLiteral(type));

                PnPRow[] pnpRows = pnpTable.Select(filterString);
                if (pnpRows != null)
                {
                    foreach (PnPRow pnpRow in pnpRows)
                    {                       
                        PnPProjectItem projitem = CreateProjectItem(pnpRow);
                        if (projitem != null)
                            projectItems.Add(projitem);
                    }
                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }

            return projectItems;
        }

        /// <summary>
        /// Row ids with no row, and rows that do not map to a project item, are silently dropped. A
        /// null array gives an empty list.
        /// </summary>
        internal List<PnPProjectItem> RowIdsToItems(PnPRowIdArray rids)
        {
            List<PnPProjectItem> rval = new List<PnPProjectItem>();
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            if (rids != null)
            {
                foreach (int rid in rids)
                {
                    PnPRow row = db.GetRow(rid);
                    if (row != null)
                    {
                        PnPProjectItem projitem = CreateProjectItem(row);
                        if (projitem != null)
                            rval.Add(projitem);
                    }
                }
            }

            return rval;
        }
        /// <summary>
        /// Get the last access time of a drawing in a project
        /// </summary>
        /// <param name="sDwgGuid">drawing guid</param>
        /// <returns></returns>
        public string GetDwgLastWriteTime(string sDwgGuid)
        {
            try
            {
                int dwgId = DataLinksManager.GetDrawingId(sDwgGuid);
                if (dwgId <= 0)
                    return String.Empty;

                Guid? timestamGuid = DataLinksManager.GetDwgSaveTimestampGuidFromCache(dwgId);
                if (!timestamGuid.HasValue)
                    return String.Empty;

                return timestamGuid.ToString();
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }

            return string.Empty;
        }

        /// <summary>
        /// Update the last access time for a specified drawing
        /// </summary>
        /// <param name="sDwgGuid"></param>
        /// <param name="sTimeGuid"></param>
        public bool UpdateDwgLastWriteTime(string sDwgGuid, string sTimeGuid)
        {
            return false;
        }

        /// <summary>
        /// checks to see if the pnp dwg passed in is out of sync with projectu
        /// </summary>
        /// <param name="sDwgName"></param>
        /// <param name="pnpDb"></param>
        /// <returns></returns>
        public bool IsDrawingOutOfSync(string sDwgName, Database pnpDb)
        {
            try
            {
                int Id = -1;
                if (pnpDb != null)
                {
                    Id = DataLinksManager.GetDrawingId(pnpDb);
                    if (Id != -1)
                    {
                        PnPProjectDrawing pnpDwg = GetDwgFile(Id);
                        if (pnpDwg == null)
                            return false;

                        string wpath = GetResolvedWorkspaceFilePath(pnpDwg, false);
                        if (String.Compare(sDwgName, wpath, StringComparison.OrdinalIgnoreCase) != 0)
                        {  //if the passed in drawing name and drawing database name is different unenlist as the link is now out of sync
                            int drawingId = DataLinksManager.GetDrawingId(pnpDb);
                            if (drawingId > 0)
                            {
                                // Unenlisting changes the project data as a side effect of what
                                // looks like a query.
                                DataLinksManager.UnenlistDrawing(pnpDb);
                            }
                            return false;
                        }

                        Guid? dwgLastWriteTime = DataLinksManager.GetDwgSaveTimestampGuidFromCache(Id);
                        if (!dwgLastWriteTime.HasValue)
                            return false;

                        Guid? pnpLastWriteTime = DataLinksManager.GetDwgSaveTimestampGuidFromDrawing(pnpDb);
                        if (!pnpLastWriteTime.HasValue)
                            return false;

                        // Timestamps are GUIDs, so they are only compared for equality. There is
                        // no older or newer ordering.
                        return dwgLastWriteTime.Value.CompareTo(pnpLastWriteTime.Value) != 0;
                    }
                }
            }
            catch
            {
                
            }
            //
            // We are checking via the passed in name here
            //
            if ( string.IsNullOrEmpty(sDwgName) )
                return false;

            bool newDb = false;
            List<PnPProjectDrawing> pnpDwgs = GetPnPDrawingFiles();

            foreach (PnPProjectDrawing pnpDwg in pnpDwgs)
            {
                // Both the file name and the full resolved path must match, ignoring case.
                if ( (String.Compare(Path.GetFileName(pnpDwg.AbsoluteFileName), Path.GetFileName(sDwgName), true) == 0) &&
                     (String.Compare(pnpDwg.ResolvedFilePath, sDwgName, true) == 0) )
                {
                    Guid? dwgLastWriteTime;
                    string sDwgLastWriteTime = GetDwgLastWriteTime(pnpDwg.Guid);
                    if (!String.IsNullOrEmpty(sDwgLastWriteTime))
                        dwgLastWriteTime = new Guid(sDwgLastWriteTime);
                    else
                        return false;

                    // With no database supplied, the file is read into a temporary side database
                    // that is disposed on every exit path below.
                    if (null == pnpDb)
                    {
                        try
                        {
                            newDb = true;
                            pnpDb = new Database(false, true);
                            pnpDb.ReadDwgFile(sDwgName, FileShare.Read, true, null);
                        }
                        catch (Exception)
                        {
                            // If ReadDwgFile fails, the result is false. The later timestamp read
                            // is reached with a null database only when construction itself threw.
                            if (pnpDb != null)
                            {
                                pnpDb.Dispose();
                                return false;
                            }
                        }
                    }

                    Guid? pnpLastWriteTime = DataLinksManager.GetDwgSaveTimestampGuidFromDrawing(pnpDb);
                    // Unlike the linked-database path, a drawing with no stored timestamp is
                    // reported as out of sync here.
                    if (!pnpLastWriteTime.HasValue)
                    {
                        if (newDb)
                            pnpDb.Dispose();
                        return true;
                    }

                    if (newDb)
                        pnpDb.Dispose();

                    return dwgLastWriteTime.Value.CompareTo(pnpLastWriteTime.Value) != 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Compose the drawing name that will be used for set a link to a database.
        /// This method hides the implementation of current drawing naming mechanism.
        /// Currently the name is the drawing file name without extension.
        /// </summary>
        /// <param name="pnpDwg"></param>
        /// <returns>name for database and database mapping</returns>
        public string ComposeDwgName(PnPProjectDrawing pnpDwg)
        {
            return Path.GetFileNameWithoutExtension(pnpDwg.ResolvedFilePath);
        }

        /// <summary>
        /// Find rowIds for rows with blank tags
        /// </summary>
        /// <returns></returns>
        internal ArrayList CollectRowsWithBlankTags(int dwgId)
        {
            ArrayList rids = new ArrayList();
            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            List<KeyValuePair<string,string>> ttags = DataLinksManager.GetTagEnlistedColumns("PnPTagRegistry");
            foreach (KeyValuePair<string, string> t in ttags)
            {
                try
                {
                    string tablename = t.Key;
                    string tagcolname = t.Value;
                    
                    if (!db.Tables.Contains(tablename))
                        continue;

                    PnPTable table = db.Tables[tablename];
                    if (table == null)
                        continue;

                    PnPRowIdArray selectedRids = DataLinksManager.SelectAcPpRowIds(dwgId, tablename);

                    // An empty string and null are both treated as a blank tag.
                    string filter = string.Format("{0}={1} or {0} is null",
                                                  PnPDatabase.ToSQLIdentifier(t.Value),
                                                  PnPDatabase.ToSQLLiteral(string.Empty));

                    // The filter is applied only to the rows that belong to this drawing.
                    PnPRow[] rows = table.Select(filter, selectedRids, false);
                    foreach (var row in rows)
                    {
                        rids.Add(row.RowId);
                    }
                }
                catch (System.SystemException) { }
            }

            //
            // Pipeline is a special case
            //
            if (db.Tables.Contains("PipeLines"))
            {
                PnPTable table = db.Tables["PipeLines"];
                try
                {
                    PnPRowIdArray selectedRids = DataLinksManager.SelectAcPpRowIds(dwgId, "PipeLines");

                    string filter = string.Format("{0}={1} or {0} is null",
                                                  PnPDatabase.ToSQLIdentifier("Tag"),
                                                  PnPDatabase.ToSQLLiteral(string.Empty));
                    PnPRow[] rows = table.Select(filter, selectedRids, false);
                    foreach (var row in rows)
                    {
                        rids.Add(row.RowId);
                    }
                }
                catch (System.SystemException) { }
            }

            return rids;
        }

        /// <summary>
        /// Rebuild all the tags using proper tag format
        /// </summary>
        /// <returns></returns>
        internal void RebuildBlankTags(int dwgId)
        {
            try
            {
                ArrayList ridArray = CollectRowsWithBlankTags(dwgId);
                PnPDatabase db = DataLinksManager.GetPnPDatabase();
                FormatToolsUtil tfUtil = new FormatToolsUtil();
                PnPCommonUtilsDbxMgd utils = new PnPCommonUtilsDbxMgd();

                Dictionary<string, string> formats = new Dictionary<string, string>();

                StringCollection cols = new StringCollection();
                StringCollection theVals = new StringCollection();
                cols.Add("Tag");

                foreach (int rid in ridArray)
                {
                    string objClass = DataLinksManager.GetObjectClassname(rid);
                    
                    // Get format name first
                    string format = null;
                    // Formats are cached per class, so each table's format is looked up once per
                    // run.
                    if (formats.ContainsKey(objClass))
                        format = formats[objClass];
                    else
                    {
                        Project pj = OwnerPlantProject.ProjectParts[OwnerPlantProject.ProjectPartName(this)];
                        PnPTable table = db.Tables[objClass];
                        // If the class has no table, nothing is cached, and the lookup is repeated
                        // for every row of that class.
                        if (table != null)
                        {
                            string formatName = table.GetTableAttributeValue("TagFormatName") as string;
                            string formatFqn; // useless
                            pj.GetTagFormat(formatName, out format, out formatFqn);

                            formats.Add(objClass, format);
                        }
                    }

                    if (format == null || format.Length == 0)
                        continue;

                    // Build the tag, then call DataLinksManager.SetProperties
                    string theTag = tfUtil.RebuildTagValue(format, "", rid, DataLinksManager);
                    bool tagIsUnique;
                    int dwgFoundId = -1;
                    int rowIdFound = -1;
                    tagIsUnique = utils.isTagUnique(DataLinksManager, theTag, ref dwgFoundId, ref rowIdFound, rid);
                    if (!tagIsUnique)
                        theTag += "?";

                    theVals.Clear();
                    theVals.Add(theTag);

                    // The tag-assignment flag is set around the write, and its previous state is
                    // restored on both the success and the failure path. A failed write skips only
                    // that row.
                    int originalFlagState = utils.setTagIsBeingAssigned(rid);
                    try
                    {
                        DataLinksManager.SetProperties(rid, cols, theVals);
                    }
                    catch (DLException)
                    {
                        utils.setTagIsBeingAssigned(originalFlagState);
                        continue;
                    }

                    utils.setTagIsBeingAssigned(originalFlagState);

                }
            }
            catch (Exception exp)
            {
                ProjectErrorOccurredEventArgs eventArgs = new ProjectErrorOccurredEventArgs(this, exp.Message, exp);
                FireErrorOccurred(eventArgs);
            }
        }



        /// <summary>
        /// The old 3-arg method is now delegating to this method which does 
        /// not report conflicts. The old one cannot be tagedObsolete because we don't want
        /// delegating to itself. All internal references of 3-arg method is replaced by this one.
        /// </summary>
        /// <remarks>
        /// The 3-arg method calls this one.
        /// </remarks>
        /// <param name="sFile"></param>
        /// <param name="sParentGuid"></param>
        /// <param name="sTitle"></param>
        /// <param name="FileAlreadyExists"></param>
        /// <param name="IllegalXrefs"></param>
        /// <returns>Fingerprint guid as string</returns>
        /// <exception cref="System.Security.SecurityException">If no permission</exception>
        public string AddPnPDrawingFile(string sFile, string sParentGuid, string sTitle,
            ref bool FileAlreadyExists, ref bool IllegalXrefs)
        {
            PnPSyncConflicts conflicts = null;
            PnPRowIdArray dwgIdsOutOfSync = null;
            return AddPnPDrawingFile(sFile, sParentGuid, sTitle,
                ref FileAlreadyExists, ref IllegalXrefs,
                ref conflicts,
                out dwgIdsOutOfSync);
        }

        /// <summary>
        /// This one reports sync conflicts
        /// </summary>
        /// <remarks>
        /// The 2-arg methods all calls this one.
        /// </remarks>
        /// <param name="sFile"></param>
        /// <param name="sParentGuid"></param>
        /// <param name="sTitle"></param>
        /// <param name="FileAlreadyExists"></param>
        /// <param name="IllegalXrefs"></param>
        /// <param name="conflicts">a reference to a PnPSyncConflicts.
        /// If null, no sync conflicts collection will be passed to
        /// DataLinksManager.EnlistDrawing</param>
        /// <param name="dwgOutOfSync">By reference, will passed to
        /// DataLinksManager.EnlistDrawing. Indicated drawings that out of sync.</param>
        /// <returns></returns>
        public string AddPnPDrawingFile(string sFile, string sParentGuid, string sTitle,
            ref bool FileAlreadyExists, ref bool IllegalXrefs,
            ref PnPSyncConflicts conflicts,
            out PnPRowIdArray dwgOutOfSync)
        {
            bool bValidateXref = true;

            return AddPnPDrawingFile(sFile, sParentGuid, sTitle, bValidateXref,
                ref FileAlreadyExists, ref IllegalXrefs, ref conflicts, out dwgOutOfSync);
        }

        /// <summary>
        /// This one doesn't report sync conflicts. This method is obsolete.
        /// The 5-arg calls this one.
        /// </summary>
        /// <param name="sFile"></param>
        /// <param name="sParentGuid"></param>
        /// <param name="sTitle"></param>
        /// <param name="bValidateXref"></param>
        /// <param name="FileAlreadyExists"></param>
        /// <param name="IllegalXrefs"></param>
        /// <returns>Fingerprint guid as string</returns>
        public string AddPnPDrawingFile(string sFile, string sParentGuid, string sTitle,
            bool bValidateXref, ref bool FileAlreadyExists, ref bool IllegalXrefs)
        {
            PnPSyncConflicts conflicts = null;
            PnPRowIdArray dwgIdsOutOfSync = null;
            return AddPnPDrawingFile(sFile, sParentGuid, sTitle, bValidateXref,
                ref FileAlreadyExists, ref IllegalXrefs,
                ref conflicts,
                out dwgIdsOutOfSync);
        }

        /// <summary>
        /// If the "conflicts" parameter is a reference to null, the method
        /// shall not collect the sync conflicts. Otherwise it will collect
        /// conflictsto this parameter. This is the new 8-arg method to replace
        /// the one without conflict operation.
        /// </summary>
        /// <remarks>
        /// All other AddPnPDrawingFile methods calls this one, including
        /// the obsolete methods which is now delegating to this method.
        /// </remarks>
        /// <param name="sFile"></param>
        /// <param name="sParentGuid"></param>
        /// <param name="sTitle"></param>
        /// <param name="bValidateXref"></param>
        /// <param name="FileAlreadyExists"></param>
        /// <param name="IllegalXrefs"></param>
        /// <param name="conflicts"></param>
        /// <param name="dwgIdsOutOfSync"></param>
        /// <returns></returns>
        public virtual string AddPnPDrawingFile(string sFile, string sParentGuid, string sTitle,
            bool bValidateXref, ref bool FileAlreadyExists, ref bool IllegalXrefs,
            ref PnPSyncConflicts conflicts,
            out PnPRowIdArray dwgIdsOutOfSync)
        {
            assertLatestXmlState();

            dwgIdsOutOfSync = null;

            if (bValidateXref)
            {
                bool validateXrefRecursive = false;
                // Only the drawing's direct xrefs are checked, not nested ones.
                IllegalXrefs = !AllXrefsAreLegal(sFile, validateXrefRecursive);
                if (IllegalXrefs)
                    return String.Empty;
            }

            string sFingerprintGuid = String.Empty;
            bool dwgSuccessfullyAdded = false;

            // Let the listeners know that drawing is about to be added.
            FireDrawingBeginAdd(sFile);

            try
            {
                // Capture a baseline of the out-of-sync status so we can see if this new dwg has knocked any other dwgs
                Dictionary<int, bool> oosSetBefore = this.GetOutOfSyncDwgSet();

                sFingerprintGuid = GetFingerprintGuid(sFile, sTitle,
                    ref FileAlreadyExists, ref conflicts);

                dwgIdsOutOfSync = GetOutOfSyncDiff(oosSetBefore);

                if (FileAlreadyExists || String.IsNullOrEmpty(sFingerprintGuid))
                    return sFingerprintGuid;

                // Set the associative parent item
                int dwgId = DataLinksManager.GetDrawingId(sFingerprintGuid);
                SetItemParent(dwgId, sParentGuid, true);

                // Signal that we are done
                dwgSuccessfullyAdded = true;

                //
                // FIRE ITEM ADDED EVENT SO WE CAN ADD DEPENDENCIES
                //
                if (s_AddOrRemoveDwgEvent != null)
                {
                    string sParentName = OwnerPlantProject.ProjectPartName(this);
                    // The added event fires only when this project is a named part of the plant
                    // project.
                    if (!String.IsNullOrEmpty(sParentName))
                        s_AddOrRemoveDwgEvent(this, new AddOrRemoveDrawingEventArgs(sFingerprintGuid, sParentName, true));
                }
            }
            finally
            {
                FireDrawingEndAdd(sFile, dwgSuccessfullyAdded);
            }

            return sFingerprintGuid;
        }

         /// <summary>
        /// UpdatePnPDrawing
        /// </summary>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <param name="conflicts"></param>
        /// <returns></returns>
        public PnPRowIdArray UpdatePnPDrawing(Database db, string name,
                                     ref PnPSyncConflicts conflicts)
        {
            PnPProjectDrawing projectDrawing = GetDwgFile(db.FingerprintGuid);
            string folderGuid = null;

            if (projectDrawing != null)
                folderGuid = projectDrawing.Folder;

            // Capture a baseline of the out-of-sync status so we can see if this new dwg has knocked any other dwgs
            Dictionary<int, bool> oosSetBefore = this.GetOutOfSyncDwgSet();

            DataLinksManager.UpdateDrawing(db, name, ref conflicts);
            // The drawing is fetched again, because the update may have replaced the project item.
            projectDrawing = GetDwgFile(db.FingerprintGuid);

            if ((projectDrawing != null) && !String.IsNullOrEmpty(folderGuid))
            {
                if (projectDrawing != null)
                {
                    if (!String.IsNullOrEmpty(folderGuid))
                    {
                        DataLinksManager.SetItemParent(projectDrawing.Id, folderGuid);
                    }
                }
            }

            string drfilename = Path.GetFileName(name);
            // A drawing no longer found in the project after the update has no entry to rename.
            if (projectDrawing != null && String.Compare(projectDrawing.Name, drfilename, StringComparison.OrdinalIgnoreCase) != 0)
            {
                string projdir = Path.GetDirectoryName(m_strProjectXML);
                projectDrawing.Name = drfilename;
                projectDrawing.AbsoluteFileName = name;
                // The relative path is taken from the folder holding the project XML. Example: a
                // project file in "C:\Proj" and a drawing at "C:\Proj\PID\A.dwg" give "PID\A.dwg".
                projectDrawing.RelativeFileName = FileHelper.RelativePathTo(projdir, name);
                projectDrawing.UniversalFileName = ShareCollection.PathToUnc(name);
                UpdateProjectDrawing(projectDrawing,false);
            }

            // Check the new diff
            PnPRowIdArray idsOutOfSync = GetOutOfSyncDiff(oosSetBefore);
            DataLinksManager.GetPnPDatabase().AcceptChanges(idsOutOfSync);

            return idsOutOfSync;
        }
    }
}
