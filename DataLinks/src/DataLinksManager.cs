/*
 * Wraps a native data-links manager behind a managed class: each instance holds a pointer to the
 * native implementation, and nearly every member is a thin shim that first calls CheckDisposed to
 * get that pointer and then hands it to a matching mgd_ native call. Native status codes go
 * through DLException.ThrowError, and results come back through return values, freshly created
 * arrays or ref parameters that the native side fills. Drawing databases cross the boundary as raw
 * AcDbDatabase pointers taken from Database.UnmanagedObject. Six events are stored in delegate
 * fields and raised by internal On* methods. An instance built with the parameterless constructor,
 * or whose m_imp is null, throws ObjectDisposedException from every member that goes through
 * CheckDisposed.
 */
using System;
using System.Collections.Specialized;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
namespace Autodesk.ProcessPower.DataLinks
{
	public partial class DataLinksManager : IDisposable
	{
		/// <summary>
		/// Native implementation pointer that CheckDisposed hands to the mgd_ calls; null means the
		/// manager is unusable, and CheckDisposed then throws ObjectDisposedException.
		/// </summary>
		protected unsafe AcPpDataLinksManagerImp* m_imp;
		/// <summary>
		/// Set only by the constructor; read by HandlingDrawingEvents and EndSaveDwg, which refuses
		/// to run when this is true.
		/// </summary>
		protected bool m_bEnlisted = false;

		/// <summary>
		/// Takes a pointer to the native manager object, not to its implementation: the
		/// implementation is fetched through Imp() and kept in m_imp.
		/// </summary>
		internal unsafe DataLinksManager(IntPtr unmanagedPointer, bool bEnlisted)
		{
			m_bEnlisted = bEnlisted;
			AcPpDataLinksManager* p = (AcPpDataLinksManager*) unmanagedPointer.ToPointer();
			m_imp = p->Imp();
			// m_listener is cleared before addUnmanagedListener runs, so that call starts from a
			// known empty listener field.
			m_listener = null;

			addUnmanagedListener();
		}

		/// <summary>
		/// Leaves m_imp null, so every member that calls CheckDisposed on this instance throws
		/// ObjectDisposedException until m_imp is set elsewhere.
		/// </summary>
		internal unsafe DataLinksManager()
		{
			m_imp = null;
			m_listener = null;
			m_bEnlisted = false;
		}
		unsafe DataLinksOpetationListener* m_listener;

		/// <summary>
		/// Backing delegate for DataLinkOperationOccurred; the custom accessors below combine and
		/// remove handlers by hand, and OnDataLinkOperationOccurred invokes it.
		/// </summary>
		internal DataLinkEventHandler m_OnDataLinkOperationOccurred;
		public event DataLinkEventHandler DataLinkOperationOccurred
		{
			add
			{
				// Delegate.Combine with a null field yields just the new handler, so the first
				// subscription needs no special case.
				m_OnDataLinkOperationOccurred = (DataLinkEventHandler)Delegate.Combine(m_OnDataLinkOperationOccurred, value);
			}
			remove
			{
				// Delegate.Remove returns null once the last handler is gone, which is what the
				// null test in OnDataLinkOperationOccurred relies on.
				m_OnDataLinkOperationOccurred = (DataLinkEventHandler)Delegate.Remove(m_OnDataLinkOperationOccurred, value);
			}
		}

		internal TagRegistryEventHandler m_OnTagRegistryEventOccurred;
		public event TagRegistryEventHandler TagRegistryEventOccurred
		{
			add
			{
				m_OnTagRegistryEventOccurred = (TagRegistryEventHandler)System.Delegate.Combine(m_OnTagRegistryEventOccurred, value);
			}
			remove
			{
				m_OnTagRegistryEventOccurred = (TagRegistryEventHandler)System.Delegate.Remove(m_OnTagRegistryEventOccurred, value);
			}
		}

		internal AuditionEventHandler m_onAuditionEventOccurred;

		public event AuditionEventHandler AuditionEventOccurred
		{
			add
			{
				m_onAuditionEventOccurred = (AuditionEventHandler)Delegate.Combine(m_onAuditionEventOccurred, value);
			}
			remove
			{
				m_onAuditionEventOccurred = (AuditionEventHandler)Delegate.Remove(m_onAuditionEventOccurred, value);
			}
		}
		internal DrawingEventHandler m_onDrawingEventOccurred;
		public event DrawingEventHandler DrawingEventOccurred
		{
			add
			{
				m_onDrawingEventOccurred = (DrawingEventHandler)Delegate.Combine(m_onDrawingEventOccurred, value);
			}
			remove
			{
				m_onDrawingEventOccurred = (DrawingEventHandler)Delegate.Remove(m_onDrawingEventOccurred, value);
			}
		}

		internal BlobMergingEventHandler m_onBlobMergingEvent;

		public event BlobMergingEventHandler BlobMerging
		{
			add
			{
				m_onBlobMergingEvent = (BlobMergingEventHandler)Delegate.Combine(m_onBlobMergingEvent, value);
			}
			remove
			{
				m_onBlobMergingEvent = (BlobMergingEventHandler)Delegate.Remove(m_onBlobMergingEvent, value);
			}
		}

		internal ErrorOccurredEventHandler m_onErrorOccurredEvent;
		public event ErrorOccurredEventHandler ErrorOccurred
		{
			add
			{
				m_onErrorOccurredEvent = (ErrorOccurredEventHandler)Delegate.Combine(m_onErrorOccurredEvent, value);
			}
			remove
			{
				m_onErrorOccurredEvent = (ErrorOccurredEventHandler)Delegate.Remove(m_onErrorOccurredEvent, value);
			}
		}
		/// <summary>
		/// Static, so it needs no manager instance; a null db is reported as DLStatus.NullPointer
		/// through DLException.ThrowError before the native pointer is read.
		/// </summary>
		unsafe static public bool DrawingHasBlob(Database db)
		{
			if (db == null)
			{
				DLException.ThrowError(DLStatus.NullPointer);
			}
			IntPtr db_ptr = db.UnmanagedObject;
			AcDbDatabase* p_db = (AcDbDatabase*)db_ptr.ToPointer();

			return mgd_DrawingHasBlob(p_db);
		}

#region Databaselevel 

		/// <summary>
		/// Return ad database with the drawing blob database.
		/// </summary>
		unsafe public PnPDatabase GetDrawingBlobDatabase(Database db)
		{
			IntPtr db_ptr = db.UnmanagedObject;
			AcDbDatabase* p_db = (AcDbDatabase*)db_ptr.ToPointer();

			// The wrapper for the blob database is built by the native call; the Database's
			// unmanaged pointer is passed straight through.
			return mgd_GetDrawingDatabase(CheckDisposed(), p_db);
		}
		unsafe public void Upgrade()
		{
			// The status of the native upgrade is turned into an exception by ThrowError, as with
			// the other void operations here.
			DLException.ThrowError(mgd_Upgrade(CheckDisposed()));
		}

		unsafe public String Name
		{
			get
			{
				// CtoNString converts the native string returned for the manager's name into a
				// managed String.
				return CtoNString(mgd_GetName(CheckDisposed()));
			}
		}

		unsafe public bool Automanage
		{

			get
			{
				return mgd_GetAutomanageFlag(CheckDisposed());
			}
			set
			{
				mgd_SetAutomanageFlag(CheckDisposed(), value);
			}
		}

		unsafe public bool EnableCaching
		{
			get
			{
				return mgd_GetEnableCaching(CheckDisposed());
			}
			set
			{
				mgd_SetEnableCaching(CheckDisposed(), value);
			}
		}

		/// <summary>
		/// Static query that needs no manager instance; it reads a database pointer held on the
		/// native side.
		/// </summary>
		unsafe static public Database DatabaseToForceSaveComplete
		{
			get
			{
				AcDbDatabase* p_db = mgd_GetDatabaseToForceSaveComplete();
				// A null native pointer maps to a null Database rather than to an empty wrapper.
				if (p_db == null)
					return null;

				IntPtr ptr = new IntPtr(p_db);
				// false is the autoDelete argument of DisposableWrapper.Create, so disposing the
				// returned wrapper does not delete the native database it points at.
				return (Database)Autodesk.AutoCAD.Runtime.DisposableWrapper.Create(typeof(Database), ptr, false);
			}
		}
		/// <summary>
		/// Reports the enlisted flag given at construction.
		/// </summary>
		public bool HandlingDrawingEvents
		{
			get { return m_bEnlisted; }
		}

#endregion
		/// <summary>
		/// Forwards to the five-argument overload with true as the fourth argument and a null
		/// conflicts reference, so callers of this form never see the conflicts.
		/// </summary>
		public void AddDrawing(Database db, String fileName, bool bReadWrite)
		{
			PnPSyncConflicts conflicts = null;
			AddDrawing(db, fileName, bReadWrite, true, ref conflicts);
		}
		public void AddDrawing(Database db, String fileName)
		{
			PnPSyncConflicts conflicts = null;
			// Same as the three-argument form but with bReadWrite fixed to false.
			AddDrawing(db, fileName, false, true, ref conflicts);
		}
		/// <summary>
		/// Unlike the file-name overloads, this one calls the native add directly and passes null
		/// as the file name.
		/// </summary>
		unsafe public void AddDrawing(Database db, bool bReadWrite)
		{
			if (db == null)
			{
				DLException.ThrowError(DLStatus.NullPointer);
			}
			AcDbDatabase* p_db;
			IntPtr db_ptr = db.UnmanagedObject;
			p_db = (AcDbDatabase*)db_ptr.ToPointer();

			DLException.ThrowError(
				mgd_AddDrawing(CheckDisposed(),
								p_db,
								null,
								bReadWrite));
		}
		/// <summary>
		/// Adds the drawing read-only by defaulting bReadWrite to false.
		/// </summary>
		public void AddDrawing(Database db)
		{
			AddDrawing(db, false);
		}

		/// <summary>
		/// update the drawings and returns the rowids of conflicts
		/// </summary>
		unsafe public PnPRowIdArray UpdateDrawings(StringCollection srcDwgNames, ref PnPSyncConflicts conflicts)
		{
			// The native call appends conflicting drawing row ids to this new array, so an update
			// with no conflicts returns an empty array rather than null.
			PnPRowIdArray conflictDwgIds = new PnPRowIdArray();

			DLException.ThrowError(mgd_UpdateDrawings(CheckDisposed(),
													  srcDwgNames,
													  conflictDwgIds,
													  ref conflicts));
			return conflictDwgIds;
		}
		/// <summary>
		/// update the drawings from another DLM
		/// </summary>
		unsafe public PnPRowIdArray UpdateDrawings(PnPRowIdArray dwgids, DataLinksManager srcdlm, PnPRowIdArray srcdwgids, ref PnPSyncConflicts conflicts)
		{
			// All three inputs are checked before any native call; any null is reported as
			// DLStatus.NullPointer.
			if (dwgids == null || srcdlm == null || srcdwgids == null)
			{
				DLException.ThrowError(DLStatus.NullPointer);
			}
			PnPRowIdArray conflictDwgIds = new PnPRowIdArray();

			DLException.ThrowError(mgd_UpdateDrawings(CheckDisposed(),
													  dwgids,
													  srcdlm.CheckDisposed(),
													  srcdwgids,
													  conflictDwgIds,
													  ref conflicts));
			return conflictDwgIds;
		}
        /// <summary>
        /// Determines the list of External RowIds used in the given drawings
        /// </summary>
        /// <param name="dwgids">RowIds of drawings we whose external rows to find</param>
        /// <param name="externalRowIds">[out][optional]List of external rowids used</param>
        /// <param name="tableIds">[out][optional]Table rowids of the tables for the external ids</param>
        unsafe public PnPRowIdArray CollectDrawingsRowIds(PnPRowIdArray dwgids, ref PnPRowIdArray externalRowIds, ref PnPRowIdArray tableIds)
        {
            // Passed by ref, so the native side may fill this array or replace it; the method
            // returns whatever it holds afterwards.
            PnPRowIdArray dependants = new PnPRowIdArray();

            DLException.ThrowError(mgd_CollectDrawingRowIds(CheckDisposed(),
                                                      dwgids,
                                                      ref dependants,
                                                      ref externalRowIds,
                                                      ref tableIds));
            return dependants;
        }
		/// <summary>
		/// Forwards to the three-argument EnlistDrawing overload with a null middle argument.
		/// </summary>
		public void EnlistDrawing(Database db, bool bReadWrite)
		{
			EnlistDrawing(db, null, bReadWrite);
		}
		public void EnlistDrawing(Database db)
		{
			// Enlists with the null middle argument and bReadWrite defaulted to false.
			EnlistDrawing(db, null, false);
		}
		/// <summary>
		/// A null db is reported as DLStatus.NullPointer; otherwise the native pointer is taken
		/// from the Database and the manager removes it from enlistment.
		/// </summary>
		unsafe public void UnenlistDrawing(Database db)
		{
			if (db == null)
			{
				DLException.ThrowError(DLStatus.NullPointer);
			}
			AcDbDatabase* p_db;
			IntPtr db_ptr = db.UnmanagedObject;
			p_db = (AcDbDatabase*)db_ptr.ToPointer();
			DLException.ThrowError(mgd_UnenlistDrawing(CheckDisposed(), p_db));
		}
	
		/// <summary>
		/// Removes by drawing row id; the Database overload below removes by native database
		/// pointer instead.
		/// </summary>
		unsafe public void RemoveDrawing(int dwgId)
		{
			DLException.ThrowError(mgd_RemoveDrawing(CheckDisposed(), dwgId));
		}
		unsafe public void RemoveDrawing(Database db)
		{
			if (db == null)
			{
				DLException.ThrowError(DLStatus.NullPointer);
			}
			AcDbDatabase* p_db;
			IntPtr db_ptr = db.UnmanagedObject;
			p_db = (AcDbDatabase*)db_ptr.ToPointer();
			DLException.ThrowError(mgd_RemoveDrawing(CheckDisposed(), p_db));
		}

		/// <summary>
		/// must be called after an EndDwgSave(false) in
		/// OnDwgOpenComplete event handler to get the full merge (blob) resolution. 
		/// </summary>
		unsafe public void EndSaveDwg(Database db, bool bCommit)
		{
			// An enlisted manager rejects this call with NotSupportedByEnlistedManager before
			// touching db.
			if (m_bEnlisted)
			{
				// The drawing was enlisted, any saving operation was handled by the PnP system
				DLException.ThrowError(DLStatus.NotSupportedByEnlistedManager);
			}
			AcDbDatabase* p_db;
			IntPtr db_ptr = db.UnmanagedObject;
			p_db = (AcDbDatabase*)db_ptr.ToPointer();
			// The native call's result is not passed to ThrowError here, so nothing is thrown
			// after the pre-check.
			mgd_EndDwgSave(CheckDisposed(), p_db, bCommit);
		}

		/// <summary>
		/// Returns the new folder's integer id straight from the native call, with no status check.
		/// </summary>
		unsafe public int CreateFolder(String parentFolderId, String foldername)
		{
			return mgd_CreateFolder(CheckDisposed(), parentFolderId, foldername);
		}
		unsafe public int CreateItem(String itemtype, String itemname)
		{
			return mgd_CreateItem(CheckDisposed(), itemtype, itemname);
		}
		unsafe public void RemoveItem(String guid)
		{
			// Removes by GUID string; the int overload below removes by item id.
			DLException.ThrowError(mgd_RemoveItem(CheckDisposed(), guid));
		}
		unsafe public void RemoveItem(int itemId)
		{
			DLException.ThrowError(mgd_RemoveItem(CheckDisposed(), itemId));
		}
		unsafe public int GetFolderId(String folderGuid)
		{
			return mgd_GetFolderId(CheckDisposed(), folderGuid);
		}
		unsafe public int GetItemId(String itemGuid)
		{
			return mgd_GetItemId(CheckDisposed(), itemGuid);
		}
		unsafe public PnPRowIdArray GetChildrenItemIds(String parentGuid)
		{
			// The native side builds and returns the array of child item ids for the given parent
			// GUID.
			return mgd_GetChildrenItemIds(CheckDisposed(), parentGuid);
		}
		unsafe public PnPRowIdArray GetItemIdsByType(String type)
		{
			return mgd_GetItemIdsByType(CheckDisposed(), type);
		}
		/// <summary>
		/// Takes the item as an int id but the parent as a String, matching the id and GUID forms
		/// used by the other item calls.
		/// </summary>
		unsafe public void SetItemParent(int itemid, String parentid)
		{
			DLException.ThrowError(mgd_SetItemParent(CheckDisposed(), itemid, parentid));
		}
		/// <summary>
		/// Getter and setter both go straight to the native manager, so the resolver lives on the
		/// native side, not in a managed field.
		/// </summary>
		unsafe public DrawingBlobMergeConflictResolver ConflictResolver
		{
			get
			{
				return mgd_GetConflictResolver(CheckDisposed());
			}
			set
			{
				mgd_SetConflictResolver(CheckDisposed(), value);
			}
		}
		unsafe public bool IsDrawingEnlistedAsReadWrite(Database db)
		{
			// A null db answers false at once, without checking whether the manager has been
			// disposed.
			if (db == null) return false;
			AcDbDatabase* p_db;
			IntPtr db_ptr = db.UnmanagedObject;
			p_db = (AcDbDatabase*)db_ptr.ToPointer();

			return mgd_IsEnlistedAsReadWrite(CheckDisposed(), p_db);
		}
		unsafe public int GetDrawingId(Database db)
		{
			// A null db answers -1 at once; other ids come from the native manager.
			if (db == null) return -1;

			AcDbDatabase* p_db;
			IntPtr db_ptr = db.UnmanagedObject;
			p_db = (AcDbDatabase*)db_ptr.ToPointer();

			return mgd_GetDrawingId(CheckDisposed(), p_db);
		}
		/// <summary>
		/// Only the drawing part of the object id is used; id.DwgId picks the drawing.
		/// </summary>
		public Database GetDrawing(PpObjectId id)
		{
			return GetDrawing(id.DwgId);
		}

		/// <summary>
		/// Same as GetDrawing but through the list-returning overload, again keyed only on
		/// id.DwgId.
		/// </summary>
		public List<Database> GetDrawings(PpObjectId id)
		{
			return GetDrawings(id.DwgId);
		}

		/// <summary>
		/// Reads the out-of-sync flag for one drawing id; the setter below writes it and
		/// GetDrawingIdsOutOfSync lists the flagged ids.
		/// </summary>
		unsafe public bool GetDrawingOutOfSyncStatus(int dwgid)
		{
			return mgd_GetDrawingOutOfSyncStatus(CheckDisposed(), dwgid);
		}

		unsafe public void SetDrawingOutOfSyncStatus(int dwgid, bool status)
		{
			mgd_SetDrawingOutOfSyncStatus(CheckDisposed(), dwgid, status);
		}

		unsafe public PnPRowIdArray GetDrawingIdsOutOfSync()
		{
			return mgd_GetDrawingIdsOutOfSync(CheckDisposed());
		}

		unsafe public List<KeyValuePair<String, String>> GetDrawingProperties(int dwgId)
		{
			StringCollection pnames = null;
			StringCollection pvals = null;
			// The native call fills two parallel collections: names in pnames and values in pvals,
			// matched by index.
			DLException.ThrowError(mgd_GetDrawingProperties(CheckDisposed(), dwgId, ref pnames, ref pvals));

			List<KeyValuePair<String, String>> collection = new List<KeyValuePair<String, String>>();
			// Pairs entries by position, so pvals must hold at least as many items as pnames; for
			// names {"A","B"} and values {"1","2"} the result is [(A,1),(B,2)].
			for (int i = 0; i < pnames.Count; ++i)
			{
				KeyValuePair<String, String> pair = new KeyValuePair<String, String>(pnames[i], pvals[i]);
				collection.Add(pair);
			}

			return collection;
		}

        /// <summary>
        /// Static and null-tolerant: a null db returns null, and no manager instance is needed
        /// because the GUID is read from the drawing itself.
        /// </summary>
        unsafe static public Guid? GetDwgSaveTimestampGuidFromDrawing(Database db)
        {
            if (null == db) return null;

            IntPtr db_ptr = db.UnmanagedObject;
            AcDbDatabase* p_db = (AcDbDatabase*)db_ptr.ToPointer();

            return mgd_GetDwgSaveTimestampGUIDFromDrawing(p_db);
        }
        /// <summary>
        /// Reads the same kind of GUID as the static method above, but from the manager's cache for
        /// a drawing id, so the two can be compared.
        /// </summary>
        unsafe public Guid? GetDwgSaveTimestampGuidFromCache(int dwgId)
        {
			return mgd_GetDwgSaveTimestampGUIDFromCache(CheckDisposed(), dwgId);
        }

		/// <summary>
		/// Static; a null drawing returns null without touching native code.
		/// </summary>
		unsafe static public String GetTitleFromDrawing(Database dwg)
		{
			if (null == dwg) return null;

			IntPtr ptr = dwg.UnmanagedObject;
			AcDbDatabase* p_db = (AcDbDatabase*)ptr.ToPointer();

			return mgd_GetTitleFromDrawing(p_db);
		}

		/// <summary>
		/// The int overloads accept or reject changes for one drawing id; the parameterless
		/// overloads below do it without naming a drawing.
		/// </summary>
		unsafe public void AcceptChanges(int dwgid)
		{
			DLException.ThrowError(mgd_AcceptChanges(CheckDisposed(), dwgid));
		}
		unsafe public void AcceptChanges()
		{
			DLException.ThrowError(mgd_AcceptChanges(CheckDisposed()));
		}
		unsafe public void RejectChanges(int dwgid)
		{
			DLException.ThrowError(mgd_RejectChanges(CheckDisposed(), dwgid));
		}
		unsafe public void RejectChanges()
		{
			DLException.ThrowError(mgd_RejectChanges(CheckDisposed()));
		}
		/// <summary>
		/// Accepts pending metadata changes; RejectMetadataChanges below rejects them.
		/// </summary>
		unsafe public void AcceptMetadataChanges()
		{
			DLException.ThrowError(mgd_AcceptMetadataChanges(CheckDisposed()));
		}
		unsafe public void RejectMetadataChanges()
		{
			DLException.ThrowError(mgd_RejectMetadataChanges(CheckDisposed()));
		}

		unsafe public int CreateLink(ObjectId oid, String classname)
		{
			// rowid is preset to -1, so -1 is what comes back if the native call leaves it
			// unchanged.
			int rowid;
			// The AutoCAD ObjectId is turned into a PpObjectId first, so this overload and the
			// PpObjectId overload end in the same native call.
			PpObjectId acid = MakeAcPpObjectId(oid);
			rowid = -1;
			DLException.ThrowError(mgd_CreateLink(CheckDisposed(), acid, classname, ref rowid));
			return rowid;
		}


		unsafe public int CreateLink(PpObjectId oid, String classname)
		{
			int rowid = -1;
			DLException.ThrowError(mgd_CreateLink(CheckDisposed(), oid, classname, ref rowid));
			return rowid;
		}

		/// <summary>
		/// Creates the link and sets properties in one native call; pnames and pvals are passed
		/// through as parallel name and value collections.
		/// </summary>
		unsafe public int CreateLinkSetProperties(ObjectId oid, String classname, StringCollection pnames, StringCollection pvals)
		{
			int rowid;
			PpObjectId acid = MakeAcPpObjectId(oid);
			rowid = -1;
			DLException.ThrowError(mgd_CreateLinkSetProperties(CheckDisposed(), acid, classname, pnames, pvals, ref rowid));
			return rowid;
		}


		unsafe public int CreateLinkSetProperties(PpObjectId oid, String classname, StringCollection pnames, StringCollection pvals)
		{
			int rowid = -1;
			DLException.ThrowError(mgd_CreateLinkSetProperties(CheckDisposed(), oid, classname, pnames, pvals, ref rowid));
			return rowid;
		}

		/// <summary>
		/// pnames and pvals go to the native side unchanged; the object can be named by PpObjectId
		/// here or by row id in the next overload.
		/// </summary>
		unsafe public void SetProperties(PpObjectId oid, StringCollection pnames, StringCollection pvals)
		{
			DLException.ThrowError(mgd_SetProperties(CheckDisposed(), oid, pnames, pvals));
		}
		unsafe public void SetProperties(int rowid, StringCollection pnames, StringCollection pvals)
		{
			DLException.ThrowError(mgd_SetProperties(CheckDisposed(), rowid, pnames, pvals));
		}
		unsafe public StringCollection GetProperties(PpObjectId oid, StringCollection pnames, bool bCurrentVersion)
		{
			// Starts as null; the native call supplies the value collection for the requested
			// names.
			StringCollection coll = null;
			DLException.ThrowError(mgd_GetProperties(CheckDisposed(), oid, pnames, ref coll, bCurrentVersion));
			return coll;
		}
		/// <summary>
		/// bCurrentVersion is forwarded as is and picks which version of the row's values the
		/// native side reads.
		/// </summary>
		unsafe public StringCollection GetProperties(int rowid, StringCollection pnames, bool bCurrentVersion)
		{
			StringCollection coll = null;
			DLException.ThrowError(mgd_GetProperties(CheckDisposed(), rowid, pnames, ref coll, bCurrentVersion));
			return coll;
		}
		unsafe public List<KeyValuePair<String, String>> GetAllProperties(int rowid, bool bCurrentVersion)
		{
			StringCollection pnames = null;
			StringCollection pvals = null;
			// Like GetDrawingProperties: the native side returns every property as parallel name
			// and value collections, which are zipped into pairs below.
			DLException.ThrowError(mgd_GetAllProperties(CheckDisposed(), rowid, ref pnames, ref pvals, bCurrentVersion));

			List<KeyValuePair<String, String>> collection = new List<KeyValuePair<String, String>>();
			// Same positional pairing as GetDrawingProperties; each name is matched to the value
			// at the same index.
			for (int i = 0; i < pnames.Count; ++i)
			{
				KeyValuePair<String, String> pair = new KeyValuePair<String, String>(pnames[i], pvals[i]);
				collection.Add(pair);
			}

			return collection;
		}
		/// <summary>
		/// Same as the row-id overload, but the row is found through the object id.
		/// </summary>
		unsafe public List<KeyValuePair<String, String>> GetAllProperties(PpObjectId oid, bool bCurrentVersion)
		{
			StringCollection pnames = null;
			StringCollection pvals = null;
			DLException.ThrowError(mgd_GetAllProperties(CheckDisposed(), oid, ref pnames, ref pvals, bCurrentVersion));

			List<KeyValuePair<String, String>> collection = new List<KeyValuePair<String, String>>();
			for (int i = 0; i < pnames.Count; ++i)
			{
				KeyValuePair<String, String> pair = new KeyValuePair<String, String>(pnames[i], pvals[i]);
				collection.Add(pair);
			}

			return collection;
		}
		unsafe public bool HasProperty(int rowId, String iPropertyName)
		{
			// Answers from the native manager whether the row has the named property; the
			// PpObjectId overload below does the same by object id.
			return mgd_HasProperty(CheckDisposed(), rowId, iPropertyName);
		}
		unsafe public bool HasProperty(PpObjectId oid, String iPropertyName)
		{
			return mgd_HasProperty(CheckDisposed(), oid, iPropertyName);
		}
		unsafe public String GetObjectClassname(int rowid)
		{
			// Filled by the native call through ref; stays null if the native side sets nothing.
			String iClassName = null;
			DLException.ThrowError(mgd_GetObjectClassname(CheckDisposed(), rowid, ref iClassName));
			return iClassName;
		}
		unsafe public String GetObjectClassname(PpObjectId oid)
		{
			String iClassName = null;
			DLException.ThrowError(mgd_GetObjectClassname(CheckDisposed(), oid, ref iClassName));
			return iClassName;
		}
		/// <summary>
		/// bDelete is forwarded to the native unlink unchanged.
		/// </summary>
		unsafe public void Unlink(PpObjectId oid, bool bDelete)
		{
			DLException.ThrowError(mgd_Unlink(CheckDisposed(), oid, bDelete));
		}
		/// <summary>
		/// Returns the object ids linked to a row id; bInMemoryOnly is forwarded unchanged.
		/// </summary>
		unsafe public PpObjectIdArray FindAcPpObjectIds(int dbid, bool bInMemoryOnly)
		{
			PpObjectIdArray coll = null;
			DLException.ThrowError(mgd_FindAcPpObjectIds(CheckDisposed(), dbid, ref coll, bInMemoryOnly));
			return coll;
		}

		/// <summary>
		/// Defaults bInMemoryOnly to true.
		/// </summary>
		unsafe public PpObjectIdArray FindAcPpObjectIds(int dbid)
		{
			PpObjectIdArray coll = null;
			DLException.ThrowError(mgd_FindAcPpObjectIds(CheckDisposed(), dbid, ref coll, true));
			return coll;
		}
		unsafe public int FindAcPpRowId(PpObjectId oid)
		{
			// Starts at -1, so -1 is returned when the native lookup leaves the row id unchanged.
			int rowid = -1;
			DLException.ThrowError(mgd_FindAcPpRowId(CheckDisposed(), oid, ref rowid));
			return rowid;
		}
		/// <summary>
		/// The native side fills coll with the sub-object ids of the given object.
		/// </summary>
		unsafe public PpObjectIdArray SelectObjectSubIds(PpObjectId oid)
		{
			PpObjectIdArray coll = null;

			DLException.ThrowError(mgd_SelectObjectSubIds(CheckDisposed(), oid, ref coll));
			return coll;
		}
		/// <summary>
		/// The result maps each class name to a Boolean, both taken from the native call;
		/// bConcreteOnly is forwarded as is.
		/// </summary>
		unsafe public Dictionary<String, Boolean> GetClassesWithContent(PnPRowIdArray dwgids, bool bConcreteOnly)
		{
			return mgd_GetClassesWithContent(CheckDisposed(), dwgids, bConcreteOnly);
		}
		unsafe public bool HasLinks(int rowid, bool bInMemoryOnly)
		{
			return mgd_HasLinks(CheckDisposed(), rowid, bInMemoryOnly);
		}
		/// <summary>
		/// Row-id form without the bInMemoryOnly flag; the native overload decides the default.
		/// </summary>
		unsafe public bool HasLinks(int rowid)
		{
			return mgd_HasLinks(CheckDisposed(), rowid);
		}
		unsafe public bool HasLinks(PpObjectId oid)
		{
			return mgd_HasLinks(CheckDisposed(), oid);
		}
		/// <summary>
		/// Narrows the check to links held in one drawing id.
		/// </summary>
		unsafe public bool HasLinksInDwg(int rowid, int dwgid)
		{
			return mgd_HasLinksInDwg(CheckDisposed(), rowid, dwgid);
		}
		/// <summary>
		/// Refreshes the link map for one drawing; ReloadLinkMap below takes no drawing id.
		/// </summary>
		unsafe public void RefreshLinkMap(int dwgid)
		{
			mgd_RefreshLinkMap(CheckDisposed(), dwgid);
		}
		unsafe public void ReloadLinkMap()
		{
			mgd_ReloadLinkMap(CheckDisposed());
		}

		/// <summary>
		/// Relates two rows by id; the later overloads add a relationship type and a role for each
		/// side.
		/// </summary>
		unsafe public void Relate(int rid1, int rid2)
		{
			DLException.ThrowError(mgd_Relate(CheckDisposed(), rid1, rid2));
		}
		unsafe public void Relate(PpObjectId oid1, PpObjectId oid2)
		{
			DLException.ThrowError(mgd_Relate(CheckDisposed(), oid1, oid2));
		}
		/// <summary>
		/// Each role is paired with the id that follows it, so role1 belongs to rowid1 and role2 to
		/// rowid2.
		/// </summary>
		unsafe public void Relate(String relationshipType,
				   String role1, int rowid1,
				   String role2, int rowid2)
		{
			DLException.ThrowError(mgd_Relate(CheckDisposed(), relationshipType,
											  role1, rowid1,
											  role2, rowid2));
		}
		unsafe public void Relate(String relationshipType,
				   String role1, PpObjectId oid1,
				   String role2, PpObjectId oid2)
		{
			DLException.ThrowError(mgd_Relate(CheckDisposed(), relationshipType,
											  role1, oid1,
											  role2, oid2));
		}
		/// <summary>
		/// Unrelate mirrors Relate overload for overload, with the same argument order.
		/// </summary>
		unsafe public void Unrelate(int rid1, int rid2)
		{
			DLException.ThrowError(mgd_Unrelate(CheckDisposed(), rid1, rid2));
		}
		unsafe public void Unrelate(PpObjectId oid1, PpObjectId oid2)
		{
			DLException.ThrowError(mgd_Unrelate(CheckDisposed(), oid1, oid2));
		}
		unsafe public void Unrelate(String relationshipType,
			   String role1, int rowid1,
			   String role2, int rowid2)
		{
			DLException.ThrowError(mgd_Unrelate(CheckDisposed(), relationshipType,
											   role1, rowid1,
											   role2, rowid2));
		}
		unsafe public void Unrelate(String relationshipType,
				   String role1, PpObjectId oid1,
				   String role2, PpObjectId oid2)
		{
			DLException.ThrowError(mgd_Unrelate(CheckDisposed(), relationshipType,
											   role1, oid1,
											   role2, oid2));
		}
		/// <summary>
		/// Returns the object ids related to oid; the overload below narrows by relationship type
		/// and roles.
		/// </summary>
		unsafe public PpObjectIdArray GetRelatedAcPpObjectIds(PpObjectId oid)
		{
			PpObjectIdArray coll = null;
			DLException.ThrowError(mgd_GetRelatedAcPpObjectIds(CheckDisposed(), oid,
															  ref coll));
			return coll;
		}
		/// <summary>
		/// oid plays role1 and the result holds objects in role2 of the given relationship type.
		/// </summary>
		unsafe public PpObjectIdArray GetRelatedAcPpObjectIds(String relationshipType,
										String role1, PpObjectId oid,
										String role2)
		{
			PpObjectIdArray coll = null;
			DLException.ThrowError(mgd_GetRelatedAcPpObjectIds(CheckDisposed(), relationshipType,
															  role1, oid,
															  role2, ref coll));
			return coll;
		}
		/// <summary>
		/// Row-id counterpart of GetRelatedAcPpObjectIds, filled through ref by the native call.
		/// </summary>
		unsafe public PnPRowIdArray GetRelatedRowIds(int rid)
		{
			PnPRowIdArray coll = null;
			DLException.ThrowError(mgd_GetRelatedRowIds(CheckDisposed(), rid, ref coll));
			return coll;
		}
		unsafe public PnPRowIdArray GetRelatedRowIds(String relationshipType,
									String role1, int rid,
									String role2)
		{

			PnPRowIdArray coll = null;
			DLException.ThrowError(mgd_GetRelatedRowIds(CheckDisposed(), relationshipType,
														role1, rid,
														role2, ref coll));
			return coll;
		}
		/// <summary>
		/// Asks the native manager to load the given rows; a failing status is raised by
		/// ThrowError.
		/// </summary>
		unsafe public void EnsureRowsLoaded(PnPRowIdArray rowids)
		{
			DLException.ThrowError(mgd_EnsureRowsLoaded(CheckDisposed(), rowids));
		}
		/// <summary>
		/// Static and manager-free: the query specification is changed by the native helper and
		/// returned.
		/// </summary>
		static public PnPQuerySpecification JoinWithDrawingInfo(PnPQuerySpecification qspec)
		{
            return mgd_JoinWithDrawingInfo(qspec);
		}

		unsafe public StringCollection TagRegistryNames
		{
			get
			{
				// The native side builds the collection of tag registry names on each read.
				return mgd_GetTagRegistryNames(CheckDisposed());
			}
		}

		unsafe public PnPRowIdArray DrawingsSaveSet(PnPRowIdArray dwgId)
		{
			PnPRowIdArray coll = null;
			// The native call's result is not passed to ThrowError, so coll is returned as the
			// native call leaves it, null if it sets nothing.
			mgd_GetDrawingsSaveSet(CheckDisposed(), dwgId, ref coll);
			return coll;
		}

		/// <summary>
		/// just for debug purpose
		/// </summary>
		unsafe public void DumpDrawingBlobsToFile(PnPRowIdArray dwgIds, String dstname)
		{
			mgd_DumpDrawingBlobsToFile(CheckDisposed(), dwgIds, dstname);
		}

		/// <summary>
		/// Suspend and resume calls pass m_imp directly instead of going through CheckDisposed.
		/// </summary>
		unsafe public void SuspendOperationOccuredEventHandling()
		{
			mgd_SuspendOperationOccuredEventHandling(m_imp);
		}
		unsafe public void ResumeOperationOccuredEventHandling()
		{
			mgd_ResumeOperationOccuredEventHandling(m_imp);
		}
		unsafe public void SuspendRowDeletingEvents()
		{
			mgd_SuspendRowDeletingEvents(m_imp);
		}

		unsafe public void ResumeRowDeletingEvents()
		{
			mgd_ResumeRowDeletingEvents(m_imp);
		}

		/// <summary>
		/// Each On* method invokes its event field with this manager as sender, and only when at
		/// least one handler is attached.
		/// </summary>
		internal void OnDataLinkOperationOccurred(DataLinkEventArgs args)
		{
			if(m_OnDataLinkOperationOccurred != null)
				m_OnDataLinkOperationOccurred(this, args);
		}
		internal void OnTagRegistryEventOccurred(TagRegistryEventArgs args)
		{
			if (m_OnTagRegistryEventOccurred != null)
				m_OnTagRegistryEventOccurred(this, args);
		}
		internal void OnAuditionEventOccurred(AuditionEventArgs args)
		{
			if (m_onAuditionEventOccurred != null)
				m_onAuditionEventOccurred(this, args);
		}
		internal void OnDrawingEventOccurred(DrawingEventArgs args)
		{
			if (m_onDrawingEventOccurred != null)
				m_onDrawingEventOccurred(this, args);
		}
		internal void OnBlobMerging(DrawingBlobMergeEventArgs args)
		{
			if (m_onBlobMergingEvent != null)
				m_onBlobMergingEvent(this, args);
		}
		internal void OnErrorOccurred(ErrorOccurredEventArgs args)
		{
			if (m_onErrorOccurredEvent != null)
				m_onErrorOccurredEvent(this, args);
		}

		/// <summary>
		/// Reads m_imp once into a local, so the pointer that is tested against null is the same
		/// one returned to the caller.
		/// </summary>
		internal unsafe AcPpDataLinksManagerImp* CheckDisposed()
		{
			AcPpDataLinksManagerImp* tempPtr = m_imp;
			// The exception carries the class name, DataLinksManager, as its object name.
			if (tempPtr == null) throw new System.ObjectDisposedException(typeof(DataLinksManager).Name);
			return tempPtr;
		}

		/// <summary>
		/// Perform cleanup
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			// Recycle runs only on the explicit Dispose path; with bDisposing false nothing is
			// done here.
			if (bDisposing)
			{
				Recycle();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Finalization is suppressed after Dispose(true) has already cleaned up.
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Define 100 errors after the Sync package so as to
		/// guarantee unique ids.
		/// </summary>
		public static int DLM_SYNC_ERROR_BASE = PnPSyncConflict.SYNC_CUSTOME_ERROR_BASE + 100;
		/// <summary>
		/// Error ids chain from the sync package's custom base: for a sync base of B,
		/// DLM_SYNC_ERROR_BASE is B+100 and DLM_DUPLICATED_TAG is B+101.
		/// </summary>
		public static int DLM_DUPLICATED_TAG = DLM_SYNC_ERROR_BASE + 1;
	}

}
