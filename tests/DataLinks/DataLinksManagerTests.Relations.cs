/*
 * Exercises the manager's cross-object features against the pump schema and enlisted drawing the
 * constructor builds: relationships between linked rows, tag registries and duplicate detection,
 * the data blob written into a drawing and synced back, updating drawings from files or from a
 * second manager, link audits, and the operation events. Each test starts from a fresh cache file
 * and creates pumps through NewPump. Results are checked through events collected into lists, and
 * the handler is subscribed before the step under test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Xunit;

namespace Tests.DataLinks
{
	public partial class DataLinksManagerTests
	{
		[Fact]
		public void RelatedObjectsFindEachOtherUntilUnrelated()
		{
			PpObjectId a, b;
			// Two pumps give two rows; the object ids a and b serve the object-level calls, and
			// the row ids serve the row-level ones.
			int rowA = NewPump("P-1", out a), rowB = NewPump("P-2", out b);
			List<DataLinkEventArgs> events = new List<DataLinkEventArgs>();
			// Subscribing before Relate lets the test find the RelationshipCreated event among any
			// others raised.
			m_dlm.DataLinkOperationOccurred += (s, e) => events.Add(e);
			m_dlm.Relate("Feeds", "Source", a, "Target", b);
			DataLinkEventArgs created = events.Find(e => e.Action == DataLinkAction.RelationshipCreated);
			Assert.True(created.Relationship.RelationshipId > 0);
			// The relationship stores the rows in the order their objects were passed, Source
			// first.
			Assert.Equal(new[] { rowA, rowB }, new[] { created.Relationship.RowId1, created.Relationship.RowId2 });
			Assert.Equal(new[] { b }, m_dlm.GetRelatedAcPpObjectIds(a));
			// Looking from rowB in its Target role towards Source finds rowA, and the swapped
			// roles find nothing, so the lookup depends on direction.
			Assert.Equal(new[] { rowA }, m_dlm.GetRelatedRowIds("Feeds", "Target", rowB, "Source"));
			Assert.Empty(m_dlm.GetRelatedRowIds("Feeds", "Source", rowB, "Target"));
			// Unrelate is given the rows in reverse order and still removes the pair; a second
			// Unrelate, by object ids, then has nothing to remove and throws.
			m_dlm.Unrelate(rowB, rowA);
			Assert.Empty(m_dlm.GetRelatedAcPpObjectIds(a));
			Assert.Throws<DLException>(() => m_dlm.Unrelate(a, b));
		}

		[Fact]
		public void TagRegistryFindsRowsByTagAndReportsDuplicates()
		{
			PpObjectId oid;
			int row = NewPump("P-1", out oid);
			// The registry has to exist before a column is enlisted in it; enlisting into an
			// unknown name throws, as the last line checks.
			m_dlm.CreateTagRegistry("Tags");
			m_dlm.EnlistColumnInTagRegistry("Tags", "Pump", "Tag");
			Assert.True(m_dlm.TagRegistryNames.Contains("Tags"));
			Assert.Equal(new KeyValuePair<string, string>("Pump", "Tag"), m_dlm.GetTagEnlistedColumns("Tags")[0]);
			Assert.Equal(row, m_dlm.FindRowByTag("Tags", "P-1"));
			Assert.Equal(-1, m_dlm.FindRowByTag("Tags", "P-9"));
			// A tag already held by the same row comes back unchanged.
			Assert.Equal("P-1", m_dlm.GetCandidateTag("Tags", "Pump", "Tag", row, "P-1"));
			// other is a second pump with the same tag P-1, so its candidate becomes P-1-1 and the
			// audit has a duplicate to report.
			int other = NewPump("P-1", out oid);
			Assert.Equal("P-1-1", m_dlm.GetCandidateTag("Tags", "Pump", "Tag", other, "P-1"));
			List<TagRegistryEventArgs> reported = new List<TagRegistryEventArgs>();
			m_dlm.TagRegistryEventOccurred += (s, e) => reported.Add(e);
			// The audit raises one event per row sharing the duplicated tag, expected in row
			// order, each with the DLM_DUPLICATED_TAG status.
			m_dlm.AuditTagRegistry("Tags");
			Assert.Equal(new[] { row, other }, reported.ConvertAll(e => e.RowId));
			Assert.All(reported, e => Assert.Equal(DataLinksManager.DLM_DUPLICATED_TAG, e.Status));
			Assert.Throws<DLException>(() => m_dlm.EnlistColumnInTagRegistry("None", "Pump", "Tag"));
		}

		[Fact]
		public void DrawingBlobIsSavedReadBackAndSyncedWithAConflict()
		{
			PpObjectId oid;
			int row = NewPump("P-1", out oid);
			// Changes are accepted before the first UpdateDrawing, which is expected to report no
			// conflicts; conflicts starts null and is filled by that call.
			m_dlm.AcceptChanges();
			PnPSyncConflicts conflicts = null;
			m_dlm.UpdateDrawing(m_db, "a.dwg", ref conflicts);
			Assert.Equal(0, conflicts.Count);
			string file = Path.Combine(m_dir, "a.dwg");
			// Saving and reading the file into a second Database gives a separate copy, and its
			// embedded blob is checked below.
			m_db.SaveAs(file, DwgVersion.Current);

			Database reread = new Database(false, true);
			reread.ReadDwgFile(file, FileShare.Read, true, null);
			Assert.True(DataLinksManager.DrawingHasBlob(reread));
			// A new drawing that never went through UpdateDrawing has no blob.
			Assert.False(DataLinksManager.DrawingHasBlob(new Database(true, true)));
			// The save timestamp GUID the cache holds for the drawing matches the one read from
			// the file, and the title comes out as the file name without its extension.
			Assert.Equal(m_dlm.GetDwgSaveTimestampGuidFromCache(m_dwgId), DataLinksManager.GetDwgSaveTimestampGuidFromDrawing(reread));
			Assert.Equal("P-1", m_dlm.ReadCacheBlob(reread).GetRow(row)["Tag"]);
			Assert.Equal(oid.ObjectKey, m_dlm.GetDrawingBlobDatabase(reread).Tables["PnPDataLinks"].Select()[0]["ObjectKey"]);
			Assert.Equal("a", DataLinksManager.GetTitleFromDrawing(reread));

			// The cache takes the open drawing's data again: the file read before is no longer its last copy.
			m_dlm.UpdateDrawing(m_db, "a.dwg", ref conflicts);
			// The edit to P-9 is made in the cache only, after the file copy was written.
			m_dlm.SetProperties(row, S("Tag"), S("P-9"));
			int merging = 0;
			m_dlm.BlobMerging += (s, e) => merging++;
			// Updating from the older file copy reports SYNC_ROW_CHANGED_ON_BOTH_SIDES with the
			// row id as its data, raises BlobMerging once and leaves the cache's P-9 in place.
			m_dlm.UpdateDrawing(reread, "a.dwg", ref conflicts);
			Assert.Equal(PnPSyncConflict.SYNC_ROW_CHANGED_ON_BOTH_SIDES, conflicts[0].Status);
			Assert.Equal(row, conflicts[0].Data);
			Assert.Equal(1, merging);
			Assert.Equal("P-9", m_dlm.GetProperties(row, S("Tag"), true)[0]);
		}

		[Fact]
		public void DrawingsUpdatedFromTheirFilesAndFromAnotherManager()
		{
			PpObjectId oid;
			int row = NewPump("P-1", out oid);
			PnPSyncConflicts conflicts = null;
			m_dlm.UpdateDrawing(m_db, "a.dwg", ref conflicts);
			m_db.SaveAs(Path.Combine(m_dir, "a.dwg"), DwgVersion.Current);
			// With m_db unenlisted, UpdateDrawings works by file name against the copy just saved,
			// and it is expected to return nothing.
			m_dlm.UnenlistDrawing(m_db);
			Assert.Empty(m_dlm.UpdateDrawings(new System.Collections.Specialized.StringCollection { "a.dwg" }, ref conflicts));

			using (DataLinksManager other = DataLinksManager.Create(Path.Combine(m_dir, "o.dcf"), null))
			{
				// The second manager needs its own Pump class, here with no Equipment parent,
				// before it can take the row from the first.
				PnPTable pump = new PnPTable("Pump", other.GetPnPDatabase().Tables[PnPDatabase.PnPBase], false);
				pump.Columns.Add(new PnPColumn("Tag", typeof(string), 255));
				other.GetPnPDatabase().Tables.Add(pump);
				Database copy = new Database(true, true);
				// The copy gets m_db's fingerprint GUID, so it matches the drawing the first
				// manager holds as m_dwgId.
				copy.FingerprintGuid = m_db.FingerprintGuid;
				other.AddDrawing(copy, "a.dwg", true);
				PnPRowIdArray here = new PnPRowIdArray(), there = new PnPRowIdArray();
				here.AddLast(other.GetDrawingId(copy));
				there.AddLast(m_dwgId);
				// here holds the drawing's id in other, and there holds the id of the same drawing
				// in m_dlm; after the update, other holds the pump under the same row id.
				Assert.Empty(other.UpdateDrawings(here, m_dlm, there, ref conflicts));
				Assert.Equal("P-1", other.GetProperties(row, S("Tag"), true)[0]);
				other.Close();
			}
		}

		[Fact]
		public void AuditsReportLinksToMissingRows()
		{
			PpObjectId oid;
			int row = NewPump("P-1", out oid);
			List<AuditionEventArgs> audits = new List<AuditionEventArgs>();
			m_dlm.AuditionEventOccurred += (s, e) => audits.Add(e);
			// Auditing the intact drawing raises nothing.
			m_dlm.AuditDrawing(m_db);
			Assert.Empty(audits);
			// Deleting the row directly in the database leaves the object's link dangling;
			// AuditLinks reports that row, and afterwards the object has no links.
			m_dlm.GetPnPDatabase().GetRow(row).Delete();
			m_dlm.AuditLinks();
			Assert.Equal(row, audits[0].RowId);
			Assert.False(m_dlm.HasLinks(oid));
		}

		/// <summary>
		/// Reads a.dwg into a new Database, first saving m_db over it when saveFirst is true; with
		/// false the file must already exist.
		/// </summary>
		Database ReadAgain(bool saveFirst)
		{
			string file = Path.Combine(m_dir, "a.dwg");
			if (saveFirst)
				m_db.SaveAs(file, DwgVersion.Current);
			Database reread = new Database(false, true);
			reread.ReadDwgFile(file, FileShare.Read, true, null);
			return reread;
		}

		[Fact]
		public void LinksHoldInADrawingReadAgainFromItsFile()
		{
			PpObjectId oid;
			int row = NewPump("P-1", out oid);
			Database reread = ReadAgain(true);
			// Once the reread drawing is enlisted, its links resolve: the audit stays silent and
			// the object id still finds the row.
			m_dlm.EnlistDrawing(reread, true);
			List<AuditionEventArgs> audits = new List<AuditionEventArgs>();
			m_dlm.AuditionEventOccurred += (s, e) => audits.Add(e);
			m_dlm.AuditDrawing(reread);
			Assert.Empty(audits);
			Assert.Equal(row, m_dlm.FindAcPpRowId(oid));
		}

		[Fact]
		public void DrawingAddedAgainMergesOntoItsOwnRows()
		{
			PpObjectId oid;
			NewPump("P-1", out oid);
			Database reread = ReadAgain(true);
			PnPSyncConflicts conflicts = null;
			// The cache is refreshed from m_db after the save, and then the file copy is added; it
			// gets the existing drawing id and its pump is not added a second time.
			m_dlm.UpdateDrawing(m_db, "a.dwg", ref conflicts);
			m_dlm.AddDrawing(reread, Path.Combine(m_dir, "a.dwg"), true);
			Assert.Equal(m_dwgId, m_dlm.GetDrawingId(reread));
			Assert.Single(m_dlm.GetPnPDatabase().Tables["Pump"].Select());
		}

		[Fact]
		public void UpdatingAnUnchangedDrawingKeepsTheAcceptedValues()
		{
			PpObjectId oid;
			// L-20 is the tag saved to the file; the cache then moves to L-21 and accepts it while
			// the drawing is unenlisted.
			int row = NewPump("L-20", out oid);
			m_db.SaveAs(Path.Combine(m_dir, "a.dwg"), DwgVersion.Current);
			m_dlm.UnenlistDrawing(m_db);
			m_dlm.SetProperties(row, S("Tag"), S("L-21"));
			m_dlm.AcceptChanges();
			PnPSyncConflicts conflicts = null;
			// Updating from the unchanged file keeps L-21 in the cache, and the blob read from the
			// file afterwards holds L-21 too.
			m_dlm.UpdateDrawings(S("a.dwg"), ref conflicts);
			Assert.Equal("L-21", m_dlm.GetProperties(row, S("Tag"), true)[0]);
			Assert.Equal("L-21", m_dlm.ReadCacheBlob(ReadAgain(false)).GetRow(row)["Tag"]);
		}

		[Fact]
		public void OperationEventsForRulesAndTheirSuspension()
		{
			List<DataLinkEventArgs> events = new List<DataLinkEventArgs>();
			m_dlm.DataLinkOperationOccurred += (s, e) => events.Add(e);
			PpObjectId a, b;
			int rowA = NewPump("P-1", out a);
			Assert.Equal(DataLinkAction.RowCreated, events[0].Action);
			Assert.Equal(rowA, events[0].RowId);
			// While events are suspended, creating a second pump raises nothing, so the list still
			// holds only the first RowCreated.
			m_dlm.SuspendOperationOccuredEventHandling();
			int rowB = NewPump("P-2", out b);
			Assert.Single(events);
			m_dlm.ResumeOperationOccuredEventHandling();
			// With the rows related, the first event after changing rowA's Tag is expected to be
			// AcquisitionRuleValueChanged, carrying the relationship of rowA and rowB.
			m_dlm.Relate(rowA, rowB);
			events.Clear();
			m_dlm.SetProperties(rowA, S("Tag"), S("P-3"));
			Assert.Equal(DataLinkAction.AcquisitionRuleValueChanged, events[0].Action);
			Assert.Equal(new[] { rowA, rowB }, new[] { events[0].Relationship.RowId1, events[0].Relationship.RowId2 });
		}
	}
}
