/*
 * Keeps three kinds of project data: drawing work-history records, file-name format definitions,
 * and picklists. Work history lives in a database table that the work-history methods create on
 * demand through CheckProjectTable. Each row is keyed by a history GUID and tied to a drawing
 * GUID, with its dates stored as UTC tick strings. File-name formats live in a separate system
 * table that is read in PnPID order and edited through row ids kept on each FileNameFormat.
 * Picklists are built lazily into m_picklists from a left join of the picklist and picklist-value
 * tables, and they stay cached until ReloadPicklists clears them.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Collections.Specialized ;
using System.ComponentModel;

using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
	public abstract partial class Project : XmlDocument
	{
        #region Drawing History Table
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool CreateWorkHistoryTable()
        {
            // The base table is passed as the parent of the new table, so the history table is
            // created under the PnPBase table.
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            PnPTable tbBase = db.Tables[PnPDatabase.PnPBase];

            // Create the table only if it does not exist yet
            if (db.Tables.Contains(WORKHISTORYTABLE) == false)
            {
                // Returns true only when the table was created here, and false when it already
                // existed. The columns are added before the table is registered with the database.
                PnPTable workHistoryTable = new PnPTable(WORKHISTORYTABLE, tbBase, false);

                // Add the additional fields to the table initialisation
                PnPColumn colDwgGuid = new PnPColumn(WH_COL_DWGGUID, typeof(string), 255);
                workHistoryTable.Columns.Add(colDwgGuid);

                PnPColumn colHistoryGuid = new PnPColumn(WH_COL_HISTORY_GUID, typeof(string), 255);
                workHistoryTable.Columns.Add(colHistoryGuid);

                PnPColumn colAuthor = new PnPColumn(WH_COL_AUTHOR, typeof(string), 255);
                workHistoryTable.Columns.Add(colAuthor);

                // Start and end dates are string columns. The add and update methods fill them
                // with UTC tick counts as text, not with formatted dates.
                PnPColumn colStartDate = new PnPColumn(WH_COL_STARTDATE, typeof(string), 255);
                workHistoryTable.Columns.Add(colStartDate);

                PnPColumn colEndDate = new PnPColumn(WH_COL_ENDDATE, typeof(string), 255);
                workHistoryTable.Columns.Add(colEndDate);

                PnPColumn colStatus = new PnPColumn(WH_COL_STATUS, typeof(string), 255);
                workHistoryTable.Columns.Add(colStatus);

                PnPColumn colNotes = new PnPColumn(WH_COL_NOTES, typeof(string), 255);
                workHistoryTable.Columns.Add(colNotes);

                db.Tables.Add(workHistoryTable);
                return true;
            }

            return false;
        }

        public bool IsDrawingHistoryStatusInUse(string status)
        {
            // Queries the project XML document, not the work-history database table, for any
            // drawing-history node whose status attribute equals the given text.
            assertLatestXmlState();

            // A status holding an apostrophe is quoted with double quotes instead.
            string quote = status != null && status.Contains("'") ? "\"" : "'";
            // For a status of Rev'd, the query becomes DrawingHistory[@status="Rev'd"]. A null
            // status concatenates as empty, so it matches status="" with single quotes.
            string query = "PnPDrawingFiles/File/DrawingHistory[@status=" + quote + status + quote + "]";
            XmlNodeList nodeList = DocumentElement.SelectNodes(query);

            return (nodeList.Count > 0);

        }

        /// <summary>
        /// Gets a list of DrawingHistoryEntry objects stored in the current project. Returns null if no drawing guid is given.
        /// </summary>
        /// <param name="dwgguid"></param>
        public List<DrawingHistoryEntry> GetDrawingHistoryEntries(string dwgguid)
        {
            // An empty or null drawing GUID gives null, while a valid GUID with no history gives
            // an empty list, so callers can tell the two cases apart.
            if (string.IsNullOrEmpty(dwgguid))
                return null;

            List<DrawingHistoryEntry> history = new List<DrawingHistoryEntry>();

            // Check for initialization
            CheckInitialized();

            PnPDatabase db = m_dataLinkManager.GetPnPDatabase();

            // Any exception is swallowed. If it happens partway through the loop, the list holds
            // the entries built before the failure.
            try
            {
                // Check if work history table exists, create it if not
                CheckProjectTable(db, WORKHISTORYTABLE);

                PnPTable historyTable = db.Tables[WORKHISTORYTABLE];

                // ToSQLLiteral turns the GUID into a literal for the filter text, so every row
                // whose drawing-GUID column equals it is returned.
                PnPRow[] resultSet = historyTable.Select(string.Format("{0}={1}",
                                                                      WH_COL_DWGGUID,
                                                                      PnPDatabase.ToSQLLiteral(dwgguid)));

                // If no record, return empty list
                if (resultSet == null)
                    return history;

                foreach (PnPRow dataRow in resultSet)
                    history.Add(MakeDrawingHistoryEntry(dataRow));

                return history;
            }

            catch { }

            return history;
        }

        /// <summary>
        /// Add dwgguid to the corresponding column in PnPWorkHistory Table
        /// </summary>
        /// <param name="dwgGuid">Guid of drawing record to which the DrawingHistoryEntry applies</param>
        /// <param name="dh">DrawingHistoryEntry record</param>
        public string AddDrawingHistoryEntry(string dwgGuid, DrawingHistoryEntry dh)
        {
            // With no drawing GUID, nothing is written and the input (null or empty) is returned.
            // Callers cannot tell this from a failure by the empty string alone.
            if (string.IsNullOrEmpty(dwgGuid))
                return dwgGuid;

            // Check for initialization
            CheckInitialized();

            PnPDatabase db = m_dataLinkManager.GetPnPDatabase();

            try
            {
                // Check if the work history table exists, create it if not
                CheckProjectTable(db, WORKHISTORYTABLE);
                PnPTable workHistoryTable = db.Tables[WORKHISTORYTABLE];

                // Create a new Row
                PnPRow newRow = workHistoryTable.NewRow();
                
                // DwgGuid is mandatory
                newRow[WH_COL_DWGGUID] = dwgGuid;

                // Generate a new history GUID
                string new_guid = Guid.NewGuid().ToString("B");
                // The "B" format gives a 38-character braced GUID, which fits the 255-character
                // column. This value is what callers pass later to get, update or remove the
                // entry.
                newRow[WH_COL_HISTORY_GUID] = new_guid;

                newRow[WH_COL_AUTHOR] = dh.Author;

                // Dates are converted to UTC before the ticks are taken, so rows are comparable
                // across time zones. One second adds 10,000,000 ticks to the stored number.
                newRow[WH_COL_STARTDATE] = dh.StartDate.ToUniversalTime().Ticks.ToString();
                newRow[WH_COL_ENDDATE] = dh.EndDate.ToUniversalTime().Ticks.ToString();

                newRow[WH_COL_STATUS] = dh.Status;
                newRow[WH_COL_NOTES] = dh.Comments;

                // Insert the row into the table
                workHistoryTable.Rows.Add(newRow);

                // Patch Changes into the database
                PnPRowIdArray changesSet = new PnPRowIdArray();
                // Only the new row's id goes into the change set, so AcceptChanges commits just
                // this insert.
                changesSet.AddLast(newRow.RowId);
                db.AcceptChanges(changesSet);

                return new_guid;    // success
            }
            catch { }

            // An empty string marks failure. The new GUID is returned only after AcceptChanges
            // completes without throwing.
            return string.Empty;    // failed
        }

        /// <summary>
        /// Gets a specified drawing history entry from the history table.
        /// </summary>
        /// <param name="sHistoryGuid">Unique guid of the history table entry required</param>
        /// <returns>Returns a DrawingHistoryEntry object if matching record present, null otherwise</returns>
        public DrawingHistoryEntry GetDrawingHistoryEntry(string sHistoryGuid)
        {
            // Row lookup, initialization and table creation all happen in
            // GetDrawingHistoryEntryRow, so an empty GUID or a lookup error both come back as null
            // here.
            PnPRow row = GetDrawingHistoryEntryRow(sHistoryGuid);

            // If not found, return null
            if (row == null)
                return null;

            return MakeDrawingHistoryEntry(row);
        }

        /// <summary>
        /// Updates the history table with a modified DrawingHistoryEntry
        /// </summary>
        /// <param name="sHistoryGuid">Unique guid of the history table entry required</param>
        /// <param name="dh">Drawing History table Structure that will replace the existing copy of itself</param>
        public void UpdateDrawingHistoryEntry(string sHistoryGuid, DrawingHistoryEntry dh)
        {
            // Acts as a partial update: each field is written only when the incoming value is
            // non-empty, or not DateTime.MinValue for dates. A field therefore cannot be cleared
            // to empty through this method.
            PnPRow row = GetDrawingHistoryEntryRow(sHistoryGuid);

            // If not found, nothing to update
            if (row == null)
                return;

            // The row id is added whether or not any field changed, so AcceptChanges is called for
            // every existing row passed in.
            PnPRowIdArray changesSet = new PnPRowIdArray();

            if (!String.IsNullOrEmpty(dh.Author))
                row[WH_COL_AUTHOR] = dh.Author;

            // DateTime.MinValue works as "leave unchanged". Any other value is stored as UTC
            // ticks, the same way AddDrawingHistoryEntry stores it.
            if (dh.StartDate != DateTime.MinValue)
                row[WH_COL_STARTDATE] = dh.StartDate.ToUniversalTime().Ticks.ToString();

            if (dh.EndDate != DateTime.MinValue)
                row[WH_COL_ENDDATE] = dh.EndDate.ToUniversalTime().Ticks.ToString();

            if (!String.IsNullOrEmpty(dh.Status))
                row[WH_COL_STATUS] = dh.Status;

            if (!String.IsNullOrEmpty(dh.Comments))
                row[WH_COL_NOTES] = dh.Comments;

            changesSet.AddLast(row.RowId);

            if (changesSet.Count > 0)
            {
                PnPDatabase db = m_dataLinkManager.GetPnPDatabase();
                if (db != null)
                    db.AcceptChanges(changesSet);
            }
        }

        /// <summary>
        /// When bIsDwgGuid is true, every history row of that drawing is deleted. Otherwise only
        /// rows with that history GUID are deleted.
        /// </summary>
        public void RemoveDrawingHistoryEntry(string sGuid, bool bIsDwgGuid)
        {
            // Cannot have zero-length GUIDs
            if (string.IsNullOrEmpty(sGuid))
                return;

            // Check for initialization
            CheckInitialized();

            PnPDatabase db = m_dataLinkManager.GetPnPDatabase();

            try
            {
                // Check if the work history table exists, create it if not
                CheckProjectTable(db, WORKHISTORYTABLE);

                PnPTable historyTable = db.Tables[WORKHISTORYTABLE];

                // Picks the filter column from the flag, then matches the GUID as an SQL literal.
                PnPRow[] rows = historyTable.Select((bIsDwgGuid ? WH_COL_DWGGUID : WH_COL_HISTORY_GUID) + "=" + PnPDatabase.ToSQLLiteral(sGuid));

                PnPRowIdArray changesSet = new PnPRowIdArray();

                if (rows.Length != 0)
                {
                    foreach (PnPRow r in rows)
                    {
                        // Each row id is recorded before Delete is called on that row. The change
                        // set then commits all the deletions in one AcceptChanges call.
                        changesSet.AddLast(r.RowId);
                        r.Delete();
                    }

                    // Failures are swallowed, so the caller gets no sign that nothing was removed.
                    db.AcceptChanges(changesSet);
                }
            }
            catch { }
        }

        // Gets the relevant drawing history database row from the work history table if it exists
        PnPRow GetDrawingHistoryEntryRow(string sHistoryGuid)
        {
            // Cannot have zero-length GUIDs
            if (string.IsNullOrEmpty(sHistoryGuid))
                return null;

            // Check for initialization
            CheckInitialized();

            // Shared by GetDrawingHistoryEntry and UpdateDrawingHistoryEntry. Like the other
            // history methods, it creates the table first if it is missing.
            PnPDatabase db = m_dataLinkManager.GetPnPDatabase();

            try
            {
                // Check if the work history table exists, create it if not
                CheckProjectTable(db, WORKHISTORYTABLE);

                PnPTable historyTable = db.Tables[WORKHISTORYTABLE];

                PnPRow[] resultSet = historyTable.Select(string.Format("{0}={1}",
                                                                      WH_COL_HISTORY_GUID,
                                                                      PnPDatabase.ToSQLLiteral(sHistoryGuid)));

                // If no records or invalid, return null
                if (resultSet == null || resultSet.Length == 0)
                    return null;

                // History GUIDs come from Guid.NewGuid, so at most one row is expected. If several
                // match, the first one returned by Select is used.
                return resultSet[0];
            }

            catch { }

            return null;
        }

        /// <summary>
        /// Turns a stored row back into a DrawingHistoryEntry, reversing the UTC-tick encoding used
        /// when rows are written.
        /// </summary>
        private DrawingHistoryEntry MakeDrawingHistoryEntry(PnPRow row)
        {
            // Convert string -> 64bit Integer values representing dates and times
            long startTicks;
            // Text that does not parse as a 64-bit integer, such as an empty cell, falls back to
            // the current UTC time rather than failing the read.
            if (!Int64.TryParse(row[WH_COL_STARTDATE].ToString(), out startTicks))
                startTicks = DateTime.UtcNow.Ticks;

            long endTicks;
            if(!Int64.TryParse(row[WH_COL_ENDDATE].ToString(), out endTicks))
                endTicks = DateTime.UtcNow.Ticks;

            // The ticks are rebuilt as a DateTime of unspecified kind, which ToLocalTime treats as
            // UTC. A stored value is converted back to the caller's local time.
            DateTime startDate = new DateTime(startTicks).ToLocalTime();
            DateTime endDate = new DateTime(endTicks).ToLocalTime();

            // Convert values safely to typed structure
            string historyGuid = row[WH_COL_HISTORY_GUID].ToString();
            string author = row[WH_COL_AUTHOR].ToString();
            string status = row[WH_COL_STATUS].ToString();
            string comments = row[WH_COL_NOTES].ToString();

            return new DrawingHistoryEntry(historyGuid,
                                           author,
                                           startDate,
                                           endDate,
                                           status,
                                           comments);
        }
        #endregion

        #region File Name format
        // copies over file format names from a project to another
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void CopyFileFormats(Project tmpProj)
        {
            // sdb is the other project's database and tdb is this project's. Rows flow from sdb
            // into tdb.
            PnPDatabase sdb = tmpProj.DataLinksManager.GetPnPDatabase();
            PnPDatabase tdb = DataLinksManager.GetPnPDatabase();

            // Does nothing when the source project has no file-name format table. The target table
            // is read without a matching check.
            if (sdb.Tables.Contains(TB_FNF))
            {
                PnPTable tTable = tdb.Tables[TB_FNF];
                PnPTable sTable = sdb.Tables[TB_FNF];

                PnPRow[] srows = sTable.Select();

                //add file namee formats from template
                foreach (PnPRow sr in srows)
                {
                    PnPRow tr = tTable.NewRow();

                    // Values are matched by this table's column names, so every target column must
                    // also exist by name in the source table.
                    foreach (PnPColumn tc in tTable.Columns)
                        tr[tc] = sr[tc.Name];

                    // insert the rows into the table and fire events.
                    tTable.Rows.Add(tr);
                }
            }
        }

        /// <summary>
        /// Returns true when the table is created and false when it already exists. The table is
        /// added to the database before its attribute and columns are set.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool CreateFileNameFormatTable()
        {
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            PnPTable tbBase = db.Tables[PnPDatabase.PnPBase];

            // Create the table only if it does not exist yet
            if (db.Tables.Contains(TB_FNF) == false)
            {
                // The ISSYSTEM attribute marks the table as a project table, as the comment below
                // notes.
                PnPTable fnftable = new PnPTable(TB_FNF, tbBase, false);
                db.Tables.Add(fnftable);

                //setting this table as a project table.
                fnftable.SetTableAttribute("ISSYSTEM", "TRUE", "String");

                // create new columns
                PnPColumn c1 = new PnPColumn("Name", typeof(string), PnPDatabase.MaxStringValueLength);
                // Name is unique, so two formats with the same name cannot both be stored in this
                // table.
                c1.IsUnique = true;
                fnftable.Columns.Add(c1);

                PnPColumn c2 = new PnPColumn(CL_TYPE, typeof(string), PnPDatabase.MaxStringValueLength);
                fnftable.Columns.Add(c2);

                // Length is stored as an integer and IsSelectionList as a boolean.
                // GetFileFormatNames casts those cells straight to int and bool.
                PnPColumn c3 = new PnPColumn(CL_Length, typeof(int), 4);
                fnftable.Columns.Add(c3);

                PnPColumn c4 = new PnPColumn(CL_Delimiter, typeof(string), PnPDatabase.MaxStringValueLength);
                fnftable.Columns.Add(c4);

                PnPColumn c5 = new PnPColumn(CL_IsSelectionList, typeof(bool), 1);
                fnftable.Columns.Add(c5);
                return true;
            }

            return false;
        }
    
        /// <summary>
        /// Gets all the file format names in the project.
        /// </summary>
        public List<FileNameFormat> GetFileFormatNames()
        {
            //check if project is initialized
            CheckInitialized();
            // A project without the format table yields an empty list, not null.
            PnPDatabase db = m_dataLinkManager.GetPnPDatabase();
            List<FileNameFormat> list = new List<FileNameFormat>();

            if (!db.Tables.Contains(TB_FNF))
                return list;

            PnPTable table = db.Tables[TB_FNF];
            
            //sort list by rowid acending creation order.
            List<PnPSortItem> sortList = new List<PnPSortItem>();
            // Sorting by PnPID ascending returns the formats in the order they were added.
            sortList.Add(new PnPSortItem("PnPID", ListSortDirection.Ascending));

            PnPSelectFilter dbfilter = table.PrepareFilter(null, sortList);
            PnPRow[] results = dbfilter.Execute();

            foreach(PnPRow r in results)
            {
                string name = r["Name"] as string;
                string type = r[CL_TYPE] as string;
                    
                int length = (int)r[CL_Length];
                string sep = r[CL_Delimiter] as string;
                bool isSl = (bool)r[CL_IsSelectionList];

                // Rows with an empty name are skipped. Each returned format carries its row id,
                // which is what RemoveFileFormatEntry and UpdateFileFormatEntry use to find it
                // again.
                if (!string.IsNullOrEmpty(name))
                {
                    FileNameFormat fn = new FileNameFormat(r.RowId, name, type, length, sep, isSl);
                    list.Add(fn);
                }
            }

            return list;
        }

        /// <summary>
        /// Deletes every row in the format table through row.Delete. It does nothing when the table
        /// is absent.
        /// </summary>
        public void RemoveAllFileFormatNames()
        {
            //check if project is initialized
            CheckInitialized();
            PnPDatabase database = m_dataLinkManager.GetPnPDatabase();

            if (!database.Tables.Contains(TB_FNF))
                return;

            PnPTable table = database.Tables[TB_FNF];
            PnPRow[] rows = table.Select();

            if (rows != null)
            {
                foreach (PnPRow row in rows)
                    row.Delete();
            }
        }

        /// <summary>
        /// When the format table is absent, the method returns without adding anything and leaves
        /// fnformat.RowId unchanged.
        /// </summary>
        public void AddFileFormatEntry(FileNameFormat fnformat)
        {
            //check if project is initialized
            CheckInitialized();
            PnPDatabase database = m_dataLinkManager.GetPnPDatabase();

            if (!database.Tables.Contains(TB_FNF))
                return;

            PnPTable table = database.Tables[TB_FNF];
            PnPRow row = table.NewRow();
            AssignTableFormatToRow(fnformat, row);
            table.Rows.Add(row);
            // The new row id is written back to the caller's object. Later update and remove calls
            // on that same object depend on it.
            fnformat.RowId = row.RowId;
        }

        public void RemoveFileFormatEntry(FileNameFormat fnformat)
        {
            // An entry with no matching row, such as one whose id was never set by
            // AddFileFormatEntry, is ignored.
            PnPRow row = GetFileFormatNameRow(fnformat.RowId);
            if (row != null)
                row.Delete();
        }

        public void UpdateFileFormatEntry(FileNameFormat fnformat)
        {
            PnPRow row = GetFileFormatNameRow(fnformat.RowId);
            if (row != null)
                AssignTableFormatToRow(fnformat, row);
        }

        /// <summary>
        /// Returns null when the table is missing or the id is zero or negative. Otherwise
        /// Rows.Find looks up the row by its id.
        /// </summary>
        private PnPRow GetFileFormatNameRow(int rowid)
        {
            //check if project is initialized
            CheckInitialized();
            PnPDatabase database = m_dataLinkManager.GetPnPDatabase();

            if (!database.Tables.Contains(TB_FNF))
                return null;

            if (rowid <= 0)
                return null;

            PnPTable table = database.Tables[TB_FNF];
            return table.Rows.Find(rowid);
        }

        private void AssignTableFormatToRow(FileNameFormat fnformat, PnPRow r)
        {
            r["Name"] = fnformat.Name;
            r[CL_TYPE] = fnformat.Type;
            r[CL_Length] = fnformat.Length;
            r[CL_Delimiter] = fnformat.Delimiter;
            // The boolean column only records whether NameType is SelectionList. Any other name
            // type is stored as false.
            r[CL_IsSelectionList] = (fnformat.NameType == FileNameFormatNameType.SelectionList);
        }
        #endregion
        //////////////////////////////////////////////////////
        #region PnP Picklist Manager Implementation

		public PnPPicklistProvidersManager PicklistProvidersManager
		{
			// Used by the Picklists getter to find a provider for each picklist type.
			get{ return m_picklistManager; }
		}

        /// <summary>
        /// Reload pick lists 
        /// </summary>
        public void ReloadPicklists()
        {
            // Clearing the cache makes the next read of Picklists rebuild the collection from the
            // database.
            m_picklists = null;
        }

		/// <summary>
		/// Collects all the picklists stored in the current project, regardless of the properties. Returns a collection of PnPPicklist objects.
		/// </summary>
		public PnPPicklistCollection Picklists
		{
			get
			{
				// The collection is built once and then cached. Later reads return the cached
				// object until ReloadPicklists sets it to null.
				if (m_picklists == null)
				{
					PnPQuery query = null;
					PnPQueryResults results = null;

					try
					{
                        // The collection is assigned before loading starts. If an exception stops
                        // the load, the partly filled collection stays cached and is returned.
                        m_picklists = new PnPPicklistCollection(this);

						//check if project is initialized
						CheckInitialized();
						PnPDatabase db = DataLinksManager.GetPnPDatabase();

						CheckProjectTable(db, PICKLISTTABLE);
						CheckProjectTable(db, PICKLISTVALUESTABLE);

						PnPTable tbPicklists = db.Tables[PICKLISTTABLE];

						bool hasIsReadOnlyColumn = false;
						// Older tables may lack the read-only column, so that column is requested
						// and read only when it exists.
						if (tbPicklists.Columns.Contains(PICKLIST_ISREADONLY_COLUMN))
						{
							hasIsReadOnlyColumn = true;
						}

						PnPTable tbPicklistValues = db.Tables[PICKLISTVALUESTABLE];
						AppStringTableReader stringManager = m_OwnerPlantProject.GetStringTableReader();
						
						PnPTableQuerySpecification specPicklistValues = new PnPTableQuerySpecification(PICKLISTVALUESTABLE, null);
						PnPTableQuerySpecification specPicklist = new PnPTableQuerySpecification(PICKLISTTABLE, null);

						StringCollection left = new StringCollection();
						left.Add(PICKLISTIDCOLUMN);
						StringCollection right = new StringCollection();
						right.Add(PnPDatabase.PnPID);

						// Left join from the picklist table to the value table, matching picklist
						// PnPID to the values' picklist-id column. A picklist with no values still
						// yields one row, with null value cells.
						PnPJoinQuerySpecification joinSpec = new PnPEqualJoinQuerySpecification(JoinType.LeftJoin, right, left, specPicklist, specPicklistValues);
						// The qualified name picks out the value row's own PnPID, which becomes
						// each item's RowId. The unqualified PnPID identifies the picklist.
						string rowId = string.Format("{0}.{1}", PICKLISTVALUESTABLE, PnPDatabase.PnPID);

						StringCollection resultColumns = new StringCollection();
						resultColumns.Add(PnPDatabase.PnPID);
						resultColumns.Add(PICKLISTIDCOLUMN);
						resultColumns.Add(PICKLISTNAMECOLUMN);
						resultColumns.Add(PICKLISTTYPECOLUMN);
						resultColumns.Add(PICKLISTDISPLAYNAMECOLUMN);

						if (hasIsReadOnlyColumn)
						{
							resultColumns.Add(PICKLIST_ISREADONLY_COLUMN);
						}

						resultColumns.Add(PICKLISTVALUECOLUMN);
						resultColumns.Add(PICKLISTVALUEDESCRIPTIONCOLUMN);
						resultColumns.Add(rowId);

                        // Sorting by picklist PnPID keeps all value rows of one picklist together,
                        // so the loop can build each picklist once and then append its values.
                        List<PnPSortItem> sortList = new List<PnPSortItem>() { new PnPSortItem(PnPDatabase.PnPID, ListSortDirection.Ascending) };
						PnPQueryDefinition queryDef = new PnPQueryDefinition(resultColumns, joinSpec, null, sortList);

						AppStringTableReader.StringTableType itemRegularPicklistStringTable = GetStringTableTypeForPickListName();
						AppStringTableReader.StringTableType itemRegularPicklistValueStringTable = GetStringTableTypeForPickLisValue();
						AppStringTableReader.StringTableType itemRegularPicklistDescriptionStringTable = GetStringTableTypeForPickListDescription();

						query = new PnPQuery(CacheDatabase, queryDef);
						results = query.Execute();

						PnPPicklist item = null;
						// item holds the picklist currently being filled. A new picklist is
						// created only when the row's picklist id differs from item.RowId.
						while (results.Next())
						{
							PnPRow oRow = results.CurrentRow;

							int rowid = -1 ;
							rowid = Convert.ToInt32(oRow[PnPDatabase.PnPID]);
							string name = string.Empty;
							string type = string.Empty;
							string text = string.Empty;

							if (item == null || item.RowId != rowid)
							{
								if (!oRow.IsNull(PICKLISTNAMECOLUMN))
									name = (string)oRow[PICKLISTNAMECOLUMN];

								// Picklists with an empty name are skipped. Their value rows are
								// also skipped, because each of those rows re-enters this branch
								// and stops here.
								if (string.IsNullOrEmpty(name))
									continue;

								string displayName = string.Empty;
								if (!oRow.IsNull(PICKLISTDISPLAYNAMECOLUMN))
									displayName = (string)oRow[PICKLISTDISPLAYNAMECOLUMN];

								// A null or empty type is treated as a regular picklist.
								type = PicklistRegular;
								if (!oRow.IsNull(PICKLISTTYPECOLUMN))
									type = (string)oRow[PICKLISTTYPECOLUMN];

								if (string.IsNullOrEmpty(type))
									type = PicklistRegular;

								//localise
								if (stringManager.FindLocalizedString(itemRegularPicklistStringTable, name, ref text))
									displayName = string.Copy(text);


								PicklistProvider picklistProvider = this.PicklistProvidersManager.Find(type);
								PnPPicklist picklist = null;
								// A type with no registered provider leaves picklist null, so it
								// and its values are skipped.
								if (picklistProvider != null)
								{
									bool readOnly = false;
									if (hasIsReadOnlyColumn && !oRow.IsNull(PICKLIST_ISREADONLY_COLUMN))
										readOnly = (bool)oRow[PICKLIST_ISREADONLY_COLUMN];

									picklist = picklistProvider.CreateInstance(type, name, displayName, readOnly, rowid);
								}

								// If the name is already in the collection, the later picklist is
								// dropped and item keeps pointing at the earlier one.
								if (picklist == null  || m_picklists.Contains(picklist.Name) )
									continue;
								

								this.m_picklists.Add(picklist, true);
								item = picklist;
							}

							name = item.Name;
							type = item.Type;

							string value = string.Empty;
							if (!oRow.IsNull(PICKLISTVALUECOLUMN))
								value = (string)oRow[PICKLISTVALUECOLUMN];

							// Left-join rows with no value add no item, so an empty picklist still
							// appears in the collection.
							if (!string.IsNullOrEmpty(value))
							{
								string description = string.Empty;
								if (!oRow.IsNull(PICKLISTVALUEDESCRIPTIONCOLUMN))
									description = (string)oRow[PICKLISTVALUEDESCRIPTIONCOLUMN];

								//localize
								if (stringManager.FindLocalizedString(itemRegularPicklistDescriptionStringTable, name, value, ref text))
									description = text;

								text = string.Empty;
								if (stringManager.FindLocalizedString(itemRegularPicklistValueStringTable, name, value, ref text))
									value = text;

								// Regular picklists store the value and its description directly.
								// Symbol picklists take their description slot from the class rule
								// instead.
								if (type == PicklistRegular) //regular picklists
								{
                                    PnPPicklistItem pitem = item.Add(value, description, true);
									pitem.RowId = Convert.ToInt32(oRow[rowId]);
								}
								else if (type == PicklistSymbol) //symbol picklists
								{
									string symbolName = string.Empty;
									PnPSwitch sw = null;
									try
									{
										// Reads the rule named after the picklist. Its switch case
										// for this value assigns a literal, and that literal is
										// the symbol name.
										sw = (PnPSwitch)((PnPClassRule)this.Rules[name]).Operator;
										if (sw != null) //make sure no crash
										{
											PnPCase symbolItem = sw.FindCase(value);
											if (symbolItem != null)
											{
												PnPAssignment assignment = (PnPAssignment)symbolItem.Action;
												PnPLiteral literal = (PnPLiteral)assignment.Source;
												symbolName = (string)literal.Value;
											}
										}
									}
									catch
									{ 
										// Any failed cast or lookup skips only this value, and
										// loading goes on with the next row.
										continue; 
									}

									PnPPicklistItem pitem = item.Add(value, symbolName, true);

									pitem.RowId = Convert.ToInt32(oRow[rowId]);
									
									//create PnPPicklistItem with name = value, value = symbol
									pitem.SetDescriptionLocal(description); //set description to this item
								}
							}
						}
					}
					catch (Exception ex)
					{
						ProjectErrorOccurredEventArgs e = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
						// Errors are reported through the project's error event rather than thrown
						// to the caller of the getter.
						this.FireErrorOccurred(e);
					}finally
					{ 
						// The query results are closed whether loading succeeds or fails.
						if (results != null) 
							results.Close(); 
					}
				}

				return m_picklists;
			}
		}
       
        #endregion
    }
}
