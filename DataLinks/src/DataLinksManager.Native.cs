// The native half of DataLinksManager, written in C#: the unmanaged structs the wrapper holds (each keeps a handle to
// a managed object with the state), the mgd_* functions it calls, and the members the wrapper names but does not hold.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.DataLinks
{
	/// <summary>The native manager's implementation: a handle to the DataLinksState that keeps its state.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct AcPpDataLinksManagerImp
	{
		internal IntPtr m_state;
	}

	/// <summary>The native manager: it begins with its implementation.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct AcPpDataLinksManager
	{
		internal AcPpDataLinksManagerImp m_imp;

		public unsafe AcPpDataLinksManagerImp* Imp()
		{
			fixed (AcPpDataLinksManagerImp* p = &m_imp)
				return p;
		}
	}

	/// <summary>A native listener of a manager's operations: a handle to the DataLinksManager it reports to.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DataLinksOpetationListener
	{
		internal IntPtr m_manager;
	}

	public partial class DataLinksManager
	{
		const string DrawingsTable = DataLinksState.DrawingsTable, FolderType = "FOLDER";
		const string GuidColumn = DataLinksState.GuidColumn, ParentColumn = DataLinksState.ParentColumn, TypeColumn = DataLinksState.TypeColumn;

		static unsafe AcDbDatabase* s_forceSaveComplete;

		#region Life cycle
		/// <summary>Creates the manager of a new cache file (an existing file is replaced).</summary>
		public static DataLinksManager Create(string dcf, PnPDatabaseLink link)
		{
			if (File.Exists(dcf))
				File.Delete(dcf);
			return NewManager(dcf, PnPDatabase.Create(dcf), true);
		}

		/// <summary>Opens the manager of an existing cache file; the credentials are for server databases only.</summary>
		public static DataLinksManager GetManager(string dcf, string user, string pwd)
		{
			if (!File.Exists(dcf))
				throw new DLException(DLStatus.FileNotFound);
			return NewManager(dcf, PnPDatabase.Open(dcf), true);
		}

		/// <summary>Opens a manager on an in-memory database read from the XML stream of a packed cache.</summary>
		public static DataLinksManager GetManager(string dcf, Stream stream)
		{
			return NewManager(dcf, PnPDatabase.Open(dcf, stream), false);
		}

		static unsafe DataLinksManager NewManager(string name, PnPDatabase db, bool bEnlisted)
		{
			DataLinksState state = new DataLinksState(name, db);
			state.EnsureSchema();
			AcPpDataLinksManager* p = (AcPpDataLinksManager*)Marshal.AllocHGlobal(sizeof(AcPpDataLinksManager));
			p->m_imp.m_state = GCHandle.ToIntPtr(GCHandle.Alloc(state));
			return new DataLinksManager(new IntPtr(p), bEnlisted);
		}

		/// <summary>Closes the cache database and releases the manager.</summary>
		public void Close()
		{
			Recycle();
		}

		unsafe void addUnmanagedListener()
		{
			m_listener = (DataLinksOpetationListener*)Marshal.AllocHGlobal(sizeof(DataLinksOpetationListener));
			m_listener->m_manager = GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak));
			State(m_imp).Listeners.Add(new IntPtr(m_listener));
		}

		/// <summary>Detaches the listener and releases the native manager (closing its database).</summary>
		unsafe void Recycle()
		{
			AcPpDataLinksManagerImp* imp = m_imp;
			if (imp == null)
				return;
			DataLinksState state = State(imp);
			if (m_listener != null)
			{
				state.Listeners.Remove(new IntPtr(m_listener));
				GCHandle.FromIntPtr(m_listener->m_manager).Free();
				Marshal.FreeHGlobal(new IntPtr(m_listener));
				m_listener = null;
			}
			m_imp = null;
			state.Db.Close();
			GCHandle.FromIntPtr(imp->m_state).Free();
			// The implementation is the first member of the native manager, so this is the block NewManager allocated.
			Marshal.FreeHGlobal(new IntPtr(imp));
		}

		public unsafe PnPDatabase GetPnPDatabase()
		{
			return State(CheckDisposed()).Db;
		}

		static string CtoNString(string s) { return s; }

		public static bool IsSystemTable(string name)
		{
			foreach (string t in DataLinksState.SystemTables)
				if (PnPDatabase.CompareIdentifiers(t, name) == 0)
					return true;
			return false;
		}
		#endregion

		#region Members the wrapper names
		/// <summary>The id of an object of an added drawing: the drawing's row id and the object's handle, kept with the drawing.</summary>
		unsafe PpObjectId MakeAcPpObjectId(ObjectId oid)
		{
			Database db;
			using (Transaction tr = new OpenCloseTransaction())
				db = tr.GetObject(oid, OpenMode.ForRead).Database;
			int dwgId = GetDrawingId(db);
			if (dwgId <= 0)
				DLException.ThrowError(DLStatus.InvalidDrawing);
			return new PpObjectId(dwgId, oid.Handle.Value);
		}

		/// <summary>The open (enlisted) drawing with that id, or null.</summary>
		public unsafe Database GetDrawing(int dwgId)
		{
			List<Database> dbs = GetDrawings(dwgId);
			return dbs.Count == 0 ? null : dbs[0];
		}

		/// <summary>Every open (enlisted) drawing with that id.</summary>
		public unsafe List<Database> GetDrawings(int dwgId)
		{
			List<Database> dbs = new List<Database>();
			foreach (KeyValuePair<IntPtr, DataLinksState.Enlistment> e in State(CheckDisposed()).Enlisted)
				if (e.Value.DwgId == dwgId)
				{
					Database db = (Database)DisposableWrapper.Create(typeof(Database), e.Key, false);
					if (db != null) dbs.Add(db);
				}
			return dbs;
		}

		/// <summary>Tracks an open drawing that was added before; a null file name keeps the recorded one.</summary>
		unsafe public void EnlistDrawing(Database db, String fileName, bool bReadWrite)
		{
			if (db == null)
				DLException.ThrowError(DLStatus.NullPointer);
			DataLinksState state = State(CheckDisposed());
			int dwgId = state.FindDrawing(db.FingerprintGuid);
			if (dwgId <= 0)
				DLException.ThrowError(DLStatus.InvalidDrawing);
			state.Enlist(db, dwgId, fileName, bReadWrite);
		}

		/// <summary>
		/// Adds a drawing (a row of PnPDrawings keyed by its fingerprint GUID) and enlists it. A drawing added before is
		/// enlisted again. Rows in the drawing's data copy are merged in: as new rows with bMergeBlobAsNew, when the
		/// drawing is new to the cache (a drawing added before merges onto its own rows).
		/// </summary>
		unsafe public void AddDrawing(Database db, String fileName, bool bReadWrite, bool bMergeBlobAsNew, ref PnPSyncConflicts conflicts)
		{
			if (db == null)
				DLException.ThrowError(DLStatus.NullPointer);
			DataLinksState state = State(CheckDisposed());
			bool known = state.FindDrawing(db.FingerprintGuid) > 0;
			int dwgId = state.AddDrawing(db, fileName, bReadWrite);
			if (state.MergeBlob(db, dwgId, bMergeBlobAsNew && !known, ref conflicts))
				s_forceSaveComplete = (AcDbDatabase*)db.UnmanagedObject.ToPointer();
		}

		public void RemoveDrawing(string dwgGuid)
		{
			RemoveDrawing(GetDrawingId(dwgGuid));
		}

		/// <summary>The row id of the drawing with that GUID, -1 if none.</summary>
		public unsafe int GetDrawingId(string dwgGuid)
		{
			return State(CheckDisposed()).FindDrawing(dwgGuid);
		}

		public unsafe string GetDrawingGuid(int dwgId)
		{
			PnPRow row = State(CheckDisposed()).DrawingRow(dwgId);
			return row == null ? null : row[GuidColumn] as string;
		}

		public unsafe void SetDrawingProperties(int dwgId, StringCollection names, StringCollection values)
		{
			DataLinksState state = State(CheckDisposed());
			PnPRow row = state.DrawingRow(dwgId);
			if (row == null)
				DLException.ThrowError(DLStatus.InvalidDrawing);
			state.SetValues(row, names, values);
		}

		/// <summary>Ids of the rows linked to objects of the drawing.</summary>
		public unsafe PnPRowIdArray SelectAcPpRowIds(int dwgId)
		{
			return SelectAcPpRowIds(dwgId, null);
		}

		/// <summary>Ids of the rows of a class (or a derived one) linked to objects of the drawing.</summary>
		public unsafe PnPRowIdArray SelectAcPpRowIds(int dwgId, string className)
		{
			DataLinksState state = State(CheckDisposed());
			PnPRowIdArray ids = new PnPRowIdArray();
			foreach (KeyValuePair<int, List<PpObjectId>> e in state.RowLinks)
			{
				if (ids.Contains(e.Key) || !e.Value.Exists(o => o.DwgId == dwgId)) continue;
				PnPRow row = state.Db.GetRow(e.Key);
				if (row != null && (className == null || row.Table.IsKindOf(className)))
					ids.AddLast(e.Key);
			}
			return ids;
		}

		/// <summary>The objects linked to the given rows.</summary>
		public unsafe PpObjectIdArray SelectAcPpObjectIds(PnPRowIdArray rowIds)
		{
			DataLinksState state = State(CheckDisposed());
			PpObjectIdArray oids = new PpObjectIdArray();
			foreach (int id in rowIds)
				foreach (PpObjectId oid in state.ObjectsOf(id))
					oids.Add(oid);
			return oids;
		}
		#endregion

		#region Native helpers
		static unsafe DataLinksState State(AcPpDataLinksManagerImp* m)
		{
			return (DataLinksState)GCHandle.FromIntPtr(m->m_state).Target;
		}

		static unsafe Database Drawing(AcDbDatabase* p)
		{
			return (Database)DisposableWrapper.Create(typeof(Database), new IntPtr(p), false);
		}

		/// <summary>Runs a job, turning a data-layer failure into the status it stands for.</summary>
		static DLStatus Run(Func<DLStatus> job)
		{
			try
			{
				return job();
			}
			catch (DLException e)
			{
				return e.ErrorCode;
			}
		}
		#endregion

		#region mgd_ database level
		static unsafe DLStatus mgd_Upgrade(AcPpDataLinksManagerImp* m)
		{
			State(m).EnsureSchema();
			return DLStatus.Ok;
		}

		static unsafe string mgd_GetName(AcPpDataLinksManagerImp* m) { return State(m).Name; }
		static unsafe bool mgd_GetAutomanageFlag(AcPpDataLinksManagerImp* m) { return State(m).Automanage; }
		static unsafe void mgd_SetAutomanageFlag(AcPpDataLinksManagerImp* m, bool value) { State(m).Automanage = value; }
		static unsafe bool mgd_GetEnableCaching(AcPpDataLinksManagerImp* m) { return State(m).EnableCaching; }
		static unsafe void mgd_SetEnableCaching(AcPpDataLinksManagerImp* m, bool value) { State(m).EnableCaching = value; }
		static unsafe AcDbDatabase* mgd_GetDatabaseToForceSaveComplete() { return s_forceSaveComplete; }

		/// <summary>Names the drawing whose next save writes its complete data copy (null for none).</summary>
		unsafe static public void SetDatabaseToForceSaveComplete(Database db)
		{
			s_forceSaveComplete = db == null ? null : (AcDbDatabase*)db.UnmanagedObject.ToPointer();
		}

		static unsafe DrawingBlobMergeConflictResolver mgd_GetConflictResolver(AcPpDataLinksManagerImp* m) { return State(m).ConflictResolver; }
		static unsafe void mgd_SetConflictResolver(AcPpDataLinksManagerImp* m, DrawingBlobMergeConflictResolver resolver) { State(m).ConflictResolver = resolver; }
		#endregion

		#region mgd_ drawings
		static unsafe DLStatus mgd_AddDrawing(AcPpDataLinksManagerImp* m, AcDbDatabase* p, string fileName, bool bReadWrite)
		{
			return Run(() => { State(m).AddDrawing(Drawing(p), fileName, bReadWrite); return DLStatus.Ok; });
		}

		static unsafe DLStatus mgd_UnenlistDrawing(AcPpDataLinksManagerImp* m, AcDbDatabase* p)
		{
			DataLinksState state = State(m);
			DataLinksState.Enlistment e;
			// A drawing that is not tracked is left as it is.
			if (!state.Enlisted.TryGetValue(new IntPtr(p), out e))
				return DLStatus.Ok;
			state.Enlisted.Remove(new IntPtr(p));
			state.RaiseDrawing(DrawingAction.Unenlisted, e.DwgId);
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_RemoveDrawing(AcPpDataLinksManagerImp* m, int dwgId)
		{
			return Run(() => { State(m).RemoveDrawing(dwgId); return DLStatus.Ok; });
		}

		static unsafe DLStatus mgd_RemoveDrawing(AcPpDataLinksManagerImp* m, AcDbDatabase* p)
		{
			return mgd_RemoveDrawing(m, mgd_GetDrawingId(m, p));
		}

		static unsafe bool mgd_IsEnlistedAsReadWrite(AcPpDataLinksManagerImp* m, AcDbDatabase* p)
		{
			DataLinksState.Enlistment e;
			return State(m).Enlisted.TryGetValue(new IntPtr(p), out e) && e.ReadWrite;
		}

		/// <summary>The enlisted drawing's id, else the id of the added drawing with its fingerprint; -1 if none.</summary>
		static unsafe int mgd_GetDrawingId(AcPpDataLinksManagerImp* m, AcDbDatabase* p)
		{
			DataLinksState state = State(m);
			DataLinksState.Enlistment e;
			if (state.Enlisted.TryGetValue(new IntPtr(p), out e))
				return e.DwgId;
			Database db = Drawing(p);
			return db == null ? -1 : state.FindDrawing(db.FingerprintGuid);
		}

		static unsafe bool mgd_GetDrawingOutOfSyncStatus(AcPpDataLinksManagerImp* m, int dwgId)
		{
			return State(m).OutOfSync.Contains(dwgId);
		}

		static unsafe void mgd_SetDrawingOutOfSyncStatus(AcPpDataLinksManagerImp* m, int dwgId, bool status)
		{
			HashSet<int> set = State(m).OutOfSync;
			if (status) set.Add(dwgId); else set.Remove(dwgId);
		}

		static unsafe PnPRowIdArray mgd_GetDrawingIdsOutOfSync(AcPpDataLinksManagerImp* m)
		{
			PnPRowIdArray ids = new PnPRowIdArray();
			foreach (int id in State(m).OutOfSync)
				ids.AddLast(id);
			return ids;
		}

		/// <summary>The drawing row's columns (but the system ones) and their values as text.</summary>
		static unsafe DLStatus mgd_GetDrawingProperties(AcPpDataLinksManagerImp* m, int dwgId, ref StringCollection names, ref StringCollection values)
		{
			PnPRow row = State(m).DrawingRow(dwgId);
			if (row == null)
				return DLStatus.InvalidDrawing;
			DataLinksState.GetValues(row, null, true, out names, out values);
			return DLStatus.Ok;
		}

		static unsafe string mgd_GetTitleFromDrawing(AcDbDatabase* p)
		{
			Database db = Drawing(p);
			return db == null || db.Filename == null ? null : Path.GetFileNameWithoutExtension(db.Filename);
		}
		#endregion

		#region mgd_ items and folders
		static unsafe int mgd_CreateFolder(AcPpDataLinksManagerImp* m, string parentFolderId, string name)
		{
			return State(m).CreateItem(FolderType, name, parentFolderId);
		}

		static unsafe int mgd_CreateItem(AcPpDataLinksManagerImp* m, string itemType, string itemName)
		{
			return State(m).CreateItem(itemType, itemName, null);
		}

		static unsafe DLStatus mgd_RemoveItem(AcPpDataLinksManagerImp* m, string guid)
		{
			return mgd_RemoveItem(m, mgd_GetItemId(m, guid));
		}

		/// <summary>Removes an item and what lies under it (a drawing under it is removed as a drawing is).</summary>
		static unsafe DLStatus mgd_RemoveItem(AcPpDataLinksManagerImp* m, int id)
		{
			DataLinksState state = State(m);
			PnPRow row = state.DrawingRow(id);
			if (row == null)
				return DLStatus.InvalidItem;
			foreach (PnPRow child in state.Children(row[GuidColumn] as string))
				if ((child[TypeColumn] as string) == DataLinksState.DwgType)
					state.RemoveDrawing(child.RowId);
				else
					mgd_RemoveItem(m, child.RowId);
			row.Delete();
			return DLStatus.Ok;
		}

		/// <summary>A folder by its GUID or by its path of folder names ("A\B"); 0 when unknown.</summary>
		static unsafe int mgd_GetFolderId(AcPpDataLinksManagerImp* m, string guidOrPath)
		{
			DataLinksState state = State(m);
			PnPRow row = state.ItemByGuid(guidOrPath);
			if (row != null)
				return (row[TypeColumn] as string) == FolderType ? row.RowId : 0;
			string parent = null;
			int id = 0;
			foreach (string name in guidOrPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				row = state.FindChild(parent, name, FolderType);
				if (row == null) return 0;
				parent = row[GuidColumn] as string;
				id = row.RowId;
			}
			return id;
		}

		static unsafe int mgd_GetItemId(AcPpDataLinksManagerImp* m, string guid)
		{
			PnPRow row = State(m).ItemByGuid(guid);
			return row == null ? -1 : row.RowId;
		}

		static unsafe PnPRowIdArray mgd_GetChildrenItemIds(AcPpDataLinksManagerImp* m, string parentGuid)
		{
			PnPRowIdArray ids = new PnPRowIdArray();
			foreach (PnPRow row in State(m).Children(parentGuid))
				ids.AddLast(row.RowId);
			return ids;
		}

		static unsafe PnPRowIdArray mgd_GetItemIdsByType(AcPpDataLinksManagerImp* m, string type)
		{
			PnPRowIdArray ids = new PnPRowIdArray();
			foreach (PnPRow row in State(m).Db.Tables[DrawingsTable].SelectWhere(PnPDatabase.ToSQLIdentifier(TypeColumn) + "=@p0", null, type))
				ids.AddLast(row.RowId);
			return ids;
		}

		static unsafe DLStatus mgd_SetItemParent(AcPpDataLinksManagerImp* m, int itemId, string parentGuid)
		{
			DataLinksState state = State(m);
			PnPRow row = state.DrawingRow(itemId);
			if (row == null || (!string.IsNullOrEmpty(parentGuid) && state.ItemByGuid(parentGuid) == null))
				return DLStatus.InvalidItem;
			row[ParentColumn] = parentGuid;
			return DLStatus.Ok;
		}
		#endregion

		#region mgd_ accept and reject
		static unsafe DLStatus mgd_AcceptChanges(AcPpDataLinksManagerImp* m, int dwgId)
		{
			DataLinksState state = State(m);
			state.Db.AcceptChanges(state.DrawingRowIds(dwgId));
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_AcceptChanges(AcPpDataLinksManagerImp* m)
		{
			State(m).Db.AcceptChanges();
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_RejectChanges(AcPpDataLinksManagerImp* m, int dwgId)
		{
			DataLinksState state = State(m);
			state.Db.RejectChanges(state.DrawingRowIds(dwgId));
			state.LoadLinks(-1);
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_RejectChanges(AcPpDataLinksManagerImp* m)
		{
			DataLinksState state = State(m);
			state.Db.RejectChanges();
			state.LoadLinks(-1);
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_AcceptMetadataChanges(AcPpDataLinksManagerImp* m)
		{
			State(m).Db.AcceptSchemaChanges();
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_RejectMetadataChanges(AcPpDataLinksManagerImp* m)
		{
			State(m).Db.RejectSchemaChanges();
			return DLStatus.Ok;
		}
		#endregion

		#region mgd_ links
		static unsafe DLStatus mgd_CreateLink(AcPpDataLinksManagerImp* m, PpObjectId oid, string cls, ref int rowid)
		{
			return mgd_CreateLinkSetProperties(m, oid, cls, null, null, ref rowid);
		}

		/// <summary>Creates a row of the class, sets the given values, links the object to it and reports RowCreated.</summary>
		static unsafe DLStatus mgd_CreateLinkSetProperties(AcPpDataLinksManagerImp* m, PpObjectId oid, string cls, StringCollection names, StringCollection values, ref int rowid)
		{
			DataLinksState state = State(m);
			PnPTable table = state.Db.Tables[cls];
			if (table == null || table.IsAbstract)
				return DLStatus.InvalidClassName;
			if (state.DrawingRow(oid.DwgId) == null)
				return DLStatus.InvalidDrawing;
			if (state.ObjectLinks.ContainsKey(oid))
				return DLStatus.ObjectAlreadyLinked;
			PnPRow row = table.NewRow();
			table.Rows.Add(row);
			state.SetValues(row, names, values);
			state.AddLink(row.RowId, oid);
			rowid = row.RowId;
			state.RaiseOperation(DataLinkAction.RowCreated, rowid, new PpCommonRelationship());
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_Unlink(AcPpDataLinksManagerImp* m, PpObjectId oid, bool bDelete)
		{
			DataLinksState state = State(m);
			int rowId;
			if (!state.ObjectLinks.TryGetValue(oid, out rowId))
				return DLStatus.ObjectNotLinked;
			state.RemoveLink(oid);
			PnPRow row = state.Db.GetRow(rowId);
			if (bDelete && row != null)
			{
				state.RaiseOperation(DataLinkAction.RowDeleting, rowId, new PpCommonRelationship());
				row.Delete();
			}
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_FindAcPpObjectIds(AcPpDataLinksManagerImp* m, int rowId, ref PpObjectIdArray oids, bool bInMemoryOnly)
		{
			DataLinksState state = State(m);
			oids = new PpObjectIdArray();
			foreach (PpObjectId oid in state.ObjectsOf(rowId))
				if (!bInMemoryOnly || state.IsEnlisted(oid.DwgId))
					oids.Add(oid);
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_FindAcPpRowId(AcPpDataLinksManagerImp* m, PpObjectId oid, ref int rowid)
		{
			int id;
			if (State(m).ObjectLinks.TryGetValue(oid, out id))
				rowid = id;
			return DLStatus.Ok;
		}

		/// <summary>The other objects of the object's drawing that make up the same row.</summary>
		static unsafe DLStatus mgd_SelectObjectSubIds(AcPpDataLinksManagerImp* m, PpObjectId oid, ref PpObjectIdArray oids)
		{
			DataLinksState state = State(m);
			int rowId;
			if (!state.ObjectLinks.TryGetValue(oid, out rowId))
				return DLStatus.ObjectNotLinked;
			oids = new PpObjectIdArray();
			foreach (PpObjectId o in state.ObjectsOf(rowId))
				if (o.DwgId == oid.DwgId && o != oid)
					oids.Add(o);
			return DLStatus.Ok;
		}

		/// <summary>
		/// The classes of the rows linked in those drawings (all drawings when null), with true; unless bConcreteOnly,
		/// also their base classes, with false.
		/// </summary>
		static unsafe Dictionary<string, bool> mgd_GetClassesWithContent(AcPpDataLinksManagerImp* m, PnPRowIdArray dwgIds, bool bConcreteOnly)
		{
			DataLinksState state = State(m);
			Dictionary<string, bool> classes = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<int, List<PpObjectId>> e in state.RowLinks)
			{
				if (dwgIds != null && !e.Value.Exists(o => dwgIds.Contains(o.DwgId))) continue;
				PnPRow row = state.Db.GetRow(e.Key);
				if (row == null) continue;
				classes[row.Table.Name] = true;
				if (!bConcreteOnly)
					for (PnPTable t = row.Table.BaseTable; t != null; t = t.BaseTable)
						if (!classes.ContainsKey(t.Name))
							classes[t.Name] = false;
			}
			return classes;
		}

		static unsafe bool mgd_HasLinks(AcPpDataLinksManagerImp* m, int rowId, bool bInMemoryOnly)
		{
			DataLinksState state = State(m);
			foreach (PpObjectId oid in state.ObjectsOf(rowId))
				if (!bInMemoryOnly || state.IsEnlisted(oid.DwgId))
					return true;
			return false;
		}

		static unsafe bool mgd_HasLinks(AcPpDataLinksManagerImp* m, int rowId) { return mgd_HasLinks(m, rowId, false); }

		static unsafe bool mgd_HasLinks(AcPpDataLinksManagerImp* m, PpObjectId oid) { return State(m).ObjectLinks.ContainsKey(oid); }

		static unsafe bool mgd_HasLinksInDwg(AcPpDataLinksManagerImp* m, int rowId, int dwgId)
		{
			return State(m).ObjectsOf(rowId).Exists(o => o.DwgId == dwgId);
		}

		static unsafe void mgd_RefreshLinkMap(AcPpDataLinksManagerImp* m, int dwgId) { State(m).LoadLinks(dwgId); }
		static unsafe void mgd_ReloadLinkMap(AcPpDataLinksManagerImp* m) { State(m).LoadLinks(-1); }
		#endregion

		#region mgd_ properties
		static unsafe DLStatus RowOf(AcPpDataLinksManagerImp* m, PpObjectId oid, out int rowId)
		{
			return State(m).ObjectLinks.TryGetValue(oid, out rowId) ? DLStatus.Ok : DLStatus.ObjectNotLinked;
		}

		static unsafe DLStatus mgd_SetProperties(AcPpDataLinksManagerImp* m, PpObjectId oid, StringCollection names, StringCollection values)
		{
			int rowId;
			DLStatus st = RowOf(m, oid, out rowId);
			return st != DLStatus.Ok ? st : mgd_SetProperties(m, rowId, names, values);
		}

		/// <summary>Sets columns from text; a name the class does not have is passed over.</summary>
		static unsafe DLStatus mgd_SetProperties(AcPpDataLinksManagerImp* m, int rowId, StringCollection names, StringCollection values)
		{
			DataLinksState state = State(m);
			PnPRow row = state.Db.GetRow(rowId);
			if (row == null)
				return DLStatus.InvalidRowId;
			state.SetValues(row, names, values);
			// Rows related to this one may acquire its values: report the change as source (RowId1) and target (RowId2).
			foreach (PnPRelationship rel in state.Db.SelectRowRelationships(rowId))
				state.RaiseOperation(DataLinkAction.AcquisitionRuleValueChanged, rowId, new PpCommonRelationship
				{ RelationshipId = rel.RelationshipId, RelationshipType = rel.RelationshipType, RowId1 = rowId, RowId2 = rel.RowId1 == rowId ? rel.RowId2 : rel.RowId1 });
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_GetProperties(AcPpDataLinksManagerImp* m, PpObjectId oid, StringCollection names, ref StringCollection values, bool bCurrentVersion)
		{
			int rowId;
			DLStatus st = RowOf(m, oid, out rowId);
			return st != DLStatus.Ok ? st : mgd_GetProperties(m, rowId, names, ref values, bCurrentVersion);
		}

		/// <summary>Values as text, of the current or the accepted version; null for a name the class does not have.</summary>
		static unsafe DLStatus mgd_GetProperties(AcPpDataLinksManagerImp* m, int rowId, StringCollection names, ref StringCollection values, bool bCurrentVersion)
		{
			PnPRow row = State(m).Db.GetRow(rowId);
			if (row == null)
				return DLStatus.InvalidRowId;
			StringCollection namesRead;
			DataLinksState.GetValues(row, names, bCurrentVersion, out namesRead, out values);
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_GetAllProperties(AcPpDataLinksManagerImp* m, int rowId, ref StringCollection names, ref StringCollection values, bool bCurrentVersion)
		{
			PnPRow row = State(m).Db.GetRow(rowId);
			if (row == null)
				return DLStatus.InvalidRowId;
			DataLinksState.GetValues(row, null, bCurrentVersion, out names, out values);
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_GetAllProperties(AcPpDataLinksManagerImp* m, PpObjectId oid, ref StringCollection names, ref StringCollection values, bool bCurrentVersion)
		{
			int rowId;
			DLStatus st = RowOf(m, oid, out rowId);
			return st != DLStatus.Ok ? st : mgd_GetAllProperties(m, rowId, ref names, ref values, bCurrentVersion);
		}

		static unsafe bool mgd_HasProperty(AcPpDataLinksManagerImp* m, int rowId, string name)
		{
			PnPRow row = State(m).Db.GetRow(rowId);
			return row != null && row.Table.AllColumns.Contains(name);
		}

		static unsafe bool mgd_HasProperty(AcPpDataLinksManagerImp* m, PpObjectId oid, string name)
		{
			int rowId;
			return RowOf(m, oid, out rowId) == DLStatus.Ok && mgd_HasProperty(m, rowId, name);
		}

		static unsafe DLStatus mgd_GetObjectClassname(AcPpDataLinksManagerImp* m, int rowId, ref string className)
		{
			PnPRow row = State(m).Db.GetRow(rowId);
			if (row == null)
				return DLStatus.InvalidRowId;
			className = row.ClassName;
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_GetObjectClassname(AcPpDataLinksManagerImp* m, PpObjectId oid, ref string className)
		{
			int rowId;
			DLStatus st = RowOf(m, oid, out rowId);
			return st != DLStatus.Ok ? st : mgd_GetObjectClassname(m, rowId, ref className);
		}
		#endregion

		#region Relationships
		const string DefaultRelationship = "PnPDefaultRelationship", DefaultRole1 = "Object1", DefaultRole2 = "Object2";

		static PpCommonRelationship Common(PnPRelationship rel)
		{
			return new PpCommonRelationship { RelationshipId = rel.RelationshipId, RelationshipType = rel.RelationshipType, Role1 = rel.Role1, RowId1 = rel.RowId1, Role2 = rel.Role2, RowId2 = rel.RowId2 };
		}

		static unsafe DLStatus mgd_Relate(AcPpDataLinksManagerImp* m, int rowId1, int rowId2)
		{
			return mgd_Relate(m, DefaultRelationship, DefaultRole1, rowId1, DefaultRole2, rowId2);
		}

		static unsafe DLStatus mgd_Relate(AcPpDataLinksManagerImp* m, PpObjectId oid1, PpObjectId oid2)
		{
			return mgd_Relate(m, DefaultRelationship, DefaultRole1, oid1, DefaultRole2, oid2);
		}

		/// <summary>Adds a relationship row between two rows and reports RelationshipCreated.</summary>
		static unsafe DLStatus mgd_Relate(AcPpDataLinksManagerImp* m, string type, string role1, int rowId1, string role2, int rowId2)
		{
			DataLinksState state = State(m);
			if (state.Db.GetRow(rowId1) == null || state.Db.GetRow(rowId2) == null)
				return DLStatus.InvalidRowId;
			PnPRelationship rel = PnPRelationship.Create(state.Db, type, role1, rowId1, role2, rowId2);
			state.RaiseOperation(DataLinkAction.RelationshipCreated, rel.RelationshipId, Common(rel));
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_Relate(AcPpDataLinksManagerImp* m, string type, string role1, PpObjectId oid1, string role2, PpObjectId oid2)
		{
			int rowId1, rowId2;
			if (RowOf(m, oid1, out rowId1) != DLStatus.Ok || RowOf(m, oid2, out rowId2) != DLStatus.Ok)
				return DLStatus.ObjectNotLinked;
			return mgd_Relate(m, type, role1, rowId1, role2, rowId2);
		}

		static unsafe DLStatus mgd_Unrelate(AcPpDataLinksManagerImp* m, int rowId1, int rowId2)
		{
			return mgd_Unrelate(m, null, null, rowId1, null, rowId2);
		}

		static unsafe DLStatus mgd_Unrelate(AcPpDataLinksManagerImp* m, PpObjectId oid1, PpObjectId oid2)
		{
			return mgd_Unrelate(m, null, null, oid1, null, oid2);
		}

		/// <summary>Deletes the relationships between the two rows (of that type and roles, when given, in either direction).</summary>
		static unsafe DLStatus mgd_Unrelate(AcPpDataLinksManagerImp* m, string type, string role1, int rowId1, string role2, int rowId2)
		{
			DataLinksState state = State(m);
			bool found = false;
			foreach (PnPRelationship rel in state.Related(rowId1, type, role1, role2))
				if (rel.RowId1 == rowId2 || rel.RowId2 == rowId2)
				{
					state.RaiseOperation(DataLinkAction.RelationshipDeleted, rel.RelationshipId, Common(rel));
					state.Db.GetRow(rel.RelationshipId).Delete();
					found = true;
				}
			return found ? DLStatus.Ok : DLStatus.InvalidRelationship;
		}

		static unsafe DLStatus mgd_Unrelate(AcPpDataLinksManagerImp* m, string type, string role1, PpObjectId oid1, string role2, PpObjectId oid2)
		{
			int rowId1, rowId2;
			if (RowOf(m, oid1, out rowId1) != DLStatus.Ok || RowOf(m, oid2, out rowId2) != DLStatus.Ok)
				return DLStatus.ObjectNotLinked;
			return mgd_Unrelate(m, type, role1, rowId1, role2, rowId2);
		}

		static unsafe DLStatus mgd_GetRelatedRowIds(AcPpDataLinksManagerImp* m, int rowId, ref PnPRowIdArray ids)
		{
			return mgd_GetRelatedRowIds(m, null, null, rowId, null, ref ids);
		}

		/// <summary>The rows at the other end of the row's relationships (of that type, the row in role1, the other in role2).</summary>
		static unsafe DLStatus mgd_GetRelatedRowIds(AcPpDataLinksManagerImp* m, string type, string role1, int rowId, string role2, ref PnPRowIdArray ids)
		{
			ids = new PnPRowIdArray();
			foreach (PnPRelationship rel in State(m).Related(rowId, type, role1, role2))
			{
				int other = rel.RowId1 == rowId ? rel.RowId2 : rel.RowId1;
				if (!ids.Contains(other)) ids.AddLast(other);
			}
			return DLStatus.Ok;
		}

		static unsafe DLStatus mgd_GetRelatedAcPpObjectIds(AcPpDataLinksManagerImp* m, PpObjectId oid, ref PpObjectIdArray oids)
		{
			return mgd_GetRelatedAcPpObjectIds(m, null, null, oid, null, ref oids);
		}

		static unsafe DLStatus mgd_GetRelatedAcPpObjectIds(AcPpDataLinksManagerImp* m, string type, string role1, PpObjectId oid, string role2, ref PpObjectIdArray oids)
		{
			int rowId;
			DLStatus st = RowOf(m, oid, out rowId);
			if (st != DLStatus.Ok) return st;
			PnPRowIdArray ids = null;
			mgd_GetRelatedRowIds(m, type, role1, rowId, role2, ref ids);
			oids = new PpObjectIdArray();
			foreach (int id in ids)
				foreach (PpObjectId o in State(m).ObjectsOf(id))
					oids.Add(o);
			return DLStatus.Ok;
		}
		#endregion

		#region Tag registries
		static unsafe StringCollection mgd_GetTagRegistryNames(AcPpDataLinksManagerImp* m)
		{
			StringCollection names = new StringCollection();
			foreach (PnPRow row in State(m).Db.Tables["PnPTagRegistries"].Select())
				names.Add(row["Name"] as string);
			return names;
		}

		public unsafe void CreateTagRegistry(string name)
		{
			PnPDatabase db = State(CheckDisposed()).Db;
			if (TagRegistryNames.Contains(name)) return;
			PnPRow row = db.Tables["PnPTagRegistries"].NewRow();
			row["Name"] = name;
			db.Tables["PnPTagRegistries"].Rows.Add(row);
		}

		/// <summary>Makes the values of a column tags of the registry.</summary>
		public unsafe void EnlistColumnInTagRegistry(string registry, string table, string column)
		{
			PnPDatabase db = State(CheckDisposed()).Db;
			if (!TagRegistryNames.Contains(registry))
				DLException.ThrowError(DLStatus.InvalidTagRegistry);
			if (db.Tables[table] == null || !db.Tables[table].AllColumns.Contains(column))
				DLException.ThrowError(DLStatus.InvalidClassName);
			foreach (KeyValuePair<string, string> e in GetTagEnlistedColumns(registry))
				if (PnPDatabase.CompareIdentifiers(e.Key, table) == 0 && PnPDatabase.CompareIdentifiers(e.Value, column) == 0)
					return;
			PnPRow row = db.Tables["PnPTagEnlistedColumns"].NewRow();
			row["RegistryName"] = registry;
			row["TableName"] = table;
			row["ColumnName"] = column;
			db.Tables["PnPTagEnlistedColumns"].Rows.Add(row);
		}

		/// <summary>The (table, column) pairs whose values are tags of the registry.</summary>
		public unsafe List<KeyValuePair<string, string>> GetTagEnlistedColumns(string registry)
		{
			List<KeyValuePair<string, string>> cols = new List<KeyValuePair<string, string>>();
			foreach (PnPRow row in State(CheckDisposed()).Db.Tables["PnPTagEnlistedColumns"].SelectWhere("RegistryName=@p0", null, registry))
				cols.Add(new KeyValuePair<string, string>(row["TableName"] as string, row["ColumnName"] as string));
			return cols;
		}

		/// <summary>The ids of the rows holding the tag in the registry's columns.</summary>
		unsafe List<int> RowsWithTag(string registry, string tag)
		{
			List<int> ids = new List<int>();
			PnPDatabase db = State(CheckDisposed()).Db;
			foreach (KeyValuePair<string, string> e in GetTagEnlistedColumns(registry))
				if (db.Tables[e.Key] != null)
					foreach (PnPRow row in db.Tables[e.Key].SelectWhere(PnPDatabase.ToSQLIdentifier(e.Value) + "=@p0", null, tag))
						if (!ids.Contains(row.RowId)) ids.Add(row.RowId);
			return ids;
		}

		/// <summary>The row that holds the tag, -1 if none.</summary>
		public int FindRowByTag(string registry, string tag)
		{
			List<int> ids = RowsWithTag(registry, tag);
			return ids.Count == 0 ? -1 : ids[0];
		}

		/// <summary>The tag if no other row holds it, else the tag with the first free numeric suffix ("-1", "-2", ...).</summary>
		public string GetCandidateTag(string registry, string table, string column, int rowId, string tag)
		{
			string candidate = tag;
			for (int n = 1; RowsWithTag(registry, candidate).Exists(id => id != rowId); n++)
				candidate = tag + "-" + n;
			return candidate;
		}

		/// <summary>Reports every row whose tag another row of the registry holds too (DLM_DUPLICATED_TAG).</summary>
		public unsafe void AuditTagRegistry(string registry)
		{
			PnPDatabase db = State(CheckDisposed()).Db;
			foreach (KeyValuePair<string, string> e in GetTagEnlistedColumns(registry))
				if (db.Tables[e.Key] != null)
					foreach (PnPRow row in db.Tables[e.Key].Select())
					{
						string tag = row[e.Value] as string;
						if (string.IsNullOrEmpty(tag) || RowsWithTag(registry, tag).Count < 2) continue;
						OnTagRegistryEventOccurred(new TagRegistryEventArgs(registry, e.Key, e.Value, row.RowId, tag, DLM_DUPLICATED_TAG));
						OnAuditionEventOccurred(new AuditionEventArgs(-1, row.RowId, "Duplicated tag " + tag, false));
					}
		}
		#endregion

		#region Audits and events
		/// <summary>Removes the links of the drawing whose object or row is gone, reporting each.</summary>
		public unsafe void AuditDrawing(Database db)
		{
			DataLinksState state = State(CheckDisposed());
			int dwgId = GetDrawingId(db);
			if (dwgId <= 0)
				DLException.ThrowError(DLStatus.InvalidDrawing);
			foreach (KeyValuePair<PpObjectId, int> l in new List<KeyValuePair<PpObjectId, int>>(state.ObjectLinks))
			{
				if (l.Key.DwgId != dwgId) continue;
				bool objectThere;
				try
				{
					using (Transaction tr = new OpenCloseTransaction())
						objectThere = tr.GetObject(db.GetObjectId(false, new Handle(l.Key.ObjectKey), 0), OpenMode.ForRead).Database == db;
				}
				catch (Autodesk.AutoCAD.Runtime.Exception)
				{
					objectThere = false;
				}
				if (objectThere && state.Db.GetRow(l.Value) != null) continue;
				state.RemoveLink(l.Key);
				OnAuditionEventOccurred(new AuditionEventArgs(dwgId, l.Value, "Link to a missing object or row removed", true));
			}
		}

		/// <summary>Removes the links whose row or drawing is gone, reporting each.</summary>
		public unsafe void AuditLinks()
		{
			DataLinksState state = State(CheckDisposed());
			foreach (KeyValuePair<PpObjectId, int> l in new List<KeyValuePair<PpObjectId, int>>(state.ObjectLinks))
				if (state.Db.GetRow(l.Value) == null || state.DrawingRow(l.Key.DwgId) == null)
				{
					state.RemoveLink(l.Key);
					OnAuditionEventOccurred(new AuditionEventArgs(l.Key.DwgId, l.Value, "Link to a missing row or drawing removed", true));
				}
		}

		/// <summary>True while the host undoes in the working drawing.</summary>
		public bool IsUndoing
		{
			get { return HostApplicationServices.WorkingDatabase != null && HostApplicationServices.WorkingDatabase.IsUndoing; }
		}

		static unsafe void mgd_SuspendOperationOccuredEventHandling(AcPpDataLinksManagerImp* m) { if (m != null) State(m).OperationEventsSuspended++; }
		static unsafe void mgd_ResumeOperationOccuredEventHandling(AcPpDataLinksManagerImp* m) { if (m != null && State(m).OperationEventsSuspended > 0) State(m).OperationEventsSuspended--; }
		static unsafe void mgd_SuspendRowDeletingEvents(AcPpDataLinksManagerImp* m) { if (m != null) State(m).RowDeletingEventsSuspended++; }
		static unsafe void mgd_ResumeRowDeletingEvents(AcPpDataLinksManagerImp* m) { if (m != null && State(m).RowDeletingEventsSuspended > 0) State(m).RowDeletingEventsSuspended--; }

		static unsafe DLStatus mgd_EnsureRowsLoaded(AcPpDataLinksManagerImp* m, PnPRowIdArray ids)
		{
			foreach (int id in ids)
				if (State(m).Db.GetRow(id) == null)
					return DLStatus.InvalidRowId;
			return DLStatus.Ok;
		}

		/// <summary>Joins the rows of a query with their links and the drawings these are in (left joins).</summary>
		static PnPQuerySpecification mgd_JoinWithDrawingInfo(PnPQuerySpecification spec)
		{
			StringCollection id = new StringCollection { PnPDatabase.PnPID }, rowId = new StringCollection { "RowId" };
			StringCollection dwgId = new StringCollection { DataLinksState.LinksTable + ".DwgId" }, drawingId = new StringCollection { DrawingsTable + "." + PnPDatabase.PnPID };
			PnPQuerySpecification links = new PnPEqualJoinQuerySpecification(JoinType.LeftJoin, id, rowId, spec, new PnPTableQuerySpecification(DataLinksState.LinksTable));
			return new PnPEqualJoinQuerySpecification(JoinType.LeftJoin, dwgId, drawingId, links, new PnPTableQuerySpecification(DrawingsTable));
		}
		#endregion

		#region Drawing blobs and sync
		static unsafe bool mgd_DrawingHasBlob(AcDbDatabase* p)
		{
			return DataLinksState.ReadBlob(Drawing(p)) != null;
		}

		static unsafe PnPDatabase mgd_GetDrawingDatabase(AcPpDataLinksManagerImp* m, AcDbDatabase* p)
		{
			return DataLinksState.OpenBlob(Drawing(p));
		}

		/// <summary>The data copy kept in the drawing, as an in-memory database; null if it has none.</summary>
		public PnPDatabase ReadCacheBlob(Database db)
		{
			return DataLinksState.OpenBlob(db);
		}

		static unsafe Guid? mgd_GetDwgSaveTimestampGUIDFromDrawing(AcDbDatabase* p)
		{
			byte[] data = DataLinksState.ReadRecord(Drawing(p), DataLinksState.TimestampKey);
			return data == null ? (Guid?)null : new Guid(System.Text.Encoding.UTF8.GetString(data));
		}

		static unsafe Guid? mgd_GetDwgSaveTimestampGUIDFromCache(AcPpDataLinksManagerImp* m, int dwgId)
		{
			PnPRow row = State(m).DrawingRow(dwgId);
			string guid = row == null ? null : row[DataLinksState.TimestampColumn] as string;
			return string.IsNullOrEmpty(guid) ? (Guid?)null : new Guid(guid);
		}

		/// <summary>Ends the save of a drawing: with bCommit its changes are accepted; its data copy is written into it.</summary>
		static unsafe DLStatus mgd_EndDwgSave(AcPpDataLinksManagerImp* m, AcDbDatabase* p, bool bCommit)
		{
			DataLinksState state = State(m);
			int dwgId = mgd_GetDrawingId(m, p);
			if (dwgId <= 0)
				return DLStatus.InvalidDrawing;
			if (bCommit)
				state.Db.AcceptChanges(state.DrawingRowIds(dwgId));
			DrawingSaving(state, Drawing(p), dwgId);
			return DLStatus.Ok;
		}

		/// <summary>The host saves an enlisted drawing: its data copy is written into it, which meets a request for a complete copy.</summary>
		internal static unsafe void DrawingSaving(DataLinksState state, Database db, int dwgId)
		{
			state.WriteBlob(db, dwgId);
			if (s_forceSaveComplete == (AcDbDatabase*)db.UnmanagedObject.ToPointer())
				s_forceSaveComplete = null;
			state.RaiseDrawing(DrawingAction.Saved, dwgId);
		}

		/// <summary>Merges the drawing's data copy into the project database and writes the result back into the drawing.</summary>
		public unsafe void UpdateDrawing(Database db, string dwgName, ref PnPSyncConflicts conflicts)
		{
			if (db == null)
				DLException.ThrowError(DLStatus.NullPointer);
			DataLinksState state = State(CheckDisposed());
			int dwgId = GetDrawingId(db);
			if (dwgId <= 0)
				DLException.ThrowError(DLStatus.InvalidDrawing);
			if (state.MergeBlob(db, dwgId, false, ref conflicts))
				s_forceSaveComplete = (AcDbDatabase*)db.UnmanagedObject.ToPointer();
			state.WriteBlob(db, dwgId);
			state.RaiseDrawing(DrawingAction.Updated, dwgId);
		}

		/// <summary>Updates the named drawings (open ones in memory, others in their files); conflicting ones are listed.</summary>
		static unsafe DLStatus mgd_UpdateDrawings(AcPpDataLinksManagerImp* m, StringCollection dwgNames, PnPRowIdArray conflictIds, ref PnPSyncConflicts conflicts)
		{
			DataLinksState state = State(m);
			foreach (string name in dwgNames)
			{
				List<PnPRow> rows = state.Db.Tables[DrawingsTable].SelectWhere("[Dwg Name]=@p0 AND PnPType='DWG'", null, Path.GetFileName(name));
				if (rows.Count == 0) continue;
				int dwgId = rows[0].RowId, before = conflicts == null ? 0 : conflicts.Count;
				try
				{
					state.UpdateDrawingFile(dwgId, rows[0]["Path"] as string, ref conflicts);
				}
				catch (System.Exception e)
				{
					state.RaiseError("Drawing " + name + " could not be updated", e);
					conflictIds.AddLast(dwgId);
					continue;
				}
				if (conflicts != null && conflicts.Count > before)
					conflictIds.AddLast(dwgId);
			}
			return DLStatus.Ok;
		}

		/// <summary>Copies the rows of drawings of another manager into the corresponding drawings of this one.</summary>
		static unsafe DLStatus mgd_UpdateDrawings(AcPpDataLinksManagerImp* m, PnPRowIdArray dwgIds, AcPpDataLinksManagerImp* src, PnPRowIdArray srcDwgIds, PnPRowIdArray conflictIds, ref PnPSyncConflicts conflicts)
		{
			if (dwgIds.Count != srcDwgIds.Count)
				return DLStatus.InvalidInput;
			DataLinksState state = State(m), source = State(src);
			for (int i = 0; i < dwgIds.Count; i++)
			{
				int before = conflicts == null ? 0 : conflicts.Count;
				using (MemoryStream xml = new MemoryStream())
				{
					source.Db.WriteXml(source.DrawingRowIds(srcDwgIds[i]), xml);
					xml.Position = 0;
					using (PnPDatabase copy = PnPDatabase.Open(null, xml))
						state.MergeRows(copy, dwgIds[i], false, ref conflicts);
				}
				if (conflicts != null && conflicts.Count > before)
					conflictIds.AddLast(dwgIds[i]);
			}
			return DLStatus.Ok;
		}

		/// <summary>
		/// The rows used by the drawings (linked in them, and the rows these relate to); the related rows not linked in
		/// the drawings are external, with the ids of their tables' entries.
		/// </summary>
		static unsafe DLStatus mgd_CollectDrawingRowIds(AcPpDataLinksManagerImp* m, PnPRowIdArray dwgIds, ref PnPRowIdArray dependants, ref PnPRowIdArray externalRowIds, ref PnPRowIdArray tableIds)
		{
			DataLinksState state = State(m);
			PnPRowIdArray linked = new PnPRowIdArray();
			foreach (KeyValuePair<int, List<PpObjectId>> e in state.RowLinks)
				if (e.Value.Exists(o => dwgIds.Contains(o.DwgId)))
					linked.AddLast(e.Key);
			foreach (int id in linked)
			{
				dependants.AddLast(id);
				foreach (PnPRelationship rel in state.Db.SelectRowRelationships(id))
				{
					int other = rel.RowId1 == id ? rel.RowId2 : rel.RowId1;
					if (linked.Contains(other) || dependants.Contains(other)) continue;
					dependants.AddLast(other);
					if (externalRowIds != null) externalRowIds.AddLast(other);
					if (tableIds != null) tableIds.AddLast(Convert.ToInt32(state.Db.Scalar("SELECT rowid FROM [PnP$Tables] WHERE Name=@p0", state.Db.GetRow(other).ClassName)));
				}
			}
			return DLStatus.Ok;
		}

		/// <summary>The drawings, with every drawing holding a row related to a row of theirs: they must be saved together.</summary>
		static unsafe DLStatus mgd_GetDrawingsSaveSet(AcPpDataLinksManagerImp* m, PnPRowIdArray dwgIds, ref PnPRowIdArray set)
		{
			DataLinksState state = State(m);
			set = new PnPRowIdArray();
			foreach (int id in dwgIds)
				set.AddLast(id);
			PnPRowIdArray rows = new PnPRowIdArray(), none = null;
			mgd_CollectDrawingRowIds(m, dwgIds, ref rows, ref none, ref none);
			foreach (int rowId in rows)
				foreach (PpObjectId oid in state.ObjectsOf(rowId))
					if (!set.Contains(oid.DwgId))
						set.AddLast(oid.DwgId);
			return DLStatus.Ok;
		}

		/// <summary>Writes the rows of the drawings' data copies, as the drawings would hold them, into one XML file.</summary>
		static unsafe void mgd_DumpDrawingBlobsToFile(AcPpDataLinksManagerImp* m, PnPRowIdArray dwgIds, string fileName)
		{
			DataLinksState state = State(m);
			PnPRowIdArray ids = new PnPRowIdArray();
			foreach (int dwgId in dwgIds)
				foreach (int id in state.DrawingRowIds(dwgId))
					if (!ids.Contains(id)) ids.AddLast(id);
			using (FileStream f = File.Create(fileName))
				state.Db.WriteXml(ids, f);
		}
		#endregion
	}
}
