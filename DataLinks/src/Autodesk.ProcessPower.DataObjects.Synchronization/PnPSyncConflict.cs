// Conflicts found while syncing rows between two databases (a drawing's data copy and the project database).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.DataObjects.Synchronization
{
	/// <summary>
	/// A single conflict found while syncing rows. Status is SYNC_ERROR,
	/// SYNC_ROW_CHANGED_ON_BOTH_SIDES or a caller's own code. Data is a row id for these two codes,
	/// though callers may pass other objects. Error is the exception behind the conflict, or null.
	/// </summary>
	public class PnPSyncConflict
	{
		public static int SYNC_ERROR = 1;
		public static int SYNC_ROW_CHANGED_ON_BOTH_SIDES = 2;
		public static int SYNC_CUSTOME_ERROR_BASE = 1000;

		public PnPSyncConflict(int status, object data, Exception error)
		{
			Status = status;
			Data = data;
			Error = error;
		}

		public int Status { get; private set; }
		public object Data { get; private set; }
		public Exception Error { get; private set; }
	}

	/// <summary>
	/// An append-only list of conflicts, kept in the order they were added. A caller can compare
	/// Count before and after an operation to see whether that operation added any conflicts.
	/// </summary>
	public class PnPSyncConflicts : IEnumerable<PnPSyncConflict>
	{
		readonly List<PnPSyncConflict> m_conflicts = new List<PnPSyncConflict>();

		public void Add(PnPSyncConflict conflict) { m_conflicts.Add(conflict); }
		public int Count { get { return m_conflicts.Count; } }
		public PnPSyncConflict this[int index] { get { return m_conflicts[index]; } }

		public IEnumerator<PnPSyncConflict> GetEnumerator() { return m_conflicts.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
