/*
 * Each test gets a new temporary folder holding a project cache file. Under the base table the
 * cache has an Equipment class with Tag and a Pump class under Equipment that adds Flow, and one
 * new drawing is enlisted as a.dwg with changes accepted. Dispose closes the manager and deletes
 * the folder. The helpers add a bare Xrecord to the named objects dictionary as the object to link
 * and turn it into a pump row through CreateLinkSetProperties. The tests cover the cache file's
 * lifecycle, drawing enlistment, the folder and item tree, property reads in current and accepted
 * versions, and lookups between objects and rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Xunit;

namespace Tests.DataLinks
{
	public partial class DataLinksManagerTests : IDisposable
	{
		/// <summary>
		/// The GUID in the name gives each test instance its own folder.
		/// </summary>
		readonly string m_dir = Path.Combine(Path.GetTempPath(), "dltest" + Guid.NewGuid().ToString("N"));
		readonly DataLinksManager m_dlm;
		readonly Database m_db = new Database(true, true);
		/// <summary>
		/// The drawing id of m_db in the cache, read once in the constructor.
		/// </summary>
		readonly int m_dwgId;

		public DataLinksManagerTests()
		{
			Directory.CreateDirectory(m_dir);
			m_dlm = DataLinksManager.Create(Path.Combine(m_dir, "p.dcf"), new PnPDatabaseLink());
			PnPDatabase pdb = m_dlm.GetPnPDatabase();
			PnPTable equipment = new PnPTable("Equipment", pdb.Tables[PnPDatabase.PnPBase], true);
			equipment.Columns.Add(new PnPColumn("Tag", typeof(string), 255));
			pdb.Tables.Add(equipment);
			PnPTable pump = new PnPTable("Pump", equipment, false);
			pump.Columns.Add(new PnPColumn("Flow", typeof(double), -1));
			pdb.Tables.Add(pump);
			// m_db is enlisted read-write under the full path of a.dwg, the file the Relations
			// tests save to.
			m_dlm.AddDrawing(m_db, Path.Combine(m_dir, "a.dwg"), true);
			m_dwgId = m_dlm.GetDrawingId(m_db);
			// Accepting here makes this schema and drawing the accepted state that later reads of
			// accepted values start from.
			m_dlm.AcceptChanges();
		}

		public void Dispose()
		{
			m_dlm.Close();
			m_dlm.Dispose();
			Directory.Delete(m_dir, true);
		}

		/// <summary>
		/// Adds an empty Xrecord to the named objects dictionary under a new GUID key and returns
		/// its id as an object to link.
		/// </summary>
		ObjectId NewObject(Database db)
		{
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
				return nod.SetAt(Guid.NewGuid().ToString(), new Xrecord());
			}
		}

		/// <summary>
		/// Builds a StringCollection from its arguments, the form in which the property calls take
		/// names and values.
		/// </summary>
		static StringCollection S(params string[] s)
		{
			StringCollection c = new StringCollection();
			c.AddRange(s);
			return c;
		}

		/// <summary>
		/// Links a new object in m_db as a Pump with the given Tag and returns its row id; oid gets
		/// the first object id the row maps to.
		/// </summary>
		int NewPump(string tag, out PpObjectId oid)
		{
			int row = m_dlm.CreateLinkSetProperties(NewObject(m_db), "Pump", S("Tag"), S(tag));
			oid = new List<PpObjectId>(m_dlm.FindAcPpObjectIds(row))[0];
			return row;
		}

		[Fact]
		public void ManagerIsCreatedOnANewCacheFileAndOpenedAgain()
		{
			string dcf = Path.Combine(m_dir, "q.dcf");
			using (DataLinksManager dlm = DataLinksManager.Create(dcf, null))
			{
				Assert.Equal(dcf, dlm.Name);
				Assert.True(dlm.HandlingDrawingEvents);
				dlm.CreateFolder(null, "Kept");
				// Kept is accepted and Pending is only created; both are expected in the file when
				// it is opened again, and RejectChanges then drops only Pending.
				dlm.AcceptChanges();
				dlm.CreateFolder(null, "Pending");
				dlm.Close();
				// After Close even Name throws ObjectDisposedException, and the using block still
				// disposes the manager afterwards.
				Assert.Throws<ObjectDisposedException>(() => dlm.Name);
			}
			DataLinksManager again = DataLinksManager.GetManager(dcf, "user", "pwd");
			Assert.True(again.GetFolderId("Kept") > 0);
			Assert.True(again.GetFolderId("Pending") > 0);
			again.RejectChanges();
			Assert.True(again.GetFolderId("Pending") <= 0);
			again.Close();
			// GetManager throws DLException for a cache file that does not exist.
			Assert.Throws<DLException>(() => DataLinksManager.GetManager(Path.Combine(m_dir, "none.dcf"), null, null));
		}

		[Fact]
		public void DrawingIsAddedFoundByDatabaseAndGuidAndRemoved()
		{
			Assert.True(m_dwgId > 0);
			Assert.True(m_dlm.IsDrawingEnlistedAsReadWrite(m_db));
			Assert.Equal(m_dwgId, m_dlm.GetDrawingId(m_db.FingerprintGuid));
			Assert.Equal(m_db.FingerprintGuid, m_dlm.GetDrawingGuid(m_dwgId));
			Assert.Same(m_db, m_dlm.GetDrawing(m_dwgId));
			Database readOnly = new Database(true, true);
			// false enlists the drawing read-only, as the next assert checks.
			m_dlm.AddDrawing(readOnly, "b.dwg", false);
			Assert.False(m_dlm.IsDrawingEnlistedAsReadWrite(readOnly));
			m_dlm.UnenlistDrawing(readOnly);
			Assert.Null(m_dlm.GetDrawing(m_dlm.GetDrawingId(readOnly)));
			// After removal by fingerprint GUID the id lookup gives -1, the same as for a null
			// Database.
			m_dlm.RemoveDrawing(m_db.FingerprintGuid);
			Assert.Equal(-1, m_dlm.GetDrawingId(m_db));
			Assert.Equal(-1, m_dlm.GetDrawingId((Database)null));
		}

		[Fact]
		public void ItemsAndFoldersFormATree()
		{
			int a = m_dlm.CreateFolder(null, "A");
			// A folder's GUID is read from its drawing properties under PnPDrawingGuid and serves
			// as the parent key.
			string guidA = m_dlm.GetDrawingProperties(a).Find(p => p.Key == "PnPDrawingGuid").Value;
			int b = m_dlm.CreateFolder(guidA, "B");
			Assert.True(b > 0);
			// A second B under the same parent, or a parent GUID that is unknown, gives a negative
			// id rather than an exception.
			Assert.True(m_dlm.CreateFolder(guidA, "B") < 0);
			Assert.True(m_dlm.CreateFolder("{unknown}", "C") < 0);
			// Folders are found by a backslash path from the root or by their GUID.
			Assert.Equal(b, m_dlm.GetFolderId("A\\B"));
			Assert.Equal(a, m_dlm.GetFolderId(guidA));
			int item = m_dlm.CreateItem("MISC", "notes.txt");
			Assert.Contains(item, m_dlm.GetItemIdsByType("MISC"));
			m_dlm.SetItemParent(item, guidA);
			// The children are expected as folder b, then the item moved under A.
			Assert.Equal(new[] { b, item }, m_dlm.GetChildrenItemIds(guidA));
			m_dlm.RemoveItem(item);
			Assert.Equal(new[] { b }, m_dlm.GetChildrenItemIds(guidA));
			Assert.Throws<DLException>(() => m_dlm.SetItemParent(b, "{unknown}"));
		}

		[Fact]
		public void LinkPropertiesReadBackInCurrentAndAcceptedVersions()
		{
			PpObjectId oid;
			int row = NewPump("P-1", out oid);
			// Before any accept, the accepted version (false) of a new row's Tag is an empty
			// string, not null.
			Assert.Equal("", m_dlm.GetProperties(row, S("Tag"), false)[0]);
			m_dlm.AcceptChanges();
			// Values are set by object id and passed as strings even for the double Flow, which
			// reads back as 1.5.
			m_dlm.SetProperties(oid, S("Tag", "Flow"), S("P-2", "1.5"));
			Assert.Equal(new[] { "P-2", "1.5" }, m_dlm.GetProperties(oid, S("Tag", "Flow"), true).Cast());
			Assert.Equal("P-1", m_dlm.GetProperties(row, S("Tag"), false)[0]);
			// RejectChanges restores P-1 from the accepted version.
			m_dlm.RejectChanges();
			Assert.Equal("P-1", m_dlm.GetProperties(row, S("Tag"), true)[0]);
			m_dlm.SetProperties(row, S("Tag"), S("P-3"));
			// Accepting for this one drawing id makes P-3 the accepted value.
			m_dlm.AcceptChanges(m_dwgId);
			Assert.Equal("P-3", m_dlm.GetProperties(row, S("Tag"), false)[0]);
			Assert.Contains(new KeyValuePair<string, string>("Tag", "P-3"), m_dlm.GetAllProperties(oid, true));
			Assert.Equal("Pump", m_dlm.GetObjectClassname(oid));
			// Equipment is refused as a link class with InvalidClassName, while its subclass Pump
			// is accepted.
			DLException e = Assert.Throws<DLException>(() => m_dlm.CreateLink(NewObject(m_db), "Equipment"));
			Assert.Equal(DLStatus.InvalidClassName, e.ErrorCode);
		}

		[Fact]
		public void ObjectRowAndRowObjects()
		{
			PpObjectId oid;
			int row = NewPump("P-1", out oid);
			// The object id carries the id of the drawing it lives in.
			Assert.Equal(m_dwgId, oid.DwgId);
			Assert.Equal(row, m_dlm.FindAcPpRowId(oid));
			// Selecting by Equipment finds the Pump row, so selection covers subclasses; an
			// unknown class name gives an empty result, not an exception.
			Assert.Equal(new[] { row }, m_dlm.SelectAcPpRowIds(m_dwgId, "Equipment"));
			Assert.Empty(m_dlm.SelectAcPpRowIds(m_dwgId, PnPDatabase.PnPBase + "X"));
			Assert.Equal(new[] { oid }, m_dlm.SelectAcPpObjectIds(m_dlm.SelectAcPpRowIds(m_dwgId)));
			Assert.True(m_dlm.HasLinksInDwg(row, m_dwgId));
			// Content is reported per class: Pump has a row, while Equipment has none of its own.
			Assert.True(m_dlm.GetClassesWithContent(null, false)["Pump"]);
			Assert.False(m_dlm.GetClassesWithContent(null, false)["Equipment"]);
			// JoinWithDrawingInfo adds drawing columns such as Dwg Name to a class query.
			PnPQueryResults joined = new PnPQuery(m_dlm.GetPnPDatabase(), new PnPQueryDefinition(S("PnPID", "Dwg Name"),
				DataLinksManager.JoinWithDrawingInfo(new PnPTableQuerySpecification("Pump")))).Execute();
			Assert.True(joined.Next());
			Assert.Equal(new object[] { row, "a.dwg" }, new[] { joined.CurrentRow["PnPID"], joined.CurrentRow["Dwg Name"] });
			// An object that is already linked cannot be linked again.
			Assert.Throws<DLException>(() => m_dlm.CreateLink(oid, "Pump"));
			// Unlink with true also deletes the row.
			m_dlm.Unlink(oid, true);
			Assert.Equal(-1, m_dlm.FindAcPpRowId(oid));
			Assert.Null(m_dlm.GetPnPDatabase().GetRow(row));
		}

		[Fact]
		public void PropertyNameTheClassDoesNotHaveIsPassedOver()
		{
			PpObjectId oid;
			int row = NewPump("P-1", out oid);
			// Unknown names are passed over: Nope reads back null while Tag is set, and
			// HasProperty matches the name without regard to case.
			m_dlm.SetProperties(row, S("Nope", "Tag"), S("x", "P-5"));
			Assert.Equal(new[] { null, "P-5" }, m_dlm.GetProperties(row, S("Nope", "Tag"), true).Cast());
			Assert.False(m_dlm.HasProperty(row, "Nope"));
			Assert.True(m_dlm.HasProperty(oid, "tag"));
		}
	}

	static class StringCollectionExtensions
	{
		/// <summary>
		/// Copies the collection into a string array so Assert.Equal can compare it element by
		/// element.
		/// </summary>
		public static string[] Cast(this StringCollection c)
		{
			string[] a = new string[c.Count];
			c.CopyTo(a, 0);
			return a;
		}
	}
}
