// The state behind a native DataLinksManager (AcPpDataLinksManagerImp holds a handle to it): the cache database with
// its system tables, the enlisted drawings, the link maps, the flags and the listeners that report operations.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.DataLinks
{
	internal class DataLinksState
	{
		internal const string DrawingsTable = "PnPDrawings", LinksTable = "PnPDataLinks";
		internal const string DwgNameColumn = "Dwg Name", GuidColumn = "PnPDrawingGuid", ParentColumn = "PnPParentGuid", TypeColumn = "PnPType";
		internal const string DwgType = "DWG";
		internal static readonly string[] SystemTables = { LinksTable, DrawingsTable, "PnPTagRegistries", "PnPTagEnlistedColumns", PnPRelationship.TableName };

		internal class Enlistment
		{
			public int DwgId;
			public bool ReadWrite;
		}

		internal DataLinksState(string name, PnPDatabase db)
		{
			Name = name;
			Db = db;
			EnableCaching = true;
		}

		internal string Name { get; private set; }
		internal PnPDatabase Db { get; private set; }
		internal bool Automanage { get; set; }
		internal bool EnableCaching { get; set; }
		internal DrawingBlobMergeConflictResolver ConflictResolver { get; set; }
		internal int OperationEventsSuspended { get; set; }
		internal int RowDeletingEventsSuspended { get; set; }

		internal readonly List<IntPtr> Listeners = new List<IntPtr>();
		internal readonly Dictionary<IntPtr, Enlistment> Enlisted = new Dictionary<IntPtr, Enlistment>();
		internal readonly HashSet<int> OutOfSync = new HashSet<int>();
		internal readonly Dictionary<int, List<PpObjectId>> RowLinks = new Dictionary<int, List<PpObjectId>>();
		internal readonly Dictionary<PpObjectId, int> ObjectLinks = new Dictionary<PpObjectId, int>();

		#region Schema
		static PnPTable MakeTable(PnPDatabase db, string name, params PnPColumn[] columns)
		{
			PnPTable table = db.Tables[name];
			if (table == null)
			{
				table = new PnPTable(name, db.Tables[PnPDatabase.PnPBase], false);
				db.Tables.Add(table);
			}
			foreach (PnPColumn c in columns)
				if (!table.AllColumns.Contains(c.Name))
					table.Columns.Add(c);
			return table;
		}

		/// <summary>Adds the system tables and columns the manager keeps its drawings, items and links in, where missing.</summary>
		internal void EnsureSchema()
		{
			MakeTable(Db, DrawingsTable,
				new PnPColumn(DwgNameColumn, typeof(string), 255), new PnPColumn(GuidColumn, typeof(string), 255),
				new PnPColumn(ParentColumn, typeof(string), 255), new PnPColumn(TypeColumn, typeof(string), 32),
				new PnPColumn("Title", typeof(string), 255), new PnPColumn("Path", typeof(string), 1024),
				new PnPColumn("PnPSaveTimestampGuid", typeof(string), 40), new PnPColumn("PnPGuid", typeof(string), 255),
				new PnPColumn("PnPRelativePath", typeof(string), 1024), new PnPColumn("PnPUnc", typeof(string), 1024));
			MakeTable(Db, LinksTable,
				new PnPColumn("RowId", typeof(int), -1), new PnPColumn("DwgId", typeof(int), -1), new PnPColumn("ObjectKey", typeof(long), -1));
			MakeTable(Db, "PnPTagRegistries", new PnPColumn("Name", typeof(string), 255));
			MakeTable(Db, "PnPTagEnlistedColumns", new PnPColumn("RegistryName", typeof(string), 255),
				new PnPColumn("TableName", typeof(string), 255), new PnPColumn("ColumnName", typeof(string), 255));
			Db.AcceptSchemaChanges();
			LoadLinks(-1);
		}
		#endregion

		#region Drawings and items
		/// <summary>The row of PnPDrawings (a drawing, folder or other item) with that id, or null.</summary>
		internal PnPRow DrawingRow(int id)
		{
			return Db.Tables[DrawingsTable].Rows.Find(id);
		}

		internal PnPRow ItemByGuid(string guid)
		{
			if (string.IsNullOrEmpty(guid)) return null;
			List<PnPRow> rows = Db.Tables[DrawingsTable].SelectWhere(PnPDatabase.ToSQLIdentifier(GuidColumn) + "=@p0", null, guid);
			return rows.Count == 0 ? null : rows[0];
		}

		/// <summary>The id of the drawing with that (fingerprint) GUID, -1 if none.</summary>
		internal int FindDrawing(string guid)
		{
			PnPRow row = ItemByGuid(guid);
			return row != null && (row[TypeColumn] as string) == DwgType ? row.RowId : -1;
		}

		internal List<PnPRow> Children(string parentGuid)
		{
			string col = PnPDatabase.ToSQLIdentifier(ParentColumn);
			if (string.IsNullOrEmpty(parentGuid))
				return Db.Tables[DrawingsTable].SelectWhere(col + " IS NULL OR " + col + "=''", null);
			return Db.Tables[DrawingsTable].SelectWhere(col + "=@p0", null, parentGuid);
		}

		internal PnPRow FindChild(string parentGuid, string name, string type)
		{
			foreach (PnPRow row in Children(parentGuid))
				if ((row[TypeColumn] as string) == type && string.Equals(row[DwgNameColumn] as string, name, StringComparison.OrdinalIgnoreCase))
					return row;
			return null;
		}

		/// <summary>
		/// Adds an item row under a parent item (none for the top level); -1 if the parent is unknown, -2 if the parent
		/// already holds an item of that type and name.
		/// </summary>
		internal int CreateItem(string type, string name, string parentGuid)
		{
			if (!string.IsNullOrEmpty(parentGuid) && ItemByGuid(parentGuid) == null)
				return -1;
			if (FindChild(parentGuid, name, type) != null)
				return -2;
			PnPTable table = Db.Tables[DrawingsTable];
			PnPRow row = table.NewRow();
			row[DwgNameColumn] = name;
			row[TypeColumn] = type;
			row[GuidColumn] = row["PnPGuid"] = Guid.NewGuid().ToString("B").ToUpperInvariant();
			row[ParentColumn] = string.IsNullOrEmpty(parentGuid) ? null : parentGuid;
			table.Rows.Add(row);
			return row.RowId;
		}

		/// <summary>Adds the drawing's row (keyed by its fingerprint GUID) unless it is there, and enlists the drawing.</summary>
		internal int AddDrawing(Database db, string fileName, bool bReadWrite)
		{
			int dwgId = FindDrawing(db.FingerprintGuid);
			if (dwgId <= 0)
			{
				string file = fileName ?? db.Filename;
				PnPTable table = Db.Tables[DrawingsTable];
				PnPRow row = table.NewRow();
				row[DwgNameColumn] = file == null ? null : Path.GetFileName(file);
				row["Path"] = file;
				row[TypeColumn] = DwgType;
				row[GuidColumn] = row["PnPGuid"] = db.FingerprintGuid;
				table.Rows.Add(row);
				dwgId = row.RowId;
				RaiseDrawing(DrawingAction.Added, dwgId);
			}
			Enlist(db, dwgId, fileName, bReadWrite);
			return dwgId;
		}

		internal void Enlist(Database db, int dwgId, string fileName, bool bReadWrite)
		{
			Enlisted[db.UnmanagedObject] = new Enlistment { DwgId = dwgId, ReadWrite = bReadWrite };
			db.BeginSave -= OnBeginSave;
			db.BeginSave += OnBeginSave;
			if (fileName != null)
				DrawingRow(dwgId)["Path"] = fileName;
			RaiseDrawing(DrawingAction.Enlisted, dwgId);
		}

		/// <summary>The host saves a drawing: an enlisted read-write one gets its data copy written into it.</summary>
		void OnBeginSave(object sender, DatabaseIOEventArgs e)
		{
			Database db = (Database)sender;
			Enlistment en;
			if (Db.IsOpen && Enlisted.TryGetValue(db.UnmanagedObject, out en) && en.ReadWrite)
				DataLinksManager.DrawingSaving(this, db, en.DwgId);
		}

		internal bool IsEnlisted(int dwgId)
		{
			foreach (Enlistment e in Enlisted.Values)
				if (e.DwgId == dwgId) return true;
			return false;
		}

		/// <summary>Removes the drawing's row, its links and the rows linked only in it (pending), and stops tracking it.</summary>
		internal void RemoveDrawing(int dwgId)
		{
			PnPRow row = DrawingRow(dwgId);
			if (row == null || (row[TypeColumn] as string) != DwgType)
				throw new DLException(DLStatus.InvalidDrawing);
			foreach (KeyValuePair<PpObjectId, int> l in new List<KeyValuePair<PpObjectId, int>>(ObjectLinks))
				if (l.Key.DwgId == dwgId)
				{
					RemoveLink(l.Key);
					PnPRow linked = Db.GetRow(l.Value);
					if (linked != null && !RowLinks.ContainsKey(l.Value))
						linked.Delete();
				}
			foreach (KeyValuePair<IntPtr, Enlistment> e in new List<KeyValuePair<IntPtr, Enlistment>>(Enlisted))
				if (e.Value.DwgId == dwgId)
					Enlisted.Remove(e.Key);
			OutOfSync.Remove(dwgId);
			row.Delete();
			RaiseDrawing(DrawingAction.Removed, dwgId);
		}

		/// <summary>The drawing's row, its link rows and the rows linked in it (deleted ones too).</summary>
		internal PnPRowIdArray DrawingRowIds(int dwgId)
		{
			PnPRowIdArray ids = new PnPRowIdArray();
			ids.AddLast(dwgId);
			foreach (object[] r in Db.Query("SELECT PnPID, RowId FROM [PnPDataLinks] WHERE DwgId=@p0", dwgId))
			{
				ids.AddLast(Convert.ToInt32(r[0]));
				if (!ids.Contains(Convert.ToInt32(r[1])))
					ids.AddLast(Convert.ToInt32(r[1]));
			}
			return ids;
		}
		#endregion

		#region Links
		/// <summary>Reads the link map again from the links table: for one drawing, or all (-1).</summary>
		internal void LoadLinks(int dwgId)
		{
			foreach (KeyValuePair<PpObjectId, int> l in new List<KeyValuePair<PpObjectId, int>>(ObjectLinks))
				if (dwgId < 0 || l.Key.DwgId == dwgId)
					Unmap(l.Key);
			PnPTable table = Db.Tables[LinksTable];
			foreach (PnPRow row in dwgId < 0 ? table.SelectWhere(null, null) : table.SelectWhere("DwgId=@p0", null, dwgId))
				Map(new PpObjectId(Convert.ToInt32(row["DwgId"]), Convert.ToInt64(row["ObjectKey"])), Convert.ToInt32(row["RowId"]));
		}

		void Map(PpObjectId oid, int rowId)
		{
			ObjectLinks[oid] = rowId;
			List<PpObjectId> oids;
			if (!RowLinks.TryGetValue(rowId, out oids))
				RowLinks[rowId] = oids = new List<PpObjectId>();
			oids.Add(oid);
		}

		void Unmap(PpObjectId oid)
		{
			int rowId;
			if (!ObjectLinks.TryGetValue(oid, out rowId)) return;
			ObjectLinks.Remove(oid);
			RowLinks[rowId].Remove(oid);
			if (RowLinks[rowId].Count == 0)
				RowLinks.Remove(rowId);
		}

		internal void AddLink(int rowId, PpObjectId oid)
		{
			PnPTable table = Db.Tables[LinksTable];
			PnPRow link = table.NewRow();
			link["RowId"] = rowId;
			link["DwgId"] = oid.DwgId;
			link["ObjectKey"] = oid.ObjectKey;
			table.Rows.Add(link);
			Map(oid, rowId);
		}

		internal void RemoveLink(PpObjectId oid)
		{
			foreach (PnPRow link in Db.Tables[LinksTable].SelectWhere("DwgId=@p0 AND ObjectKey=@p1", null, oid.DwgId, oid.ObjectKey))
				link.Delete();
			Unmap(oid);
		}

		internal List<PpObjectId> ObjectsOf(int rowId)
		{
			List<PpObjectId> oids;
			return RowLinks.TryGetValue(rowId, out oids) ? new List<PpObjectId>(oids) : new List<PpObjectId>();
		}
		#endregion

		#region Values as text
		/// <summary>Sets columns from text (empty text clears a non-text column); names the class does not have are passed over.</summary>
		internal void SetValues(PnPRow row, StringCollection names, StringCollection values)
		{
			if (names == null) return;
			for (int i = 0; i < names.Count; i++)
			{
				PnPColumn col = row.Table.AllColumns[names[i]];
				if (col != null && !col.IsSystem)
					row[col.Name] = values[i];
			}
		}

		static string ToText(object v)
		{
			if (v == null) return null;
			if (v is DBNull) return "";
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The values of the named columns (all but the system ones when names is null) as text, of the current or the
		/// accepted version; null for a name the class does not have.
		/// </summary>
		internal static void GetValues(PnPRow row, StringCollection names, bool bCurrentVersion, out StringCollection outNames, out StringCollection values)
		{
			outNames = new StringCollection();
			values = new StringCollection();
			if (names == null)
			{
				names = new StringCollection();
				foreach (PnPColumn c in row.Table.AllColumns)
					if (!c.IsSystem)
						names.Add(c.Name);
			}
			foreach (string name in names)
			{
				outNames.Add(name);
				values.Add(ToText(bCurrentVersion ? row[name] : row.GetAcceptedValue(name)));
			}
		}
		#endregion

		#region Events
		/// <summary>The managers whose listeners are attached to this state.</summary>
		internal unsafe List<DataLinksManager> Managers()
		{
			List<DataLinksManager> managers = new List<DataLinksManager>();
			foreach (IntPtr p in Listeners.ToArray())
			{
				DataLinksManager mgr = GCHandle.FromIntPtr(((DataLinksOpetationListener*)p.ToPointer())->m_manager).Target as DataLinksManager;
				if (mgr != null) managers.Add(mgr);
			}
			return managers;
		}

		internal void RaiseOperation(DataLinkAction action, int rowId, PpCommonRelationship rel)
		{
			if (OperationEventsSuspended > 0 || (action == DataLinkAction.RowDeleting && RowDeletingEventsSuspended > 0))
				return;
			foreach (DataLinksManager mgr in Managers())
				mgr.OnDataLinkOperationOccurred(new DataLinkEventArgs(action, rowId, rel));
		}

		internal void RaiseDrawing(DrawingAction action, int dwgId)
		{
			foreach (DataLinksManager mgr in Managers())
				mgr.OnDrawingEventOccurred(new DrawingEventArgs(action, dwgId));
		}
		#endregion

		#region Relationships
		/// <summary>The row's relationships of that type, with the row in role1 and the other end in role2 (null: any).</summary>
		internal List<PnPRelationship> Related(int rowId, string type, string role1, string role2)
		{
			List<PnPRelationship> rels = new List<PnPRelationship>();
			foreach (PnPRelationship rel in Db.SelectRowRelationships(rowId))
			{
				bool first = rel.RowId1 == rowId;
				if ((type == null || rel.RelationshipType == type)
					&& (role1 == null || (first ? rel.Role1 : rel.Role2) == role1)
					&& (role2 == null || (first ? rel.Role2 : rel.Role1) == role2))
					rels.Add(rel);
			}
			return rels;
		}
		#endregion

		#region Drawing blobs
		internal const string BlobKey = "PnPDataLinksBlob", TimestampKey = "PnPSaveTimestampGuid", TimestampColumn = "PnPSaveTimestampGuid";

		internal static byte[] ReadRecord(Database db, string key)
		{
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
				return nod.Contains(key) ? ((Xrecord)tr.GetObject(nod.GetAt(key), OpenMode.ForRead)).Data : null;
			}
		}

		static void WriteRecord(Database db, string key, byte[] data)
		{
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
				if (nod.Contains(key))
					((Xrecord)tr.GetObject(nod.GetAt(key), OpenMode.ForWrite)).Data = data;
				else
					nod.SetAt(key, new Xrecord { Data = data });
				tr.Commit();
			}
		}

		internal static byte[] ReadBlob(Database db) { return ReadRecord(db, BlobKey); }

		/// <summary>The drawing's data copy as an in-memory database, or null.</summary>
		internal static PnPDatabase OpenBlob(Database db)
		{
			byte[] blob = ReadBlob(db);
			return blob == null ? null : PnPDatabase.Open(db.Filename, new MemoryStream(blob));
		}

		/// <summary>
		/// Writes the drawing's rows (its own, its links, the rows linked in it and their relationships among them) into
		/// the drawing, under a new save timestamp that the drawing's row in the cache gets too.
		/// </summary>
		internal void WriteBlob(Database db, int dwgId)
		{
			string stamp = Guid.NewGuid().ToString("B").ToUpperInvariant();
			PnPRow dwgRow = DrawingRow(dwgId);
			dwgRow[TimestampColumn] = stamp;
			PnPRowIdArray one = new PnPRowIdArray();
			one.AddLast(dwgId);
			Db.AcceptChanges(one);
			PnPRowIdArray ids = DrawingRowIds(dwgId);
			foreach (int id in new List<int>(ids))
				foreach (PnPRelationship rel in Db.SelectRowRelationships(id))
					if (ids.Contains(rel.RowId1) && ids.Contains(rel.RowId2) && !ids.Contains(rel.RelationshipId))
						ids.AddLast(rel.RelationshipId);
			using (MemoryStream xml = new MemoryStream())
			{
				Db.WriteXml(ids, xml);
				WriteRecord(db, BlobKey, xml.ToArray());
			}
			WriteRecord(db, TimestampKey, System.Text.Encoding.UTF8.GetBytes(stamp));
		}

		/// <summary>
		/// Merges the drawing's data copy into the cache, unless the drawing has not been saved since the cache took its
		/// data (the same save timestamp); true if rows changed.
		/// </summary>
		internal bool MergeBlob(Database db, int dwgId, bool bAsNew, ref PnPSyncConflicts conflicts)
		{
			if (conflicts == null) conflicts = new PnPSyncConflicts();
			byte[] stamp = ReadRecord(db, TimestampKey);
			if (stamp != null && System.Text.Encoding.UTF8.GetString(stamp) == DrawingRow(dwgId)[TimestampColumn] as string)
				return false;
			using (PnPDatabase copy = OpenBlob(db))
				return copy != null && MergeRows(copy, dwgId, bAsNew, ref conflicts);
		}

		/// <summary>
		/// Merges the rows of a drawing's data copy into the cache, for the drawing dwgId: data rows, then links and
		/// relationships. With bAsNew the rows are added under new ids. A row changed here and pending, whose values
		/// differ, is a conflict: the resolver (if any) decides, else the cache keeps its values. Raises BlobMerging.
		/// </summary>
		internal bool MergeRows(PnPDatabase copy, int dwgId, bool bAsNew, ref PnPSyncConflicts conflicts)
		{
			if (conflicts == null) conflicts = new PnPSyncConflicts();
			int before = conflicts.Count;
			bool changed = false;
			Dictionary<int, int> ids = new Dictionary<int, int>();
			List<PnPRow> links = new List<PnPRow>(), rels = new List<PnPRow>();
			foreach (object[] r in copy.Query("SELECT PnPID, [PnP$Class] FROM [PnP$Rows] ORDER BY PnPID"))
			{
				PnPRow src = copy.GetRow(Convert.ToInt32(r[0]));
				string cls = (string)r[1];
				if (src == null || PnPDatabase.CompareIdentifiers(cls, DrawingsTable) == 0) continue;
				if (PnPDatabase.CompareIdentifiers(cls, LinksTable) == 0) { links.Add(src); continue; }
				if (PnPDatabase.CompareIdentifiers(cls, PnPRelationship.TableName) == 0) { rels.Add(src); continue; }
				PnPTable table = Db.Tables[cls];
				if (table == null)
				{
					conflicts.Add(new PnPSyncConflict(PnPSyncConflict.SYNC_ERROR, src.RowId, new DLException(DLStatus.InvalidClassName)));
					continue;
				}
				PnPRow dst = bAsNew ? null : Db.GetRow(src.RowId);
				if (dst == null)
				{
					if (!bAsNew && Db.GetRowState(src.RowId) >= 0)
					{
						conflicts.Add(new PnPSyncConflict(PnPSyncConflict.SYNC_ERROR, src.RowId, new DLException(DLStatus.InvalidRowId)));
						continue;
					}
					dst = table.NewRow();
					CopyValues(src, dst);
					table.Rows.Insert(dst, bAsNew ? 0 : src.RowId);
					CheckMergedTags(dst, conflicts);
					changed = true;
				}
				else if (!SameValues(src, dst))
				{
					if (Db.GetRowState(dst.RowId) != PnPDatabase.Unchanged)
					{
						PnPSyncConflict conflict = new PnPSyncConflict(PnPSyncConflict.SYNC_ROW_CHANGED_ON_BOTH_SIDES, dst.RowId, null);
						conflicts.Add(conflict);
						if (ConflictResolver == null || !ConflictResolver.TakeDrawingValues(conflict))
						{
							ids[src.RowId] = dst.RowId;
							continue;
						}
					}
					CopyValues(src, dst);
					CheckMergedTags(dst, conflicts);
					changed = true;
				}
				ids[src.RowId] = dst.RowId;
			}
			foreach (PnPRow link in links)
			{
				int rowId;
				PpObjectId oid = new PpObjectId(dwgId, Convert.ToInt64(link["ObjectKey"]));
				if (ids.TryGetValue(Convert.ToInt32(link["RowId"]), out rowId) && !ObjectLinks.ContainsKey(oid))
				{
					AddLink(rowId, oid);
					changed = true;
				}
			}
			foreach (PnPRow rel in rels)
			{
				int id1, id2;
				if (ids.TryGetValue(Convert.ToInt32(rel["RowId1"]), out id1) && ids.TryGetValue(Convert.ToInt32(rel["RowId2"]), out id2)
					&& (bAsNew || Db.GetRow(rel.RowId) == null))
				{
					PnPRelationship.Create(Db, rel["RelationshipType"] as string, rel["Role1"] as string, id1, rel["Role2"] as string, id2);
					changed = true;
				}
			}
			if (conflicts.Count > before)
				foreach (DataLinksManager mgr in Managers())
					mgr.OnBlobMerging(new DrawingBlobMergeEventArgs(dwgId, conflicts));
			return changed;
		}

		/// <summary>
		/// A merged row whose tag another row of a tag registry holds gets the tag with a "?" suffix, and a
		/// DLM_DUPLICATED_TAG conflict keeps the tag it came with, so that the project may give it that tag instead.
		/// </summary>
		void CheckMergedTags(PnPRow dst, PnPSyncConflicts conflicts)
		{
			List<DataLinksManager> managers = Managers();
			if (managers.Count == 0) return;
			DataLinksManager mgr = managers[0];
			foreach (string registry in mgr.TagRegistryNames)
				foreach (KeyValuePair<string, string> e in mgr.GetTagEnlistedColumns(registry))
				{
					string tag = dst.Table.IsKindOf(e.Key) ? dst[e.Value] as string : null;
					if (string.IsNullOrEmpty(tag) || mgr.GetCandidateTag(registry, e.Key, e.Value, dst.RowId, tag) == tag) continue;
					dst[e.Value] = tag + "?";
					conflicts.Add(new PnPSyncConflict(DataLinksManager.DLM_DUPLICATED_TAG, new TagConflictData(dst.Table.Name, tag, dst.RowId), null));
				}
		}

		static void CopyValues(PnPRow src, PnPRow dst)
		{
			foreach (PnPColumn c in src.Table.AllColumns)
				if (!c.IsSystem && dst.Table.AllColumns.Contains(c.Name))
					dst[c.Name] = src[c.Name];
		}

		static bool SameValues(PnPRow src, PnPRow dst)
		{
			foreach (PnPColumn c in src.Table.AllColumns)
				if (!c.IsSystem && dst.Table.AllColumns.Contains(c.Name) && !Equals(src[c.Name], dst[c.Name]))
					return false;
			return true;
		}

		/// <summary>Updates a drawing: in memory if it is open (enlisted), else in its file, which is saved.</summary>
		internal void UpdateDrawingFile(int dwgId, string path, ref PnPSyncConflicts conflicts)
		{
			foreach (KeyValuePair<IntPtr, Enlistment> e in Enlisted)
				if (e.Value.DwgId == dwgId)
				{
					Database open = (Database)Autodesk.AutoCAD.Runtime.DisposableWrapper.Create(typeof(Database), e.Key, false);
					MergeBlob(open, dwgId, false, ref conflicts);
					WriteBlob(open, dwgId);
					return;
				}
			using (Database db = new Database(false, true))
			{
				db.ReadDwgFile(path, FileShare.ReadWrite, true, null);
				MergeBlob(db, dwgId, false, ref conflicts);
				WriteBlob(db, dwgId);
				db.SaveAs(path, DwgVersion.Current);
			}
		}
		#endregion

		internal void RaiseError(string message, Exception e)
		{
			foreach (DataLinksManager mgr in Managers())
				mgr.OnErrorOccurred(new ErrorOccurredEventArgs(message, e));
		}
	}
}
