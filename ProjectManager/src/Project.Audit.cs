/*
 * Audits and compresses the project's PnP database, and keeps autogen property definitions in step
 * between the project XML and a database table. Compress and Audit both switch Mode to exclusive
 * read-write and restore the saved mode in finally. Each sets retVal ahead of every risky step, so
 * a caught exception leaves the code of the step that failed. Audit runs in a fixed order: backup
 * and database self-repair, a per-drawing audit, a consistency pass over the drawings table, the
 * link audit, the tag registry audit, a duplicate-tag pass and finally the overridable
 * AuditAcquisition. Progress goes out through AuditEvents via FireAuditEvent, and
 * dlmAuditionEventOccurred forwards data links manager events, labelled from the m_audit fields
 * that Audit sets as it moves between drawings and registries.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
    public abstract partial class Project : XmlDocument
    {
        #region Properties

        #endregion

        #region Shared methods

        /// <summary>
        /// Resolves the drawing id of an AutoCAD database and forwards it with the table names to
        /// the id-based overload. Returns false when either the database or DataLinksManager is
        /// null. The id is passed on as GetDrawingId returns it.
        /// </summary>
        public virtual bool UpdateExternalAcquisitionValues(Database db, StringCollection tblNames)
        {
            if (db == null || DataLinksManager == null)
            {
                return false;
            }
            return UpdateExternalAcquisitionValues(DataLinksManager.GetDrawingId(db), tblNames);
        }

        /// <summary>
        /// Delegates straight to AcquisitionManager with the same arguments and returns its result
        /// unchanged.
        /// </summary>
        public virtual bool UpdateExternalAcquisitionValues(int dwgId, string tblName,
            string relationshipName, PnPRowIdArray rids)
        {
            return AcquisitionManager.UpdateExternalAcquisitionValues(dwgId, tblName,
                relationshipName, rids);
        }

        /// <summary>
        /// Same as the id overload but starts from a database. Returns false when the database or
        /// DataLinksManager is null, or when GetDrawingId gives zero or less, which Audit below
        /// treats as a drawing not yet enlisted.
        /// </summary>
        public virtual bool UpdateExternalAcquisitionValues(Database db, string tblName,
            string relationshipName, PnPRowIdArray rids)
        {
            if (db == null || DataLinksManager == null)
            {
                return false;
            }
            int drawId = DataLinksManager.GetDrawingId(db);
            if (drawId <= 0)
            {
                return false;
            }
            return UpdateExternalAcquisitionValues(drawId, tblName, relationshipName, rids);
        }

        /// <summary>
        /// retVal is set to the error each step would cause before that step runs, and the empty
        /// catch leaves it alone. A throw while setting Mode therefore returns
        /// eCannotOpenInExclusiveMode, and a throw inside Compress returns eCompressionFailed. The
        /// previous Mode is restored in finally on every path.
        /// </summary>
        public CompressAuditError Compress()
        {
            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            CompressAuditError retVal = CompressAuditError.eOk;

            PnPDatabaseMode modeBackup = Mode;

            try
            {
                retVal = CompressAuditError.eCannotOpenInExclusiveMode;

                Mode = PnPDatabaseMode.eOpenExlusiveReadWrite;

                retVal = CompressAuditError.eCompressionFailed;

                db.Compress();

                retVal = CompressAuditError.eOk;
            }
            catch (System.Exception)
            {
            }
            finally
            {
                Mode = modeBackup;
            }
            return retVal;
        }

        public virtual CompressAuditError Audit()
        {
            // With no data links manager there is nothing to audit, so eOk is returned without
            // touching the mode or firing any event.
            if (DataLinksManager == null)
                return CompressAuditError.eOk;

            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            CompressAuditError retVal = CompressAuditError.eOk;

            // Saved so finally can restore it whether the audit ends normally, returns early for
            // outstanding changes, or throws.
            PnPDatabaseMode modeBackup = Mode;
            
            try
            {
                // Subscribing first lets events that the data links manager raises during the
                // drawing, link and registry audits reach AuditEvents. finally unsubscribes on
                // every path, including the early return below.
                DataLinksManager.AuditionEventOccurred += dlmAuditionEventOccurred;

                
                // An audit with unsaved edits is refused. eOutstandingChanges is returned before
                // the mode changes or anything is backed up.
                if (db.HasChanges())
                    return CompressAuditError.eOutstandingChanges;

                // Same pattern as in Compress: the catch below never overwrites retVal, so an
                // exception leaves eCannotOpenInExclusiveMode or eAuditFailed, depending on how
                // far the audit got.
                retVal = CompressAuditError.eCannotOpenInExclusiveMode;

                Mode = PnPDatabaseMode.eOpenExlusiveReadWrite;

                retVal = CompressAuditError.eAuditFailed;

                // Backup the Pnp database
                db.BackupDatabase();

                // Result and corresponding multiple Messages
                List<KeyValuePair<PnPCompletionStatus, object>> auditEvents = new List<KeyValuePair<PnPCompletionStatus, object>>();

                // Fix the PnP database and obtain a collection of ERRORS
                db.Audit(true, ref auditEvents);

                // Cycle through all the events
                foreach (KeyValuePair<PnPCompletionStatus, object> kvp in auditEvents)
                {
                    // If it's an error - Process as such
                    if (kvp.Key == PnPCompletionStatus.ProjectErrorConsolidatedDisconnect)
                    {
                        // For consolidated-disconnect entries, the value converted to text becomes
                        // both the event name and its custom value. A null or DBNull value gives
                        // an empty string.
                        PnPProjectAuditionEventArgs ae = new PnPProjectAuditionEventArgs();

                        string value = string.Empty;

                        if (kvp.Value != null && kvp.Value != DBNull.Value)
                        {
                            value = Convert.ToString(kvp.Value);
                        }

                        ae.ObjectType = PnPAuditObjectType.eCustom;
                        ae.Name = value;
                        ae.CustomObjectValue = value;
                        ae.State = PnPAuditState.FixedErrors;

                        FireAuditEvent(ae);
                    }
                    else
                    {
                        // Any other status passes the raw value through as CustomObjectValue, with
                        // no name set.
                        PnPProjectAuditionEventArgs ae = new PnPProjectAuditionEventArgs();

                        ae.ObjectType = PnPAuditObjectType.eCustom;
                        ae.CustomObjectValue = kvp.Value;
                        ae.State = PnPAuditState.FixedErrors;
                    
                        FireAuditEvent(ae);
                    }
                }
                
                
                List<PnPProjectDrawing> files = GetPnPDrawingFiles();

                // These fields are the context dlmAuditionEventOccurred reads. They are reset here
                // so that names from an earlier audit don't label this audit's forwarded events.
                m_auditTagRegistry = string.Empty;
                m_auditDrawingName = string.Empty;
                m_auditRowCount = 0;

                // Holds the ids of drawings whose database came back with readOnly set. Those
                // databases are not disposed in the loop, and their rows are exempt from the
                // release step in the duplicate-tag pass.
                PnPRowIdArray acadRows = new PnPRowIdArray();

                // Process all drawings
                foreach (PnPProjectDrawing dwg in files)
                {
                    bool readOnly = false;

                    string fileName = GetLocalResolvedFilePath(dwg);

                    // When readOnly comes back false, the database is disposed at the end of this
                    // iteration. When it is true, the database is kept and, if it has a valid id,
                    // recorded in acadRows.
                    Database autocadDb = PnPProjectUtils.GetDatabase(fileName, out readOnly);
                    
                    // If not found, report the Error and move on to the next item
                    if (autocadDb == null)
                    {
                        PnPProjectAuditionEventArgs ae = new PnPProjectAuditionEventArgs();
                        ae.ObjectType = PnPAuditObjectType.eProjectDrawing;
                        ae.Name = fileName;
                        ae.DrawingStatus = DrawingAuditStatus.eDrawingNotFound;

                        FireAuditEvent(ae);
                        continue;
                    }

                    int drawId = DataLinksManager.GetDrawingId(autocadDb);

                    // A non-positive id leads to one enlistment attempt and a second id lookup.
                    // Any exception leaves the id unchanged, so the drawing is reported below as
                    // eDrawingNotConsistent.
                    if (drawId <= 0)
                    {
                        try
                        {
                            DataLinksManager.EnlistDrawing(autocadDb);
                            drawId = DataLinksManager.GetDrawingId(autocadDb);
                        }
                        catch (System.Exception) { }
                    }

                    if (drawId > 0)
                    {
                        string guid = DataLinksManager.GetDrawingGuid(drawId);

                        PnPRowIdArray rows = DataLinksManager.SelectAcPpRowIds(drawId);

                        // Set before AuditDrawing so events raised during it carry this file's
                        // name and row count. For example, a drawing with 40 linked rows makes
                        // forwarded events carry RowsCount 40.
                        m_auditDrawingName = fileName;
                        m_auditRowCount = rows.Count;

                        DataLinksManager.AuditDrawing(autocadDb);

                        if (readOnly)
                            acadRows.AddLast(drawId);
                    }
                    else
                    {
                        PnPProjectAuditionEventArgs ae = new PnPProjectAuditionEventArgs();

                        ae.ObjectType = PnPAuditObjectType.eProjectDrawing;
                        ae.Name = fileName;
                        ae.DrawingStatus = DrawingAuditStatus.eDrawingNotConsistent;
                        
                        FireAuditEvent(ae);
                    }

                    if (readOnly == false)
                        autocadDb.Dispose();
                }

                // guids maps each drawing GUID in the drawings table to its row id. hierarchStat
                // maps a parent GUID to the row ids of the drawings naming it. Both use ordinal
                // comparison, so GUID strings differing only in letter case are separate keys.
                Dictionary<string, int> guids =
                    new Dictionary<string, int>(StringComparer.Ordinal);

                Dictionary<string, PnPRowIdArray> hierarchStat =
                    new Dictionary<string, PnPRowIdArray>(StringComparer.Ordinal);

                // Collects rows whose parent reference is cleared, so they can be committed
                // together after the parent check.
                PnPRowIdArray acadRowsChangeParent = new PnPRowIdArray();

                // Select the Drawings in the PnP database
                PnPTable table = CacheDatabase.Tables[DRAWINGSTABLE];
                // Select with no arguments returns every row of the drawings table.
                PnPRow[] rows2 = table.Select();

                // Cycle Through each Drawing
                foreach (PnPRow curRow in rows2)
                {
                    bool toRemove = false;
                    
                    // Initialize the Drawing's & Parent's GUIDs to empty
                    string dwgGuid = string.Empty;
                    string parentGuid = string.Empty;

                    // Drawing GUID is null
                    if (curRow.IsNull(DWGGUIDPROP))
                    {
                        // A drawing row without a GUID is removed from the data links and reported
                        // as eDrawingNotFoundInProjectXml.
                        toRemove = true;
                    }
                    else
                    {	
                        // Evaluate the Parent GUID
                        if(curRow.IsNull(DWGPARENTGUIDPROP))
                            parentGuid = string.Empty;
                        else
                            parentGuid = Convert.ToString(curRow[DWGPARENTGUIDPROP]);
                        
                        // Determine the Drawing GUID
                        dwgGuid = Convert.ToString(curRow[DWGGUIDPROP]);

                        // The indexer assigns rather than adds, so a duplicate GUID keeps the row
                        // id of the last row read instead of throwing.
                        guids[dwgGuid] = curRow.RowId;

                        // Only rows with a parent are grouped. For example, rows 5 and 9 both
                        // naming parent "A" give hierarchStat["A"] = {5, 9}.
                        if (!string.IsNullOrEmpty(parentGuid))
                        {
                            PnPRowIdArray statRows = null;

                            if (!hierarchStat.TryGetValue(parentGuid, out statRows))
                            {
                                statRows = new PnPRowIdArray();

                                hierarchStat[parentGuid] = statRows;
                            }

                            statRows.AddLast(curRow.RowId);
                        }
                    }
                    
                    if (toRemove)
                    {
                        DataLinksManager.RemoveDrawing(curRow.RowId);

                        string dwgName = string.Empty;
                        
                        // Determine the Drawing's Name
                        if (!curRow.IsNull(DWGNAMECOLUMN))
                        {
                            dwgName = (string)curRow[DWGNAMECOLUMN];
                        }

                        PnPProjectAuditionEventArgs ae = new PnPProjectAuditionEventArgs();
                        
                        ae.ObjectType = PnPAuditObjectType.eProjectDrawing;
                        // Formats as "name (guid)". The GUID part is always empty here, because
                        // this branch is reached only for rows whose GUID is null.
                        ae.Name = string.Format("{0} ({1})", dwgName, dwgGuid);
                        ae.DrawingStatus = DrawingAuditStatus.eDrawingNotFoundInProjectXml;
                        
                        FireAuditEvent(ae);

                    }
                }

                // The parent check runs only after the whole table has been scanned, so a parent
                // row read after its children is still found. If hierarchStat["A"] = {5, 9} and no
                // row has GUID "A", rows 5 and 9 get their parent cleared and are each reported as
                // eDrawingInvalidParent.
                foreach (KeyValuePair<string, PnPRowIdArray> value in hierarchStat)
                {
                    if (!guids.ContainsKey(value.Key))
                    {
                        // Obtain the Drawings whose parent is missing
                        PnPRow[] statRows = table.Select(null, value.Value);

                        foreach (PnPRow row in statRows)
                        {
                            // Changes the cached row only. The change is committed through
                            // acadRowsChangeParent after all orphans are handled.
                            row[DWGPARENTGUIDPROP] = String.Empty;
                            acadRowsChangeParent.AddLast(row.RowId);

                            string dwgGuid = Convert.ToString(row[DWGGUIDPROP]);

                            string name = string.Empty;
                            if (!row.IsNull(DWGNAMECOLUMN))
                            {
                                name = (string)row[DWGNAMECOLUMN];
                            }

                            string entryType = string.Empty;
                            // The entry-type read is guarded on its own, so any exception there
                            // still lets the event fire, with an empty entry type.
                            try
                            {
                                if (!row.IsNull(DWGENTRYTYPE))
                                {
                                    entryType = (string)row[DWGENTRYTYPE];
                                }
                            }
                            catch { }

                            PnPProjectAuditionEventArgs ae = new PnPProjectAuditionEventArgs();

                            ae.ObjectType = PnPAuditObjectType.eProjectDrawing;
                            ae.Name = string.Format("{0} {1} ({2})", entryType, name, dwgGuid);
                            ae.DrawingStatus = DrawingAuditStatus.eDrawingInvalidParent;

                            FireAuditEvent(ae);
                        }
                    }
                }

                // Accept Changes unless the list is empty
                if(acadRowsChangeParent.Count > 0)
                    db.AcceptChanges(acadRowsChangeParent);

                // m_auditDrawingName still holds the last drawing's name while AuditLinks runs. It
                // is cleared only afterwards, so events from the registry loop fall to the
                // eTagRegistry branch of dlmAuditionEventOccurred.
                DataLinksManager.AuditLinks();

                m_auditDrawingName = string.Empty;

                StringCollection tagRegNames = DataLinksManager.TagRegistryNames;
                
                // After the loop, this holds the last name in TagRegistryNames, or stays empty
                // when there are none. The duplicate-tag pass below uses that one name for every
                // drawing.
                string tagRegName = string.Empty;
                
                foreach (string name in tagRegNames)
                {
                    m_auditTagRegistry = name;

                    tagRegName = name;

                    DataLinksManager.AuditTagRegistry(name);
                }

                // Duplicate-tag pass. For each project drawing with a positive id, every row of
                // that drawing with a non-null value in a tag-enlisted column is looked up in the
                // registry by its candidate tag.
                foreach (PnPProjectDrawing df in files)
                {
                    int drawingID = DataLinksManager.GetDrawingId(df.Guid);

                    if (drawingID > 0)
                    {
                        // Rows are released after the pass only for drawings whose database was
                        // not kept open as read-only.
                        bool toRelease = !acadRows.Contains(drawingID);

                        PnPRowIdArray acdTagRows = new PnPRowIdArray();

                        PnPRowIdArray rowsToRelease = new PnPRowIdArray();

                        List<KeyValuePair<string, string>> tagEnlisted =
                            DataLinksManager.GetTagEnlistedColumns(tagRegName);

                        foreach (KeyValuePair<string, string> tablecolumn in tagEnlisted)
                        {
                            string tableName = tablecolumn.Key;
                            string columnName = tablecolumn.Value;

                            if (CacheDatabase.Tables.Contains(tableName))
                            {
                                PnPTable tEnlisted = CacheDatabase.Tables[tableName];

                                // Enlisted pairs naming a table or column absent from the cache
                                // are skipped without any event.
                                if (tEnlisted != null && tEnlisted.AllColumns.Contains(columnName))
                                {
                                    PnPRowIdArray rows = DataLinksManager.SelectAcPpRowIds(drawingID, tableName);
                                    
                                    // Narrows the table to this drawing's rows whose tag column is
                                    // not null.
                                    PnPRow[] tagCandidates = tEnlisted.Select(
                                        string.Format("{0} is not null", columnName),
                                        rows);

                                    foreach (PnPRow tcRow in tagCandidates)
                                    {
                                        int rowID = tcRow.RowId;

                                        if (toRelease)
                                            rowsToRelease.AddLast(rowID);

                                        string tagValue = tcRow[columnName].ToString();

                                        string candidateTag = DataLinksManager.GetCandidateTag(tagRegName,
                                            tEnlisted.Name, columnName, tcRow.RowId, tagValue);

                                        // A positive row id different from the row's own means the
                                        // registry finds the tag on another row. The value is then
                                        // marked by appending "?", so "P-101" becomes "P-101?". It
                                        // is reported as a fixed tag error, with the row id as the
                                        // custom value.
                                        int tagRowId = DataLinksManager.FindRowByTag(tagRegName, candidateTag);
                                        
                                        if (tagRowId > 0 && tagRowId != rowID)
                                        {
                                            tcRow[columnName] = tagValue + "?";

                                            acdTagRows.AddLast(tcRow.RowId);

                                            PnPProjectAuditionEventArgs ae =
                                                new PnPProjectAuditionEventArgs();

                                            ae.ObjectType = PnPAuditObjectType.eTag;
                                            ae.State = PnPAuditState.FixedErrors;
                                            ae.Name = tagValue;
                                            ae.CustomObjectValue = rowID;

                                            FireAuditEvent(ae);
                                        }
                                    }
                                }
                            }
                        }

                        // Commits only the rows whose tag value was changed in this drawing.
                        if (acdTagRows.Count > 0)
                            CacheDatabase.AcceptChanges(acdTagRows);

                        if (toRelease)
                            CacheDatabase.ReleaseRows(rowsToRelease);
                    }
                }

                // On success, the audit's result is whatever AuditAcquisition returns, so an
                // override decides the final code.
                retVal = AuditAcquisition();
            }
            catch (System.Exception exception)
            {
                // Exceptions are reported through FireErrorOccurred rather than rethrown. The
                // method still returns the retVal of the step that was running.
                ProjectErrorOccurredEventArgs e = new ProjectErrorOccurredEventArgs(this,
                        exception.Message, exception);

                FireErrorOccurred(e);
            }
            finally
            {
                // Runs on every exit path: the saved mode comes back first, then the forwarding
                // handler is detached.
                Mode = modeBackup;
                
                DataLinksManager.AuditionEventOccurred -= dlmAuditionEventOccurred;
            }

            return retVal;
        }

        /// <summary>
        /// Last step of Audit. The base version reports eAuditFailed only when DataLinksManager is
        /// missing and eOk otherwise.
        /// </summary>
        protected virtual CompressAuditError AuditAcquisition()
        {
            if (DataLinksManager == null)
                return CompressAuditError.eAuditFailed;
            return CompressAuditError.eOk;
        }

        /// <summary>
        /// Returns false without changing the table for a null table, an empty name, a length of
        /// zero or less, or a name already in AllColumns. Otherwise it adds the column, sets each
        /// attribute pair on it and returns true. Schema changes are not accepted here; the caller
        /// does that.
        /// </summary>
        private static bool AddColumnToTable(PnPTable table, string colName, Type colType, int colLen,
            KeyValuePair<string, string>[] attributes)
        {
            if (table == null || string.IsNullOrEmpty(colName) || colLen <= 0)
            {
                return false;
            }
            
            if (table.AllColumns.Contains(colName))
                return false;

            PnPColumn col = new PnPColumn(colName, colType, colLen);

            table.Columns.Add(col);

            if (attributes != null)
            {
                foreach (KeyValuePair<string, string> attr in attributes)
                {
                    table.SetColumnAttribute(colName, attr.Key, attr.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// Gives each listed base table a hidden, read-only, 256-character acquisition column. A
        /// null list returns eOk, and a missing DataLinksManager returns eAuditFailed before any
        /// table is touched.
        /// </summary>
        protected CompressAuditError AuditAcquisitionModeColumn(string[] baseTables)
        {
            if (baseTables == null)
            {
                return CompressAuditError.eOk;
            }

            if (DataLinksManager == null)
            {
                return CompressAuditError.eAuditFailed;
            }

            KeyValuePair<string, string>[] attributes = new KeyValuePair<string, string>[]{
					new KeyValuePair<string, string>("VALUE", ""),					
					new KeyValuePair<string, string>("TYPE","PnPStringType"),
                    new KeyValuePair<string, string>(PnPDatabase.DisplayNameAttribute,     "ACQUISITIONCOLUMN"),
                    new KeyValuePair<string, string>("ISREADONLY",   "true"),
                    new KeyValuePair<string, string>("ISHIDDEN",    "true"),
                    new KeyValuePair<string, string>("ISREMOVABLE", "false"),
                    new KeyValuePair<string, string>("ISNEWCREATION", "true"),
                    new KeyValuePair<string, string>("DESCRIPTION", "System property which can not be removed")
				};

            CompressAuditError retVal = CompressAuditError.eOk;

            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            foreach (string tableNameTemp in baseTables)
            {
                // Names that are not tables in the database are skipped without any event.
                if (db.Tables.Contains(tableNameTemp))
                {
                    // Each table gets a Processing event, then a second event on the same args
                    // object with the outcome. A table that already has the column makes
                    // AddColumnToTable return false, so it is reported Failed while retVal stays
                    // eOk; only an exception sets eAuditFailed.
                    PnPProjectAuditionEventArgs ae = new PnPProjectAuditionEventArgs();

                    ae.ObjectType = PnPAuditObjectType.eAcquisition;
                    ae.Name = tableNameTemp;
                    ae.State = PnPAuditState.Processing;

                    FireAuditEvent(ae);

                    PnPTable table = db.Tables[tableNameTemp];

                    bool succeeded = false;

                    try
                    {
                        succeeded = AddColumnToTable(table, ACQUISITIONCOLUMN, typeof(string), 256, attributes);
                    }
                    catch
                    {
                        succeeded = false;
                        retVal = CompressAuditError.eAuditFailed;
                        ae.State = PnPAuditState.Failed;
                        FireAuditEvent(ae);
                        continue;
                    }
                    ae.State = succeeded ? PnPAuditState.NoErrors : PnPAuditState.Failed;
                    FireAuditEvent(ae);
                }
            }

            try
            {
                // Schema changes are committed once after the loop, even when no column was added.
                // A failure here turns the result into eAuditFailed.
                db.AcceptSchemaChanges();
            }
            catch
            {
                retVal = CompressAuditError.eAuditFailed;
            }
            return retVal;
        }

        /// <summary>
        /// The drawing name takes priority over the registry name. When both are empty, ObjectType
        /// and Name keep whatever the new args hold by default. RowsCount is reset to zero only at
        /// the start of Audit, so registry events carry the last audited drawing's count.
        /// </summary>
        private void dlmAuditionEventOccurred(object sender, AuditionEventArgs e)
        {
            PnPProjectAuditionEventArgs ae = new PnPProjectAuditionEventArgs();

            ae.DataLinkManagerArgs = e;

            if (!string.IsNullOrEmpty(m_auditDrawingName))
            {
                ae.ObjectType = PnPAuditObjectType.eDrawing;
                ae.Name = m_auditDrawingName;
            }
            else if (!string.IsNullOrEmpty(m_auditTagRegistry))
            {
                ae.ObjectType = PnPAuditObjectType.eTagRegistry;
                ae.Name = m_auditTagRegistry;
            }

            ae.RowsCount = m_auditRowCount;

            FireAuditEvent(ae);

        }

        /// <summary>
        /// The handler is stored in m_auditEventHandler and shared by every subscriber.
        /// FireAuditEvent invokes that same handler.
        /// </summary>
        public event PnPProjectAuditionEventHandler AuditEvents
        {
            add
            {
                m_auditEventHandler += value;
            }
            remove
            {
                m_auditEventHandler -= value;
            }
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread. With no subscribers, the event is
        /// silently dropped.
        /// </summary>
        protected void FireAuditEvent(PnPProjectAuditionEventArgs args)
        {
            if (m_auditEventHandler != null)
            {
                m_auditEventHandler(this, args);
            }
        }

        /// <summary>
        /// Creates the drawing autogen table under the PnPBase root only if it is missing, and
        /// returns true only in that case. The two Int32 columns get length -1. The index on
        /// PnPDrawingGuid is created after the table is added to the database, and then
        /// ConveyAutogenPropertiesToDb fills the table.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CreateAutoGenPropertiesTable()
        {
            PnPDatabase database = DataLinksManager.GetPnPDatabase();

            PnPTable root = database.Tables[PnPDatabase.PnPBase];

            if (!database.Tables.Contains(DWGAUTOGENTABLENAME))
            {
                PnPTable table = new PnPTable(DWGAUTOGENTABLENAME, root, false);

                PnPColumn drawingGuid = new PnPColumn("PnPDrawingGuid", typeof(string), 255);
                table.Columns.Add(drawingGuid);

                PnPColumn name = new PnPColumn("Name", typeof(string), 255);
                table.Columns.Add(name);

                PnPColumn description = new PnPColumn("Description", typeof(string), 255);
                table.Columns.Add(description);

                PnPColumn displayName = new PnPColumn(DWGAUTOGENPROPDISPCOLUMN, typeof(string), 255);
                table.Columns.Add(displayName);

                PnPColumn last = new PnPColumn(DWGAUTOGENPROPLASTUSEDCOLUMN, typeof(Int32), -1);
                table.Columns.Add(last);

                PnPColumn increment = new PnPColumn(DWGAUTOGENPROPINCCOLUMN, typeof(Int32), -1);
                table.Columns.Add(increment);

                database.Tables.Add(table);

                StringCollection sResultsColumns = new StringCollection();
                sResultsColumns.Add("PnPDrawingGuid");
                PnPTableIndex idx = new PnPTableIndex(DWGAUTOGENPROPIDXNAME, DWGAUTOGENTABLENAME, sResultsColumns);

                database.CreateIndex(idx);
                // Also add the properties in Autogen.xml to this table
                ConveyAutogenPropertiesToDb();

                return true;
            }
            return false;
        }
        /// <summary>
        /// Deletes every autogen row for one drawing GUID and commits the deletions by id. A null
        /// or empty GUID, or no matching rows, does nothing.
        /// </summary>
        public void RemoveDrawingAutogenProperties(string sGuid)
        {
            if (string.IsNullOrEmpty(sGuid))
                return;
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            PnPRowIdArray ids = new PnPRowIdArray();
            try
            {
                PnPRow[] rows = SelectAutogenRows(sGuid);
                if (rows == null || rows.Length <= 0)
                    return;

                foreach (PnPRow row in rows)
                {
                    ids.AddLast(row.RowId);
                    row.Delete();
                }
                db.AcceptChanges(ids, true);
            }
            catch (System.Exception ex)
            {
                // Rejects only the ids collected before the exception, then reports the error
                // rather than rethrowing.
                db.RejectChanges(ids);
                ProjectErrorOccurredEventArgs e = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(e);
            }
        }

        /// <summary>
        /// A missing displayName falls back to the key, and a lastUsedValue or increment that
        /// doesn't parse as Int32 leaves the property's default. The GUID given to
        /// SetAutogenDisplayName is a fresh random one when the parent element is DrawingAutogen,
        /// so repeated calls on the same node differ; under any other parent it is PROJECTDWGGUID.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public AutogenProperty XmlNodeToAutogenProperty(XmlNode node)
        {
            AutogenProperty prop = new AutogenProperty();
            prop.Key = PnPProjectUtils.GetXmlAttributeValue(node, "key");
            prop.Description = PnPProjectUtils.GetXmlAttributeValue(node, "description");
            prop.DisplayName = PnPProjectUtils.GetXmlAttributeValue(node, "displayName");
            if (string.IsNullOrEmpty(prop.DisplayName))
            {
                prop.DisplayName = prop.Key;
            }
            Int32 parsed;
            if (Int32.TryParse(PnPProjectUtils.GetXmlAttributeValue(node, "lastUsedValue"), out parsed))
            {
                prop.LastUsed = parsed;
            }
            if (Int32.TryParse(PnPProjectUtils.GetXmlAttributeValue(node, "increment"), out parsed))
            {
                prop.Increment = parsed;
            }

            // Now get the guid from the parent
            SetAutogenDisplayName(node.ParentNode.Name == "DrawingAutogen" ? Guid.NewGuid().ToString() : PROJECTDWGGUID, prop);

            return prop;
        }

        /// <summary>
        /// Each column read has its own try, so a read or cast that throws leaves only that field
        /// at its default. The drawing GUID falls back to PROJECTDWGGUID when PnPDrawingGuid can't
        /// be read as a string.
        /// </summary>
        internal AutogenProperty RowToAutogenProperty(PnPRow row)
        {
            AutogenProperty prop = new AutogenProperty();
            prop.Id = row.RowId;
            try
            {
                prop.Key = (string)row["Name"];
            }
            catch { }
            try
            {
                prop.Description = (string)row["Description"];
            }
            catch { }

            try
            {
                prop.DisplayName = (string)row[DWGAUTOGENPROPDISPCOLUMN];
            }
            catch { }

            try
            {
                prop.LastUsed = (Int32)row[DWGAUTOGENPROPLASTUSEDCOLUMN];
            }
            catch { }

            try
            {
                prop.Increment = (Int32)row[DWGAUTOGENPROPINCCOLUMN];
            }
            catch { }

            string dwgGuid = PROJECTDWGGUID;
            try
            {
                dwgGuid = (string)row["PnPDrawingGuid"];
            }
            catch { }

            SetAutogenDisplayName(dwgGuid, prop);

            return prop;
        }


        /// <summary>
        /// Each of the five writes is guarded, so one failure doesn't stop the rest. The drawing
        /// GUID is not written, and nothing is committed here; the caller accepts the row.
        /// </summary>
        internal void AutogenPropertyToRow(AutogenProperty autogen, PnPRow row)
        {
            try
            {
                row["Name"] = autogen.Key;
            }
            catch { }

            try
            {
                row["Description"] = autogen.Description;
            }
            catch { }

            try
            {
                row[DWGAUTOGENPROPDISPCOLUMN] = autogen.DisplayName;
            }
            catch { }

            try
            {
                row[DWGAUTOGENPROPLASTUSEDCOLUMN] = autogen.LastUsed;
            }
            catch { }

            try
            {
                row[DWGAUTOGENPROPINCCOLUMN] = autogen.Increment;
            }
            catch { }
        }

        /// <summary>
        /// Refreshes the XML state first, then returns an empty list when the project isn't loaded
        /// or has no /Project/DrawingAutogen element. Each DrawingAutogenItem child is converted
        /// through XmlNodeToAutogenProperty.
        /// </summary>
        public List<AutogenProperty> GetProjectDrawingAutogenMetadata()
        {
            assertLatestXmlState();
          List<AutogenProperty> list = new List<AutogenProperty>();

          if (!Isloaded())
          {
            return list;
          }

          string xpath = "/Project/DrawingAutogen";
          XmlElement root = this.DocumentElement;

          XmlNode drawingAutogenNode = root.SelectSingleNode(xpath);
          if (drawingAutogenNode == null)
            return list;


          XmlNodeList childNodes = drawingAutogenNode.SelectNodes("DrawingAutogenItem");
          foreach (XmlNode node in childNodes)
          {
            AutogenProperty prop = this.XmlNodeToAutogenProperty(node);
            list.Add(prop);
          }

          return list;

        }

        /// <summary>
        /// Appends an item with only key and description attributes, changing only the in-memory
        /// document. No check is made for an existing item with the same key, so repeated calls add
        /// duplicates. Returns false when the project isn't loaded or the DrawingAutogen element is
        /// missing.
        /// </summary>
        public bool AddProjectDrawingAutogenMetadata(AutogenProperty aprop)
        {
            assertLatestXmlState();

          if (!Isloaded())
          {
            return false;
          }

          string xpath = "/Project/DrawingAutogen";
          
          XmlNode drawingAutogenNode = this.SelectSingleNode(xpath);
          if(drawingAutogenNode == null)
              return false;

          XmlElement newNode = CreateElement("DrawingAutogenItem");
          drawingAutogenNode.AppendChild(newNode);
          XmlAttribute keyAttr = CreateAttribute("key");
          keyAttr.Value = aprop.Key;
          XmlAttribute descAttr = CreateAttribute("description");
          descAttr.Value = aprop.Description;
          newNode.Attributes.Append(keyAttr);
          newNode.Attributes.Append(descAttr);

          return true;
        }

        public bool UpdateProjectDrawingAutogenMetadata(AutogenProperty aprop)
        {
          if (aprop == null)
            return false;

          // The key is placed inside double quotes in the XPath, and SelectSingleNode takes the
          // first item whose key attribute matches.
          string xpath = "/Project/DrawingAutogen/DrawingAutogenItem[@key=\"" + aprop.Key+"\"]";

          XmlElement drawingAutogenNode = (XmlElement)this.SelectSingleNode(xpath);
          if (drawingAutogenNode == null)
            return false;

          // Only the description is updated or added; the item's other attributes are left as they
          // are.
          if(drawingAutogenNode.HasAttribute("description"))
            drawingAutogenNode.SetAttribute("description",aprop.Description);
            else
            {
                XmlAttribute descAttr = CreateAttribute("description");
                descAttr.Value = aprop.Description;
                drawingAutogenNode.Attributes.Append(descAttr);
            }
          return true;
        }

        /// <summary>
        /// Returns null, not an empty array, when the project isn't loaded. Otherwise it returns
        /// the properties stored under PROJECTDWGGUID.
        /// </summary>
        public AutogenProperty[] GetProjectAutogenProperties()
        {
            if (!Isloaded())
                return null;

            return GetDrawingAutogenProperties(PROJECTDWGGUID);
        }

        /// <summary>
        /// An existing project property with the same key is updated field by field; otherwise the
        /// given object itself is saved. Either way SaveAutogenProperty stores it under
        /// PROJECTDWGGUID. Returns false for an empty key or an unloaded project.
        /// </summary>
        public bool SetProjectAutogenProperty(AutogenProperty autogenProperty)
        {
            if(string.IsNullOrEmpty(autogenProperty.Key))
                return false;

            if (!Isloaded())
                return false;

            AutogenProperty prop = GetProjectAutogenProperty(autogenProperty.Key);
            if (prop != null)
            {
                prop.Key = autogenProperty.Key;
                prop.Description = autogenProperty.Description;
                prop.LastUsed = autogenProperty.LastUsed;
                prop.Increment = autogenProperty.Increment;
                prop.DisplayName = autogenProperty.DisplayName;
            }
            else
                prop = autogenProperty;

            SaveAutogenProperty(prop, PROJECTDWGGUID, false);
            return true;
        }

        /// <summary>
        /// Returns true only when a project property with that key exists and has been passed to
        /// DeleteAutogenProperty.
        /// </summary>
        public bool RemoveProjectAutogenProperty(string sKey)
        {
            if(string.IsNullOrEmpty(sKey))
                return false;

            if (!Isloaded())
                return false;

            AutogenProperty prop = GetProjectAutogenProperty(sKey);
            if (prop != null)
            {
                DeleteAutogenProperty(prop, false);
                return true;
            }
            return false;
        }
        #endregion
    }   
}
