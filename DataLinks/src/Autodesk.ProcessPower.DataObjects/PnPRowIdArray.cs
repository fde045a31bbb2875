// The data layer's id lists: row ids, and ids of drawing objects (a drawing part and an object part).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.DataObjects
{
	public class PnPRowIdArray : IEnumerable<int>
	{
		readonly List<int> m_ids = new List<int>();

		public PnPRowIdArray() { }

		public void AddLast(int rowId) { m_ids.Add(rowId); }
		public bool Contains(int rowId) { return m_ids.Contains(rowId); }
		public int Count { get { return m_ids.Count; } }
		public int this[int index] { get { return m_ids[index]; } }

		public IEnumerator<int> GetEnumerator() { return m_ids.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>Id of an object of a drawing: the drawing's row id and the object's key in that drawing.</summary>
	public struct PpObjectId : IEquatable<PpObjectId>
	{
		public PpObjectId(int dwgId, long objectKey)
		{
			DwgId = dwgId;
			ObjectKey = objectKey;
		}

		public int DwgId { get; private set; }
		public long ObjectKey { get; private set; }

		public bool Equals(PpObjectId other) { return DwgId == other.DwgId && ObjectKey == other.ObjectKey; }
		public override bool Equals(object obj) { return obj is PpObjectId && Equals((PpObjectId)obj); }
		public override int GetHashCode() { return DwgId * 397 ^ ObjectKey.GetHashCode(); }
		public static bool operator ==(PpObjectId a, PpObjectId b) { return a.Equals(b); }
		public static bool operator !=(PpObjectId a, PpObjectId b) { return !a.Equals(b); }
	}

	public class PpObjectIdArray : IEnumerable<PpObjectId>
	{
		readonly List<PpObjectId> m_ids = new List<PpObjectId>();

		public void Add(PpObjectId id) { m_ids.Add(id); }

		public IEnumerator<PpObjectId> GetEnumerator() { return m_ids.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
