// The data layer's database: class tables that derive from one another, kept in a SQLite file (or in memory)
// through Mono.Data.Sqlite. Row ids are unique across the database; every change is pending until accepted or rejected.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Mono.Data.Sqlite;

namespace Autodesk.ProcessPower.DataObjects
{
	public enum PnPDatabaseMode { ReadOnlyMode, WriteMode, eOpenExlusiveReadWrite }

	public enum PnPCompletionStatus { Error, ProjectErrorConsolidatedDisconnect }

	/// <summary>
	/// The engine behind a database: a local SQLite file or an in-memory copy.
	/// </summary>
	public class PnPDbEngine
	{
		internal PnPDbEngine(bool isLocal) { IsLocalDatabase = isLocal; }
		public bool IsLocalDatabase { get; private set; }
	}

	/// <summary>
	/// Each instance owns one SQLite connection and a row cache. A row's columns are spread over
	/// its class table and every base table, linked by PnPID, while [PnP$Rows] records each row's
	/// class and pending state.
	/// </summary>
	public class PnPDatabase : IDisposable
	{
		public static string PnPBase = "PnPBase";
		public static string ID = "PnPID";
		public static string PnPID = "PnPID";
		public static string DisplayNameAttribute = "DisplayName";
		public static int MaxColumnNameLength = 64;
		public static int MaxStringValueLength = 255;

		// Row states kept in [PnP$Rows].
		internal const int Unchanged = 0, Added = 1, Modified = 2, Deleted = 3;

		SqliteConnection m_conn;
		readonly string m_path;
		readonly PnPTables m_tables;
		/// <summary>
		/// Holds one PnPRow object per row id, so repeated loads of a row share one object. Forget
		/// drops an entry, and the row is then built again on its next load.
		/// </summary>
		readonly Dictionary<int, PnPRow> m_cache = new Dictionary<int, PnPRow>();

		/// <summary>
		/// A null path gives an in-memory database. With create false, a missing file throws before
		/// any connection opens. The bookkeeping tables are created only if absent, so opening an
		/// existing file keeps its contents.
		/// </summary>
		PnPDatabase(string path, bool create)
		{
			m_path = path;
			if (path != null && !create && !File.Exists(path))
				throw new FileNotFoundException(path);
			m_conn = new SqliteConnection("Data Source=" + (path ?? ":memory:") + ";Version=3");
			m_conn.Open();
			Exec("CREATE TABLE IF NOT EXISTS [PnP$Tables] (Name TEXT PRIMARY KEY COLLATE NOCASE, BaseName TEXT, IsAbstract INTEGER, Seq INTEGER)");
			Exec("CREATE TABLE IF NOT EXISTS [PnP$Columns] (TableName TEXT COLLATE NOCASE, Name TEXT COLLATE NOCASE, Type TEXT, Length INTEGER, Flags INTEGER)");
			Exec("CREATE TABLE IF NOT EXISTS [PnP$Attributes] (TableName TEXT COLLATE NOCASE, ColumnName TEXT COLLATE NOCASE, Name TEXT, Value TEXT, Type TEXT)");
			// Holds every row's id, class name and state (0 to 3, as above). AUTOINCREMENT keeps
			// SQLite from handing out an id again after its row is deleted.
			Exec("CREATE TABLE IF NOT EXISTS [PnP$Rows] (PnPID INTEGER PRIMARY KEY AUTOINCREMENT, [PnP$Class] TEXT, [PnP$State] INTEGER)");
			// Holds the accepted value of each column of a changed row, one entry per column.
			// MarkChanged writes these entries and Accept or Reject removes them.
			Exec("CREATE TABLE IF NOT EXISTS [PnP$Original] (PnPID INTEGER, ColumnName TEXT COLLATE NOCASE, Value)");
			// Logs the tables and columns added since the last accept, in Seq order.
			// RejectSchemaChanges walks this log from newest to oldest.
			Exec("CREATE TABLE IF NOT EXISTS [PnP$SchemaChanges] (Seq INTEGER PRIMARY KEY AUTOINCREMENT, TableName TEXT, ColumnName TEXT)");
			RelationshipTypes = new PnPRelationshipTypes(this);
			m_tables = new PnPTables(this);
			m_tables.Load();
			// A fresh database gets the abstract root PnPBase with its system PnPID column.
			// Emptying the change log straight after means HasChanges reports no schema change
			// right after opening.
			if (!m_tables.Contains(PnPBase))
			{
				PnPTable pnpBase = new PnPTable(PnPBase, null, true);
				pnpBase.Columns.Add(new PnPColumn(PnPID, typeof(int), -1) { IsSystem = true });
				m_tables.Add(pnpBase);
				AcceptSchemaChanges();
			}
			// IsLocalDatabase is true only for a file-backed database. In-memory copies opened
			// from XML report false.
			DBEngine = new PnPDbEngine(path != null);
		}

		/// <summary>Creates (or opens) the database file at path.</summary>
		public static PnPDatabase Create(string path) { return new PnPDatabase(path, true); }

		/// <summary>Opens an existing database file.</summary>
		public static PnPDatabase Open(string path) { return new PnPDatabase(path, false); }

		/// <summary>
		/// Opens an in-memory database filled from the XML that WriteXml wrote (path is where it came from).
		/// </summary>
		public static PnPDatabase Open(string path, Stream xml)
		{
			// Builds a fresh in-memory database, so the rows read keep exactly the ids in the XML
			// without meeting older rows. ReadXml accepts them, so the copy starts with no pending
			// changes.
			PnPDatabase db = new PnPDatabase(null, true);
			db.ReadXml(xml);
			return db;
		}

		public PnPTables Tables { get { return m_tables; } }
		public PnPRelationshipTypes RelationshipTypes { get; private set; }
		public PnPDbEngine DBEngine { get; private set; }
		public bool UsingPersistentLocalCache { get { return m_path != null; } }

		#region SQL helpers
		internal SqliteCommand Command(string sql, object[] args)
		{
			if (m_conn == null) throw new ObjectDisposedException(typeof(PnPDatabase).Name);
			SqliteCommand cmd = m_conn.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < args.Length; i++)
				cmd.Parameters.AddWithValue("@p" + i, ToDbValue(args[i]));
			return cmd;
		}

		internal int Exec(string sql, params object[] args)
		{
			using (SqliteCommand cmd = Command(sql, args))
				return cmd.ExecuteNonQuery();
		}

		internal object Scalar(string sql, params object[] args)
		{
			using (SqliteCommand cmd = Command(sql, args))
				return cmd.ExecuteScalar();
		}

		/// <summary>
		/// Reads every result row into memory and closes the reader before returning. Callers such
		/// as Audit can therefore run further commands, deletes included, while looping over the
		/// result.
		/// </summary>
		internal List<object[]> Query(string sql, params object[] args)
		{
			List<object[]> result = new List<object[]>();
			using (SqliteCommand cmd = Command(sql, args))
			using (SqliteDataReader rd = cmd.ExecuteReader())
			{
				while (rd.Read())
				{
					object[] vals = new object[rd.FieldCount];
					rd.GetValues(vals);
					result.Add(vals);
				}
			}
			return result;
		}

		internal List<int> QueryIds(string sql, params object[] args)
		{
			List<int> ids = new List<int>();
			foreach (object[] r in Query(sql, args))
				ids.Add(Convert.ToInt32(r[0]));
			return ids;
		}

		internal SqliteTransaction BeginTransaction() { return m_conn.BeginTransaction(); }

		/// <summary>
		/// Converts values to SQLite-storable forms: null or DBNull becomes DBNull.Value, true
		/// becomes 1L, a Guid becomes upper-case braced text, a DateTime becomes round-trip "o"
		/// text and an enum becomes its integer. Anything else passes through unchanged.
		/// </summary>
		internal static object ToDbValue(object v)
		{
			if (v == null || v is DBNull) return DBNull.Value;
			if (v is bool) return (bool)v ? 1L : 0L;
			if (v is Guid) return ((Guid)v).ToString("B").ToUpperInvariant();
			if (v is DateTime) return ((DateTime)v).ToString("o", CultureInfo.InvariantCulture);
			if (v is Enum) return Convert.ToInt64(v);
			return v;
		}

		/// <summary>Converts a stored or given value to the column's type; null becomes DBNull.</summary>
		internal static object FromDbValue(object v, Type type)
		{
			if (v == null || v is DBNull) return DBNull.Value;
			// A value already of the column's type, or any value when no type is given, is
			// returned unchanged.
			if (type == null || type.IsInstanceOfType(v)) return v;
			// Empty text clears a non-text column: "" for an int column gives DBNull, while "" for
			// a string column stays "".
			if (v is string && ((string)v).Length == 0 && type != typeof(string)) return DBNull.Value;
			if (type == typeof(bool))
			{
				bool b;
				if (v is string && bool.TryParse((string)v, out b)) return b;
				// Text such as "True" or "false" parses as a bool, and anything else is read as a
				// number. For example, "1" gives 1, which is true, while "yes" throws
				// FormatException.
				return Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
			}
			if (type == typeof(Guid)) return new Guid(Convert.ToString(v, CultureInfo.InvariantCulture));
			// RoundtripKind reads the "o" text written by ToDbValue back with the same
			// DateTimeKind.
			if (type == typeof(DateTime)) return DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (type == typeof(string)) return Convert.ToString(v, CultureInfo.InvariantCulture);
			if (type == typeof(byte[])) return v;
			// All other types go through ChangeType with the invariant culture. For example, a
			// stored long 42 becomes int 42 for an int column, and "3.5" becomes 3.5 for a double;
			// text that cannot convert throws.
			return Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
		}
		#endregion

		#region Identifiers and literals
		/// <summary>Compares two identifiers as the database does: without regard to case. 0 means the same.</summary>
		public static int CompareIdentifiers(string a, string b)
		{
			// Returns less than, equal to or greater than zero, as string.Compare does.
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public static string ToSQLIdentifier(string name)
		{
			// Brackets the name and doubles any "]" inside it, so "a]b" becomes "[a]]b]".
			return "[" + name.Replace("]", "]]") + "]";
		}

		public static string ToSQLLiteral(object value)
		{
			object v = ToDbValue(value);
			if (v is DBNull) return "NULL";
			// Text goes through ToDbValue first, then gets single quotes with inner quotes
			// doubled, so it's becomes 'it''s'. Numbers are written in the invariant culture, and
			// true becomes 1 by way of ToDbValue.
			if (v is string) return "'" + ((string)v).Replace("'", "''") + "'";
			if (v is IFormattable) return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
			return "'" + v.ToString().Replace("'", "''") + "'";
		}
		#endregion

		#region Rows
		/// <summary>The row with this id in any table, or null.</summary>
		public PnPRow GetRow(int rowId)
		{
			// Rows in state 3 are skipped, so a row that is deleted but not yet accepted gives
			// null here while GetRowState still reports 3. A class missing from the tables also
			// gives null.
			object cls = Scalar("SELECT [PnP$Class] FROM [PnP$Rows] WHERE PnPID=@p0 AND [PnP$State]<>3", rowId);
			if (cls == null) return null;
			PnPTable table = m_tables[(string)cls];
			return table == null ? null : table.LoadRow(rowId);
		}

		internal int GetRowState(int rowId)
		{
			object st = Scalar("SELECT [PnP$State] FROM [PnP$Rows] WHERE PnPID=@p0", rowId);
			// Returns -1 for an id with no entry in [PnP$Rows]. MergeRows and ReadXml use this to
			// tell an unknown id (-1) from a row that exists or is pending deletion (0 or more).
			return st == null ? -1 : Convert.ToInt32(st);
		}

		internal string GetRowClass(int rowId)
		{
			return Scalar("SELECT [PnP$Class] FROM [PnP$Rows] WHERE PnPID=@p0", rowId) as string;
		}

		internal PnPRow CachedRow(int rowId, PnPTable table)
		{
			PnPRow row;
			// An entry is replaced when its table differs from the one asked for, so the cached
			// object always matches the requested class.
			if (!m_cache.TryGetValue(rowId, out row) || row.Table != table)
			{
				row = new PnPRow(table);
				row.Attach(rowId);
				m_cache[rowId] = row;
			}
			return row;
		}

		internal void Cache(PnPRow row) { m_cache[row.RowId] = row; }

		internal void Forget(int rowId) { m_cache.Remove(rowId); }

		internal IEnumerable<int> CachedIds { get { return m_cache.Keys; } }

		/// <summary>Keeps the accepted values of an unchanged row before its first change, and marks it.</summary>
		internal void MarkChanged(int rowId, int newState)
		{
			int state = GetRowState(rowId);
			// On a row's first change, every column of its class, inherited and system ones
			// included, is copied to [PnP$Original]. Later changes add nothing, so the first
			// values stay the accepted ones. For example, Name "A" set to "B" and then "C" keeps
			// "A", and RejectChanges puts "A" back.
			if (state == Unchanged)
			{
				PnPTable table = m_tables[GetRowClass(rowId)];
				object[] vals = table.ReadValues(rowId);
				PnPColumns cols = table.AllColumns;
				for (int i = 0; i < cols.Count; i++)
					Exec("INSERT INTO [PnP$Original] (PnPID, ColumnName, Value) VALUES (@p0,@p1,@p2)", rowId, cols[i].Name, vals == null ? null : ToDbValue(vals[i]));
			}
			// An Added row keeps state 1, since it has no accepted version; edits after adding
			// leave it Added.
			if (state != Added)
				Exec("UPDATE [PnP$Rows] SET [PnP$State]=@p0 WHERE PnPID=@p1", newState, rowId);
		}

		/// <summary>The accepted value of a column: the kept value of a changed row, the current one otherwise.</summary>
		internal object GetAcceptedValue(int rowId, PnPColumn col)
		{
			int state = GetRowState(rowId);
			// An Added row has no accepted version and gives DBNull. An Unchanged row gives null,
			// meaning its accepted value is its current one. A changed row gives its kept value
			// converted to the column type, or DBNull if nothing was kept.
			if (state == Added) return DBNull.Value;
			if (state == Unchanged) return null;
			List<object[]> r = Query("SELECT Value FROM [PnP$Original] WHERE PnPID=@p0 AND ColumnName=@p1", rowId, col.Name);
			return r.Count == 0 ? DBNull.Value : FromDbValue(r[0][0], col.DataType);
		}

		internal void DeleteRowPhysically(int rowId)
		{
			string cls = GetRowClass(rowId);
			PnPTable table = cls == null ? null : m_tables[cls];
			// Deletes the row's entry from its class table and from each base table up to the
			// root, then removes its bookkeeping entries and its cache entry.
			for (; table != null; table = table.BaseTable)
				Exec("DELETE FROM " + ToSQLIdentifier(table.Name) + " WHERE PnPID=@p0", rowId);
			Exec("DELETE FROM [PnP$Rows] WHERE PnPID=@p0", rowId);
			Exec("DELETE FROM [PnP$Original] WHERE PnPID=@p0", rowId);
			Forget(rowId);
		}

		PnPRowIdArray ChangedIds()
		{
			PnPRowIdArray ids = new PnPRowIdArray();
			foreach (int id in QueryIds("SELECT PnPID FROM [PnP$Rows] WHERE [PnP$State]<>0"))
				ids.AddLast(id);
			return ids;
		}

		public bool HasChanges()
		{
			// Counts pending row changes and unaccepted schema changes together.
			return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM [PnP$Rows] WHERE [PnP$State]<>0")) > 0
				|| Convert.ToInt32(Scalar("SELECT COUNT(*) FROM [PnP$SchemaChanges]")) > 0;
		}

		public void AcceptChanges() { AcceptChanges(ChangedIds()); }
		public void RejectChanges() { RejectChanges(ChangedIds()); }
		public void AcceptChanges(PnPRowIdArray rowIds) { AcceptChanges(rowIds, false); }

		/// <summary>Makes the current values of the rows their accepted values; deleted rows go for good.</summary>
		public void AcceptChanges(PnPRowIdArray rowIds, bool bReleaseRows)
		{
			if (rowIds == null) return;
			// Runs in one transaction, so a failure leaves every listed row as it was. Deleted
			// rows go for good. Added and Modified rows become state 0 and lose their kept values,
			// while unchanged or unknown ids are passed over.
			using (SqliteTransaction tr = BeginTransaction())
			{
				foreach (int id in rowIds)
				{
					int state = GetRowState(id);
					if (state == Deleted)
						DeleteRowPhysically(id);
					else if (state > Unchanged)
					{
						Exec("UPDATE [PnP$Rows] SET [PnP$State]=0 WHERE PnPID=@p0", id);
						Exec("DELETE FROM [PnP$Original] WHERE PnPID=@p0", id);
					}
				}
				tr.Commit();
			}
			// Rows are dropped from the cache only after the commit.
			if (bReleaseRows) ReleaseRows(rowIds);
		}

		/// <summary>Puts the accepted values back; added rows go, deleted rows come back.</summary>
		public void RejectChanges(PnPRowIdArray rowIds)
		{
			if (rowIds == null) return;
			using (SqliteTransaction tr = BeginTransaction())
			{
				foreach (int id in rowIds)
				{
					int state = GetRowState(id);
					// Added rows are removed entirely. Modified and Deleted rows get each kept
					// value written back into the table that declares its column, with system
					// columns skipped, and return to state 0, so a deleted row shows in GetRow
					// again.
					if (state == Added)
						DeleteRowPhysically(id);
					else if (state > Unchanged)
					{
						PnPTable table = m_tables[GetRowClass(id)];
						foreach (object[] r in Query("SELECT ColumnName, Value FROM [PnP$Original] WHERE PnPID=@p0", id))
						{
							PnPColumn col = table.AllColumns[(string)r[0]];
							if (col != null && !col.IsSystem)
								Exec("UPDATE " + ToSQLIdentifier(col.Table.Name) + " SET " + ToSQLIdentifier(col.Name) + "=@p0 WHERE PnPID=@p1", r[1], id);
						}
						Exec("UPDATE [PnP$Rows] SET [PnP$State]=0 WHERE PnPID=@p0", id);
						Exec("DELETE FROM [PnP$Original] WHERE PnPID=@p0", id);
						PnPRow cached;
						// A cached PnPRow is reloaded so that it shows the restored values.
						if (m_cache.TryGetValue(id, out cached))
							cached.Reload();
					}
				}
				tr.Commit();
			}
		}

		/// <summary>Drops the rows from the row cache (they are read again when asked for).</summary>
		public void ReleaseRows(PnPRowIdArray rowIds)
		{
			if (rowIds == null) return;
			foreach (int id in rowIds)
				Forget(id);
		}
		#endregion

		#region Schema changes
		internal void LogSchemaChange(string table, string column)
		{
			// A null column means the whole table was added. It comes back as DBNull, which is not
			// a string, so RejectSchemaChanges removes the table.
			Exec("INSERT INTO [PnP$SchemaChanges] (TableName, ColumnName) VALUES (@p0,@p1)", table, column);
		}

		public void AcceptSchemaChanges()
		{
			Exec("DELETE FROM [PnP$SchemaChanges]");
		}

		/// <summary>Removes the tables and columns added since the schema changes were last accepted.</summary>
		public void RejectSchemaChanges()
		{
			// Undoes changes newest first, so columns added to a new table go before the table
			// itself. Entries for tables no longer present are passed over, and the final accept
			// empties the log.
			foreach (object[] r in Query("SELECT TableName, ColumnName FROM [PnP$SchemaChanges] ORDER BY Seq DESC"))
			{
				PnPTable table = m_tables[(string)r[0]];
				if (table == null) continue;
				if (r[1] is string)
					table.Columns.Remove((string)r[1]);
				else
					m_tables.Remove(table);
			}
			AcceptSchemaChanges();
		}
		#endregion

		#region Relationships
		/// <summary>The relationships that have the row at either end.</summary>
		public PnPRelationship[] SelectRowRelationships(int rowId)
		{
			List<PnPRelationship> rels = new List<PnPRelationship>();
			PnPTable table = m_tables[PnPRelationship.TableName];
			// An empty array is returned when the relationship table does not exist. The one
			// parameter @p0 matches the row at either end.
			if (table != null)
				foreach (PnPRow row in table.SelectWhere("RowId1=@p0 OR RowId2=@p0", null, rowId))
					rels.Add(new PnPRelationship(row));
			return rels.ToArray();
		}
		#endregion

		#region Maintenance
		public void CreateIndex(PnPTableIndex index)
		{
			PnPTable table = m_tables[index.TableName];
			List<string> cols = new List<string>();
			foreach (string c in index.Columns)
			{
				PnPColumn col = table.AllColumns[c];
				// Only columns declared by the table itself can be indexed, because inherited
				// columns are stored in their base tables' SQL tables. IF NOT EXISTS lets a
				// repeated call pass.
				if (col.Table != table)
					throw new ArgumentException("Column " + c + " is inherited by " + index.TableName);
				cols.Add(ToSQLIdentifier(c));
			}
			Exec("CREATE INDEX IF NOT EXISTS " + ToSQLIdentifier(index.Name) + " ON " + ToSQLIdentifier(table.Name) + " (" + string.Join(",", cols) + ")");
		}

		/// <summary>Copies the database file beside itself as a .bak file.</summary>
		public void BackupDatabase()
		{
			// Works only for a file-backed database and overwrites any earlier .bak file; an
			// in-memory database is left alone.
			if (m_path != null)
				File.Copy(m_path, m_path + ".bak", true);
		}

		public void Compress()
		{
			Exec("VACUUM");
		}

		/// <summary>
		/// Checks that every row has its entries in the tables of its class; with fix, rows that lack them are removed.
		/// </summary>
		public void Audit(bool fix, ref List<KeyValuePair<PnPCompletionStatus, object>> results)
		{
			if (results == null) results = new List<KeyValuePair<PnPCompletionStatus, object>>();
			// For each row, checks for an entry in its class table and in every base table. For
			// example, a row of class C deriving from B is reported when B's table lacks its
			// PnPID. An unknown class is also reported, and with fix such rows are deleted
			// physically.
			foreach (object[] r in Query("SELECT PnPID, [PnP$Class] FROM [PnP$Rows]"))
			{
				int id = Convert.ToInt32(r[0]);
				PnPTable table = m_tables[(string)r[1]];
				bool ok = table != null;
				for (PnPTable t = table; ok && t != null; t = t.BaseTable)
					ok = Scalar("SELECT PnPID FROM " + ToSQLIdentifier(t.Name) + " WHERE PnPID=@p0", id) != null;
				if (ok) continue;
				results.Add(new KeyValuePair<PnPCompletionStatus, object>(PnPCompletionStatus.Error, id));
				if (fix) DeleteRowPhysically(id);
			}
		}
		#endregion

		#region Xml
		/// <summary>
		/// Writes the schema (every table, with its columns and attributes) and the given rows as XML.
		/// </summary>
		public void WriteXml(PnPRowIdArray rowIds, Stream stream)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			// Writes UTF-8 without a byte order mark. CloseOutput false leaves the caller's stream
			// open, so the caller can still read it back.
			settings.Encoding = new UTF8Encoding(false);
			settings.CloseOutput = false;
			using (XmlWriter w = XmlWriter.Create(stream, settings))
			{
				w.WriteStartElement("PnPDatabase");
				// Writes the whole schema whatever rowIds holds, so a reader can create any table
				// a row needs. Each table lists only its own columns, because its base tables are
				// written with theirs.
				foreach (PnPTable t in m_tables)
				{
					w.WriteStartElement("Table");
					w.WriteAttributeString("name", t.Name);
					w.WriteAttributeString("base", t.BaseTableName ?? "");
					w.WriteAttributeString("abstract", t.IsAbstract ? "1" : "0");
					foreach (PnPColumn c in t.Columns)
					{
						w.WriteStartElement("Column");
						w.WriteAttributeString("name", c.Name);
						w.WriteAttributeString("type", c.DataType.FullName);
						w.WriteAttributeString("length", c.Length.ToString(CultureInfo.InvariantCulture));
						w.WriteAttributeString("system", c.IsSystem ? "1" : "0");
						w.WriteEndElement();
					}
					foreach (object[] a in Query("SELECT ColumnName, Name, Value, Type FROM [PnP$Attributes] WHERE TableName=@p0", t.Name))
					{
						w.WriteStartElement("Attribute");
						w.WriteAttributeString("column", Convert.ToString(a[0]));
						w.WriteAttributeString("name", Convert.ToString(a[1]));
						w.WriteAttributeString("value", Convert.ToString(a[2]));
						w.WriteAttributeString("type", Convert.ToString(a[3]));
						w.WriteEndElement();
					}
					w.WriteEndElement();
				}
				RelationshipTypes.WriteXml(w);
				if (rowIds != null)
					foreach (int id in rowIds)
					{
						PnPRow row = GetRow(id);
						// Unknown ids and rows pending deletion give null from GetRow and are
						// skipped.
						if (row == null) continue;
						w.WriteStartElement("Row");
						w.WriteAttributeString("id", id.ToString(CultureInfo.InvariantCulture));
						w.WriteAttributeString("class", row.Table.Name);
						foreach (PnPColumn c in row.Table.AllColumns)
						{
							object v = row[c.Name];
							// System columns and DBNull values are left out, since the id
							// attribute carries PnPID.
							if (c.IsSystem || v is DBNull) continue;
							w.WriteStartElement("Value");
							w.WriteAttributeString("column", c.Name);
							// Byte arrays are written as Base64; other values as ToDbValue text,
							// so true becomes "1" and a Guid becomes upper-case braced text.
							w.WriteString(v is byte[] ? Convert.ToBase64String((byte[])v) : Convert.ToString(ToDbValue(v), CultureInfo.InvariantCulture));
							w.WriteEndElement();
						}
						w.WriteEndElement();
					}
				w.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads what WriteXml wrote: missing tables and columns are added; rows keep their ids, replace rows
		/// with the same id and are accepted.
		/// </summary>
		public PnPRowIdArray ReadXml(Stream stream)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			PnPRowIdArray ids = new PnPRowIdArray();
			foreach (XmlElement te in doc.DocumentElement.SelectNodes("Table"))
			{
				string name = te.GetAttribute("name");
				PnPTable table = m_tables[name];
				if (table == null)
				{
					// The base table is looked up among the tables already known, so it is found
					// when it is listed before the derived table or already exists.
					table = new PnPTable(name, m_tables[te.GetAttribute("base")], te.GetAttribute("abstract") == "1");
					m_tables.Add(table);
				}
				foreach (XmlElement ce in te.SelectNodes("Column"))
					if (!table.AllColumns.Contains(ce.GetAttribute("name")))
						table.Columns.Add(new PnPColumn(ce.GetAttribute("name"), Type.GetType(ce.GetAttribute("type")),
							int.Parse(ce.GetAttribute("length"), CultureInfo.InvariantCulture)) { IsSystem = ce.GetAttribute("system") == "1" });
				foreach (XmlElement ae in te.SelectNodes("Attribute"))
				{
					string col = ae.GetAttribute("column");
					// An empty column name marks a table-level attribute.
					if (col.Length == 0)
						table.SetTableAttribute(ae.GetAttribute("name"), ae.GetAttribute("value"), ae.GetAttribute("type"));
					else
						table.SetColumnAttribute(col, ae.GetAttribute("name"), ae.GetAttribute("value"));
				}
			}
			RelationshipTypes.ReadXml(doc.DocumentElement);
			foreach (XmlElement re in doc.DocumentElement.SelectNodes("Row"))
			{
				int id = int.Parse(re.GetAttribute("id"), CultureInfo.InvariantCulture);
				PnPTable table = m_tables[re.GetAttribute("class")];
				// Any existing row with that id, in any state, is removed first, so the row read
				// takes its place under the same id.
				if (GetRowState(id) >= 0)
					DeleteRowPhysically(id);
				PnPRow row = table.NewRow();
				foreach (XmlElement ve in re.SelectNodes("Value"))
				{
					PnPColumn col = table.AllColumns[ve.GetAttribute("column")];
					// Values for columns this table lacks are skipped. Byte columns are decoded
					// from Base64 and all others are set from their text.
					if (col == null) continue;
					row[col.Name] = col.DataType == typeof(byte[]) ? (object)Convert.FromBase64String(ve.InnerText) : ve.InnerText;
				}
				table.Rows.Insert(row, id);
				ids.AddLast(id);
			}
			// Accepts the rows read and the schema added, so nothing from the XML stays pending.
			AcceptChanges(ids);
			AcceptSchemaChanges();
			return ids;
		}
		#endregion

		public void Close()
		{
			// Calling Close a second time does nothing. Afterwards IsOpen is false and any command
			// throws ObjectDisposedException.
			if (m_conn != null)
			{
				m_conn.Close();
				m_conn.Dispose();
				m_conn = null;
			}
			m_cache.Clear();
		}

		public bool IsOpen { get { return m_conn != null; } }

		public void Dispose() { Close(); }
	}
}
