// DataLinksManager's managed companions: its status codes and exception, the relationship value its events carry,
// the event arguments and delegates, and the conflict resolver used when a drawing's data copy is merged.
using System;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.DataLinks
{
	public enum DLStatus
	{
		Ok = 0,
		NullPointer,
		NotSupportedByEnlistedManager,
		DL_NON_EXCLUSIVE_ACCESS,
		SVC_LOC_MODE_CHANGE,
		ReadOnlyException,
		FileNotFound,
		InvalidDrawing,
		InvalidRowId,
		InvalidClassName,
		InvalidItem,
		ObjectAlreadyLinked,
		ObjectNotLinked,
		InvalidRelationship,
		InvalidTagRegistry,
		InvalidInput,
	}

	public class DLException : Exception
	{
		/// <summary>
		/// The message carries the status name, so DLStatus.InvalidDrawing reads "DataLinks error:
		/// InvalidDrawing".
		/// </summary>
		public DLException(DLStatus status) : base("DataLinks error: " + status) { ErrorCode = status; }

		/// <summary>
		/// The mgd_ functions run through Run, which catches this exception and returns ErrorCode
		/// as the call's status instead of letting it reach the native caller.
		/// </summary>
		public DLStatus ErrorCode { get; private set; }

		/// <summary>Throws for every status but Ok.</summary>
		public static void ThrowError(DLStatus status)
		{
			if (status != DLStatus.Ok)
				throw new DLException(status);
		}
	}

	/// <summary>A relationship between two rows; the default value (RelationshipId 0) means none in particular.</summary>
	public struct PpCommonRelationship
	{
		/// <summary>
		/// In RelationshipCreated and RelationshipDeleted events every field is filled from the
		/// relationship row. In AcquisitionRuleValueChanged events only the id, the type and the
		/// two row ids are set: RowId1 is the changed row and RowId2 is the related one.
		/// </summary>
		public int RelationshipId { get; set; }
		public string RelationshipType { get; set; }
		public string Role1 { get; set; }
		public int RowId1 { get; set; }
		public string Role2 { get; set; }
		public int RowId2 { get; set; }
	}

	public enum DataLinkAction
	{
		RowCreated,
		/// <summary>
		/// Raised before the row is deleted, so listeners can still read it.
		/// RowDeletingEventsSuspended silences only this action, while OperationEventsSuspended
		/// silences every action.
		/// </summary>
		RowDeleting,
		RelationshipCreated,
		RelationshipDeleted,
		AcquisitionRuleValueChanged,
	}

	public class DataLinkEventArgs : EventArgs
	{
		public DataLinkEventArgs(DataLinkAction action, int rowId, PpCommonRelationship relationship)
		{
			Action = action;
			// For row actions this is the created or deleted row; for relationship actions it
			// holds the relationship's own row id, the same as Relationship.RelationshipId.
			RowId = rowId;
			Relationship = relationship;
		}

		public DataLinkAction Action { get; private set; }
		public int RowId { get; private set; }
		public PpCommonRelationship Relationship { get; private set; }
	}

	public class TagRegistryEventArgs : EventArgs
	{
		public TagRegistryEventArgs(string registryName, string tableName, string columnName, int rowId, string tag, int status)
		{
			RegistryName = registryName;
			TableName = tableName;
			ColumnName = columnName;
			RowId = rowId;
			Tag = tag;
			Status = status;
		}

		public string RegistryName { get; private set; }
		public string TableName { get; private set; }
		public string ColumnName { get; private set; }
		public int RowId { get; private set; }
		public string Tag { get; private set; }
		/// <summary>
		/// AuditTagRegistry passes DLM_DUPLICATED_TAG here, once for each row whose tag is held by
		/// two or more rows.
		/// </summary>
		public int Status { get; private set; }
	}

	/// <summary>The data of a DLM_DUPLICATED_TAG conflict: the row whose tag another row of the registry holds.</summary>
	public class TagConflictData
	{
		public TagConflictData(string tableName, string tagValue, int rowId)
		{
			TableName = tableName;
			TagValue = tagValue;
			RowId = rowId;
		}

		public string TableName { get; private set; }
		/// <summary>
		/// The tag the merged row arrived with, before CheckMergedTags appended "?" to the row's
		/// column.
		/// </summary>
		public string TagValue { get; private set; }
		public int RowId { get; private set; }
		public int Status { get; set; }
	}

	public class AuditionEventArgs : EventArgs
	{
		public AuditionEventArgs(int dwgId, int rowId, string message, bool bFixed)
		{
			DwgId = dwgId;
			RowId = rowId;
			Message = message;
			Fixed = bFixed;
		}

		/// <summary>
		/// Tag registry audits pass -1 because they are not tied to a drawing.
		/// </summary>
		public int DwgId { get; private set; }
		public int RowId { get; private set; }
		public string Message { get; private set; }
		/// <summary>
		/// True when the audit removed the faulty link itself, as AuditDrawing and AuditLinks do;
		/// duplicated-tag reports pass false.
		/// </summary>
		public bool Fixed { get; private set; }
	}

	/// <summary>
	/// Added is raised only when a new PnPDrawings row is made, and Enlisted follows it. A drawing
	/// that is already known and is added again raises only Enlisted.
	/// </summary>
	public enum DrawingAction { Added, Removed, Enlisted, Unenlisted, Saved, Updated }

	public class DrawingEventArgs : EventArgs
	{
		public DrawingEventArgs(DrawingAction action, int dwgId)
		{
			Action = action;
			DwgId = dwgId;
		}

		public DrawingAction Action { get; private set; }
		public int DwgId { get; private set; }
	}

	public class DrawingBlobMergeEventArgs : EventArgs
	{
		public DrawingBlobMergeEventArgs(int dwgId, PnPSyncConflicts conflicts)
		{
			DwgId = dwgId;
			Conflicts = conflicts;
		}

		public int DwgId { get; private set; }
		/// <summary>
		/// This is the whole collection built up by the caller, not just this merge's entries. The
		/// event is raised only when the merge added at least one conflict.
		/// </summary>
		public PnPSyncConflicts Conflicts { get; private set; }
	}

	public class ErrorOccurredEventArgs : EventArgs
	{
		public ErrorOccurredEventArgs(string message, Exception error)
		{
			Message = message;
			Error = error;
		}

		public string Message { get; private set; }
		/// <summary>
		/// When a drawing file cannot be updated, this holds the exception caught from
		/// UpdateDrawingFile.
		/// </summary>
		public Exception Error { get; private set; }
	}

	/// <summary>
	/// Decides a conflict met while merging a drawing's data copy into the project database: true takes the
	/// drawing's values, false keeps the project's.
	/// </summary>
	public abstract class DrawingBlobMergeConflictResolver
	{
		/// <summary>
		/// Asked only for rows that changed on both sides with different values. The conflict is
		/// recorded whether the answer is true or false. With no resolver set, the cache keeps its
		/// values.
		/// </summary>
		public abstract bool TakeDrawingValues(PnPSyncConflict conflict);
	}

	public delegate void DataLinkEventHandler(object sender, DataLinkEventArgs e);
	public delegate void TagRegistryEventHandler(object sender, TagRegistryEventArgs e);
	public delegate void AuditionEventHandler(object sender, AuditionEventArgs e);
	public delegate void DrawingEventHandler(object sender, DrawingEventArgs e);
	public delegate void BlobMergingEventHandler(object sender, DrawingBlobMergeEventArgs e);
	public delegate void ErrorOccurredEventHandler(object sender, ErrorOccurredEventArgs e);
}
