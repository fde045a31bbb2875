// The data layer's class tables, columns and rows. A table keeps its own columns in a SQLite table of its name;
// a row of a derived class has an entry in the table of its class and in each of its base tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;

namespace Autodesk.ProcessPower.DataObjects
{
	public class PnPTables : IEnumerable<PnPTable>
	{
		readonly PnPDatabase m_db;
		readonly List<PnPTable> m_tables = new List<PnPTable>();

		internal PnPTables(PnPDatabase db) { m_db = db; }

		internal void Load()
		{
			// Tables are read in Seq order and built with the database constructor, so each
			// BaseTable is looked up by name when needed. Columns are read only after all tables
			// are listed.
			foreach (object[] r in m_db.Query("SELECT Name, BaseName, IsAbstract FROM [PnP$Tables] ORDER BY Seq"))
				m_tables.Add(new PnPTable(m_db, (string)r[0], r[1] as string, Convert.ToInt32(r[2]) != 0));
			foreach (PnPTable t in m_tables)
				t.Columns.Load();
		}

		/// <summary>The table of that name, or null.</summary>
		public PnPTable this[string name]
		{
			get
			{
				// A null name matches nothing; otherwise the first table equal under
				// CompareIdentifiers wins.
				if (name != null)
					foreach (PnPTable t in m_tables)
						if (PnPDatabase.CompareIdentifiers(t.Name, name) == 0)
							return t;
				return null;
			}
		}

		public bool Contains(string name) { return this[name] != null; }

		/// <summary>Creates the table (with the columns given so far) in the database.</summary>
		public void Add(PnPTable table)
		{
			// Attach creates and stores the table before it joins the list, so an Attach that
			// throws leaves the list unchanged.
			if (Contains(table.Name))
				throw new ArgumentException("Table " + table.Name + " exists");
			table.Attach(m_db);
			m_tables.Add(table);
		}

		/// <summary>Drops a table that has no derived tables, with its rows.</summary>
		public void Remove(PnPTable table)
		{
			// Only direct derived tables are checked. Rows whose class is exactly this table are
			// deleted one by one. The table is then dropped, its entries in the three [PnP$...]
			// tables are removed, and last it leaves the in-memory list.
			if (table.DerivedTables.Count > 0)
				throw new InvalidOperationException("Table " + table.Name + " has derived tables");
			foreach (int id in m_db.QueryIds("SELECT PnPID FROM [PnP$Rows] WHERE [PnP$Class]=@p0", table.Name))
				m_db.DeleteRowPhysically(id);
			m_db.Exec("DROP TABLE " + PnPDatabase.ToSQLIdentifier(table.Name));
			m_db.Exec("DELETE FROM [PnP$Tables] WHERE Name=@p0", table.Name);
			m_db.Exec("DELETE FROM [PnP$Columns] WHERE TableName=@p0", table.Name);
			m_db.Exec("DELETE FROM [PnP$Attributes] WHERE TableName=@p0", table.Name);
			m_tables.Remove(table);
		}

		public IEnumerator<PnPTable> GetEnumerator() { return m_tables.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class PnPTable
	{
		PnPDatabase m_db;
		PnPTable m_baseTable;
		string m_baseName;

		public PnPTable(string name, PnPTable baseTable, bool isAbstract)
		{
			Name = name;
			m_baseTable = baseTable;
			// A table from this constructor is detached: BaseTable gives the object passed in
			// until Attach sets the database, after which the base is looked up by name.
			m_baseName = baseTable == null ? null : baseTable.Name;
			IsAbstract = isAbstract;
			Columns = new PnPColumns(this);
			Rows = new PnPRows(this);
		}

		/// <summary>
		/// Used by Load, where only the base name is known, so the base is always found by name in
		/// db.Tables.
		/// </summary>
		internal PnPTable(PnPDatabase db, string name, string baseName, bool isAbstract) : this(name, null, isAbstract)
		{
			m_db = db;
			m_baseName = baseName;
		}

		internal PnPDatabase Database { get { return m_db; } }
		public string Name { get; private set; }
		public bool IsAbstract { get; private set; }
		public string BaseTableName { get { return m_baseName; } }
		/// <summary>
		/// With a database, the base is looked up by name on each access. A null or unknown base
		/// name gives null.
		/// </summary>
		public PnPTable BaseTable { get { return m_db == null ? m_baseTable : m_db.Tables[m_baseName]; } }
		public PnPColumns Columns { get; private set; }
		public PnPRows Rows { get; private set; }

		/// <summary>The columns of the table and of all its base tables, the root's first.</summary>
		public PnPColumns AllColumns
		{
			get
			{
				// Recursing through BaseTable puts the root's columns first. Example: Valve
				// deriving from Equipment gives Equipment's columns, then Valve's. The collection
				// is built anew on each access.
				PnPColumns all = new PnPColumns(null);
				if (BaseTable != null)
					foreach (PnPColumn c in BaseTable.AllColumns)
						all.AddItem(c);
				foreach (PnPColumn c in Columns)
					all.AddItem(c);
				return all;
			}
		}

		/// <summary>Names of the tables that derive directly from this one.</summary>
		public StringCollection DerivedTables
		{
			get
			{
				StringCollection names = new StringCollection();
				// A detached table reports no derived tables. Only direct children count, since a
				// grandchild names its own parent as its base.
				if (m_db != null)
					foreach (PnPTable t in m_db.Tables)
						if (PnPDatabase.CompareIdentifiers(t.BaseTableName, Name) == 0)
							names.Add(t.Name);
				return names;
			}
		}

		/// <summary>True for the class itself and for any class it derives from.</summary>
		public bool IsKindOf(string className)
		{
			// Walks from this table up the base chain, comparing names with CompareIdentifiers.
			for (PnPTable t = this; t != null; t = t.BaseTable)
				if (PnPDatabase.CompareIdentifiers(t.Name, className) == 0)
					return true;
			return false;
		}

		internal void Attach(PnPDatabase db)
		{
			m_db = db;
			// A base object given at construction must already be in the database, found by name.
			if (m_baseTable != null && db.Tables[m_baseName] == null)
				throw new ArgumentException("Base table " + m_baseName + " is not in the database");
			// PnPID is the INTEGER PRIMARY KEY of every class table, so a column named PnPID is
			// skipped rather than declared twice. Only this table's own columns are created here;
			// base columns stay in the base tables.
			StringBuilder sql = new StringBuilder("CREATE TABLE " + PnPDatabase.ToSQLIdentifier(Name) + " (PnPID INTEGER PRIMARY KEY");
			foreach (PnPColumn c in Columns)
				if (PnPDatabase.CompareIdentifiers(c.Name, PnPDatabase.PnPID) != 0)
					sql.Append(", " + PnPDatabase.ToSQLIdentifier(c.Name) + " " + PnPColumn.SqlType(c.DataType));
			db.Exec(sql.Append(")").ToString());
			// Seq is the number of tables stored before this one, so Load rebuilds the tables in
			// the order they were created.
			db.Exec("INSERT INTO [PnP$Tables] (Name, BaseName, IsAbstract, Seq) VALUES (@p0,@p1,@p2,(SELECT COUNT(*) FROM [PnP$Tables]))", Name, m_baseName, IsAbstract);
			db.LogSchemaChange(Name, null);
			// Columns are stored only after the CREATE TABLE, because Store may create a unique
			// index on the new table.
			foreach (PnPColumn c in Columns)
				Columns.Store(c);
		}

		internal string FromClause()
		{
			// Starts from the row table and joins this table and each base on PnPID, so only ids
			// with an entry in every table of the chain appear. Example: Valve deriving from
			// Equipment gives the row table joined with Valve, then with Equipment.
			string from = "[PnP$Rows]";
			for (PnPTable t = this; t != null; t = t.BaseTable)
				from += " JOIN " + PnPDatabase.ToSQLIdentifier(t.Name) + " USING (PnPID)";
			return from;
		}

		/// <summary>The current values of a row, in the order of AllColumns; null if the row has no entry here.</summary>
		internal object[] ReadValues(int rowId)
		{
			PnPColumns cols = AllColumns;
			// PnPID comes first in the SELECT, so the value of AllColumns entry i is at result
			// index i+1. Each column is qualified by the table that declares it, and FromDbValue
			// converts it to the column's type.
			StringBuilder sql = new StringBuilder("SELECT PnPID");
			foreach (PnPColumn c in cols)
				sql.Append(", " + PnPDatabase.ToSQLIdentifier(c.Table.Name) + "." + PnPDatabase.ToSQLIdentifier(c.Name));
			List<object[]> r = m_db.Query(sql + " FROM " + FromClause() + " WHERE PnPID=@p0", rowId);
			if (r.Count == 0) return null;
			object[] vals = new object[cols.Count];
			for (int i = 0; i < vals.Length; i++)
				vals[i] = PnPDatabase.FromDbValue(r[0][i + 1], cols[i].DataType);
			return vals;
		}

		/// <summary>The row (of this class or a derived one) from the row cache, its values read again.</summary>
		internal PnPRow LoadRow(int rowId)
		{
			// The row's stored class picks the table, so a row found through a base table comes
			// back with its own derived class and all of that class's columns. A row with no
			// class, or of a class outside this one, gives null.
			string cls = m_db.GetRowClass(rowId);
			PnPTable table = cls == null ? null : m_db.Tables[cls];
			if (table == null || !table.IsKindOf(Name))
				return null;
			PnPRow row = m_db.CachedRow(rowId, table);
			row.Reload();
			return row;
		}

		internal List<PnPRow> SelectWhere(string where, string orderBy, params object[] args)
		{
			List<PnPRow> rows = new List<PnPRow>();
			// The where and orderBy texts go into the SQL as given, and args are passed as
			// parameters. Rows whose state is 3 are skipped. Without orderBy the ids come ordered
			// by PnPID. Each id is then loaded on its own through LoadRow.
			string sql = "SELECT PnPID FROM " + FromClause() + " WHERE [PnP$State]<>3" + (string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")");
			foreach (int id in m_db.QueryIds(sql + (string.IsNullOrEmpty(orderBy) ? " ORDER BY PnPID" : " ORDER BY " + orderBy), args))
			{
				PnPRow row = LoadRow(id);
				if (row != null) rows.Add(row);
			}
			return rows;
		}

		static string IdList(PnPRowIdArray ids, List<object> args)
		{
			StringBuilder sb = new StringBuilder("PnPID IN (");
			foreach (int id in ids)
			{
				sb.Append(args.Count == 0 ? "@p0" : ",@p" + args.Count);
				args.Add(id);
			}
			return args.Count == 0 ? "0" : sb.Append(")").ToString();
		}

		public PnPRow[] Select() { return Select(null); }

		/// <summary>Rows of this class (and derived ones) matching a SQL condition on their columns; null selects all.</summary>
		public PnPRow[] Select(string filter) { return SelectWhere(filter, null).ToArray(); }

		/// <summary>Like Select(filter), limited to the given row ids.</summary>
		public PnPRow[] Select(string filter, PnPRowIdArray rowIds)
		{
			// A null id list means no limit, while an empty one selects nothing through IdList's
			// 0.
			if (rowIds == null) return Select(filter);
			List<object> args = new List<object>();
			string where = IdList(rowIds, args) + (string.IsNullOrEmpty(filter) ? "" : " AND (" + filter + ")");
			return SelectWhere(where, null, args.ToArray()).ToArray();
		}

		/// <summary>With bCachedOnly, only the given ids that are in the row cache are looked at.</summary>
		public PnPRow[] Select(string filter, PnPRowIdArray rowIds, bool bCachedOnly)
		{
			// Keeps only the given ids that SelectCachedIds also reports. Without bCachedOnly, or
			// with null ids, this is the same as Select(filter, rowIds).
			if (bCachedOnly && rowIds != null)
			{
				PnPRowIdArray cached = new PnPRowIdArray();
				foreach (int id in SelectCachedIds())
					if (rowIds.Contains(id)) cached.AddLast(id);
				rowIds = cached;
			}
			return Select(filter, rowIds);
		}

		public PnPSelectFilter PrepareFilter(string filter, List<PnPSortItem> sortItems)
		{
			return new PnPSelectFilter(this, filter, sortItems);
		}

		/// <summary>Ids of the rows of this class in the row cache.</summary>
		public PnPRowIdArray SelectCachedIds()
		{
			PnPRowIdArray ids = new PnPRowIdArray();
			// Works on a copy of the cached ids. It keeps an id when the row's stored class is
			// this class or derives from it, and its state is not PnPDatabase.Deleted.
			foreach (int id in new List<int>(m_db.CachedIds))
			{
				string cls = m_db.GetRowClass(id);
				PnPTable t = cls == null ? null : m_db.Tables[cls];
				if (t != null && t.IsKindOf(Name) && m_db.GetRowState(id) != PnPDatabase.Deleted)
					ids.AddLast(id);
			}
			return ids;
		}

		/// <summary>Ids of the rows of this class deleted and not yet accepted.</summary>
		public PnPRowIdArray SelectDeletedRowIds()
		{
			PnPRowIdArray ids = new PnPRowIdArray();
			foreach (int id in m_db.QueryIds("SELECT PnPID FROM " + FromClause() + " WHERE [PnP$State]=3"))
				ids.AddLast(id);
			return ids;
		}

		/// <summary>Reads the cached rows of this class again from the database.</summary>
		public void RefreshCachedRows()
		{
			// Each row is fetched and reloaded through the table of its own stored class, not this
			// one.
			foreach (int id in SelectCachedIds())
				m_db.CachedRow(id, m_db.Tables[m_db.GetRowClass(id)]).Reload();
		}

		public PnPRow NewRow() { return new PnPRow(this); }

		#region Attributes
		string GetAttribute(string col, string name)
		{
			// Table-level attributes use an empty column name, as the table-attribute methods
			// below pass it.
			return m_db.Scalar("SELECT Value FROM [PnP$Attributes] WHERE TableName=@p0 AND ColumnName=@p1 AND Name=@p2", Name, col, name) as string;
		}

		void SetAttribute(string col, string name, string value, string type)
		{
			// Deleting before inserting leaves at most one stored value per table, column and
			// attribute name when set through this method.
			m_db.Exec("DELETE FROM [PnP$Attributes] WHERE TableName=@p0 AND ColumnName=@p1 AND Name=@p2", Name, col, name);
			m_db.Exec("INSERT INTO [PnP$Attributes] (TableName, ColumnName, Name, Value, Type) VALUES (@p0,@p1,@p2,@p3,@p4)", Name, col, name, value, type);
		}

		StringCollection AttributeNames(string col)
		{
			StringCollection names = new StringCollection();
			foreach (object[] r in m_db.Query("SELECT Name FROM [PnP$Attributes] WHERE TableName=@p0 AND ColumnName=@p1", Name, col))
				names.Add((string)r[0]);
			return names;
		}

		/// <summary>The attribute of a column, looked up on the table that declares the column and then on this one.</summary>
		public string GetColumnAttribute(string column, string name)
		{
			// Looks on this table first and then on each base up to the root; the first non-null
			// value wins.
			for (PnPTable t = this; t != null; t = t.BaseTable)
			{
				string v = t.GetAttribute(column, name);
				if (v != null) return v;
			}
			return null;
		}

		public void SetColumnAttribute(string column, string name, string value) { SetAttribute(column, name, value, null); }
		public StringCollection GetColumnAttributeNamesLocal(string column) { return AttributeNames(column); }
		public StringCollection GetTableAttributeNamesLocal() { return AttributeNames(""); }
		public string GetTableAttributeValue(string name) { return GetAttribute("", name); }

		public object GetTableAttributeType(string name)
		{
			// The type comes back as the string stored by SetTableAttribute, or null.
			return m_db.Scalar("SELECT Type FROM [PnP$Attributes] WHERE TableName=@p0 AND ColumnName='' AND Name=@p1", Name, name) as string;
		}

		public void SetTableAttribute(string name, string value, object type)
		{
			SetAttribute("", name, value, type == null ? null : type.ToString());
		}
		#endregion
	}

	public class PnPColumn : ICloneable
	{
		public PnPColumn(string name, Type type, int length)
		{
			Name = name;
			// A null type becomes string, so SqlType maps it to TEXT.
			DataType = type ?? typeof(string);
			Length = length;
		}

		public string Name { get; private set; }
		public Type DataType { get; private set; }
		public int Length { get; private set; }
		public PnPTable Table { get; internal set; }
		public bool IsSystem { get; set; }
		public bool IsCustom { get; set; }
		public bool IsUnique { get; set; }

		/// <summary>
		/// Bit 1 is system, 2 custom and 4 unique; PnPColumns.Load decodes the same bits. Example:
		/// a system, unique column stores 5.
		/// </summary>
		internal int Flags { get { return (IsSystem ? 1 : 0) | (IsCustom ? 2 : 0) | (IsUnique ? 4 : 0); } }

		public object Clone()
		{
			return new PnPColumn(Name, DataType, Length) { IsSystem = IsSystem, IsCustom = IsCustom, IsUnique = IsUnique };
		}

		internal static string SqlType(Type t)
		{
			// Enums and bool are stored as INTEGER.
			if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(bool) || t == typeof(byte) || t.IsEnum)
				return "INTEGER";
			if (t == typeof(double) || t == typeof(float) || t == typeof(decimal))
				return "REAL";
			// Text compares without case: the project code stores GUIDs in upper case (the drawing's fingerprint)
			// and in lower case (Guid.ToString("B")) and finds both through the same filters.
			return t == typeof(byte[]) ? "BLOB" : "TEXT COLLATE NOCASE";
		}
	}

	public class PnPColumns : IEnumerable<PnPColumn>
	{
		readonly PnPTable m_table;
		readonly List<PnPColumn> m_columns = new List<PnPColumn>();

		internal PnPColumns(PnPTable table) { m_table = table; }

		internal void AddItem(PnPColumn c) { m_columns.Add(c); }

		internal void Load()
		{
			PnPDatabase db = m_table.Database;
			// Columns come back in rowid order, the order Store inserted them. The type is rebuilt
			// from its stored full name by Type.GetType; a name it cannot find gives null, which
			// the constructor turns into string.
			foreach (object[] r in db.Query("SELECT Name, Type, Length, Flags FROM [PnP$Columns] WHERE TableName=@p0 ORDER BY rowid", m_table.Name))
			{
				int flags = Convert.ToInt32(r[3]);
				m_columns.Add(new PnPColumn((string)r[0], Type.GetType((string)r[1]), Convert.ToInt32(r[2]))
				{ Table = m_table, IsSystem = (flags & 1) != 0, IsCustom = (flags & 2) != 0, IsUnique = (flags & 4) != 0 });
			}
		}

		internal void Store(PnPColumn c)
		{
			PnPDatabase db = m_table.Database;
			db.Exec("INSERT INTO [PnP$Columns] (TableName, Name, Type, Length, Flags) VALUES (@p0,@p1,@p2,@p3,@p4)", m_table.Name, c.Name, c.DataType.FullName, c.Length, c.Flags);
			// The index is named from the table and column joined by "$", the name Remove uses to
			// drop it.
			if (c.IsUnique)
				db.Exec("CREATE UNIQUE INDEX " + PnPDatabase.ToSQLIdentifier(m_table.Name + "$" + c.Name) + " ON " + PnPDatabase.ToSQLIdentifier(m_table.Name) + " (" + PnPDatabase.ToSQLIdentifier(c.Name) + ")");
		}

		/// <summary>Adds a column; on a table of a database the column is added to the stored table too.</summary>
		public void Add(PnPColumn column)
		{
			// The name is checked against the whole base chain, so a derived table cannot reuse a
			// base column name. On a detached table only the list changes, and Attach later
			// creates the column.
			if (m_table.AllColumns.Contains(column.Name))
				throw new ArgumentException("Column " + column.Name + " exists in " + m_table.Name);
			column.Table = m_table;
			PnPDatabase db = m_table.Database;
			if (db != null)
			{
				// The column is added to the stored table before Store, because Store may index
				// it.
				db.Exec("ALTER TABLE " + PnPDatabase.ToSQLIdentifier(m_table.Name) + " ADD COLUMN " + PnPDatabase.ToSQLIdentifier(column.Name) + " " + PnPColumn.SqlType(column.DataType));
				Store(column);
				db.LogSchemaChange(m_table.Name, column.Name);
			}
			m_columns.Add(column);
		}

		/// <summary>Removes a column with its values.</summary>
		public void Remove(string name)
		{
			PnPColumn c = this[name];
			if (c == null) return;
			PnPDatabase db = m_table.Database;
			if (db != null)
			{
				// Only this table's own columns are found. Its unique index is dropped first,
				// because SQLite refuses to drop an indexed column.
				db.Exec("DROP INDEX IF EXISTS " + PnPDatabase.ToSQLIdentifier(m_table.Name + "$" + c.Name));
				db.Exec("ALTER TABLE " + PnPDatabase.ToSQLIdentifier(m_table.Name) + " DROP COLUMN " + PnPDatabase.ToSQLIdentifier(c.Name));
				db.Exec("DELETE FROM [PnP$Columns] WHERE TableName=@p0 AND Name=@p1", m_table.Name, c.Name);
				db.Exec("DELETE FROM [PnP$Attributes] WHERE TableName=@p0 AND ColumnName=@p1", m_table.Name, c.Name);
			}
			m_columns.Remove(c);
		}

		public bool Contains(string name) { return this[name] != null; }
		public int Count { get { return m_columns.Count; } }
		public PnPColumn this[int index] { get { return m_columns[index]; } }

		/// <summary>The column of that name (any case), or null.</summary>
		public PnPColumn this[string name]
		{
			get
			{
				foreach (PnPColumn c in m_columns)
					if (PnPDatabase.CompareIdentifiers(c.Name, name) == 0)
						return c;
				return null;
			}
		}

		internal int IndexOf(string name)
		{
			for (int i = 0; i < m_columns.Count; i++)
				if (PnPDatabase.CompareIdentifiers(m_columns[i].Name, name) == 0)
					return i;
			return -1;
		}

		public IEnumerator<PnPColumn> GetEnumerator() { return m_columns.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class PnPRows : IEnumerable<PnPRow>
	{
		readonly PnPTable m_table;

		internal PnPRows(PnPTable table) { m_table = table; }

		/// <summary>Stores a new row (pending until accepted) and gives it its id.</summary>
		public void Add(PnPRow row) { Insert(row, 0); }

		internal void Insert(PnPRow row, int rowId)
		{
			// A row that already has an id, or a row of an abstract table, is refused before
			// anything is written.
			if (row.RowId > 0)
				throw new InvalidOperationException("The row is already in a table");
			PnPDatabase db = m_table.Database;
			if (m_table.IsAbstract)
				throw new InvalidOperationException("Table " + m_table.Name + " is abstract");
			// A positive rowId is used as the id. Otherwise SQLite assigns one and
			// last_insert_rowid reads it back. The new row-table entry holds the class name and
			// state 1.
			if (rowId > 0)
				db.Exec("INSERT INTO [PnP$Rows] (PnPID, [PnP$Class], [PnP$State]) VALUES (@p0,@p1,1)", rowId, m_table.Name);
			else
			{
				db.Exec("INSERT INTO [PnP$Rows] ([PnP$Class], [PnP$State]) VALUES (@p0,1)", m_table.Name);
				rowId = Convert.ToInt32(db.Scalar("SELECT last_insert_rowid()"));
			}
			// One INSERT per table in the chain, each with that table's own non-system columns,
			// taking values from the row's pending values by name. Example: a Valve row with base
			// Equipment gets entries in Valve and in Equipment under the same PnPID.
			for (PnPTable t = m_table; t != null; t = t.BaseTable)
			{
				List<object> args = new List<object> { rowId };
				StringBuilder names = new StringBuilder("PnPID"), vals = new StringBuilder("@p0");
				foreach (PnPColumn c in t.Columns)
				{
					if (c.IsSystem) continue;
					names.Append(", " + PnPDatabase.ToSQLIdentifier(c.Name));
					vals.Append(", @p" + args.Count);
					args.Add(row[c.Name]);
				}
				db.Exec("INSERT INTO " + PnPDatabase.ToSQLIdentifier(t.Name) + " (" + names + ") VALUES (" + vals + ")", args.ToArray());
			}
			// The id is set before caching and reloading, since both work by id. Reload then
			// replaces the pending values with what was stored.
			row.Attach(rowId);
			db.Cache(row);
			row.Reload();
		}

		/// <summary>The row of this class (or a derived one) with that id, or null.</summary>
		public PnPRow Find(int rowId) { return m_table.LoadRow(rowId); }

		public PnPRow Find(int rowId, StringCollection columns) { return Find(rowId); }

		/// <summary>
		/// Every enumeration runs a full Select of this class and its derived classes.
		/// </summary>
		public IEnumerator<PnPRow> GetEnumerator() { return ((IEnumerable<PnPRow>)m_table.Select()).GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class PnPRow
	{
		object[] m_values;
		bool m_editing;
		Dictionary<string, object> m_edits;

		internal PnPRow(PnPTable table)
		{
			Table = table;
			// One value per column of the whole chain, each starting as DBNull.
			m_values = new object[table.AllColumns.Count];
			for (int i = 0; i < m_values.Length; i++)
				m_values[i] = DBNull.Value;
		}

		public PnPTable Table { get; private set; }
		public int RowId { get; private set; }
		public string ClassName { get { return Table.Name; } }

		internal void Attach(int rowId)
		{
			RowId = rowId;
		}

		/// <summary>Reads the current values from the database.</summary>
		internal void Reload()
		{
			object[] vals = Table.ReadValues(RowId);
			if (vals != null) m_values = vals;
		}

		/// <summary>A column's value (DBNull when empty); null for a column the class does not have.</summary>
		public object this[string column]
		{
			get
			{
				// The lookup order is: a column the class lacks gives null; then a pending edit;
				// then PnPID gives RowId once the row is stored; then the read value. The length
				// guard covers a column added after these values were read.
				int i = Table.AllColumns.IndexOf(column);
				if (i < 0) return null;
				if (m_editing && m_edits.ContainsKey(column)) return m_edits[column];
				if (PnPDatabase.CompareIdentifiers(column, PnPDatabase.PnPID) == 0 && RowId > 0) return RowId;
				return i < m_values.Length ? m_values[i] : DBNull.Value;
			}
			set
			{
				// The value is first converted to the column's type. While editing it waits in
				// m_edits. A stored row writes it at once. A new row keeps it locally until
				// Rows.Add inserts it.
				PnPColumn col = Table.AllColumns[column];
				if (col == null)
					throw new ArgumentException("Class " + Table.Name + " has no column " + column);
				object v = PnPDatabase.FromDbValue(value, col.DataType);
				if (m_editing)
					m_edits[col.Name] = v;
				else if (RowId > 0)
					Write(col, v);
				else
					m_values[Table.AllColumns.IndexOf(column)] = v;
			}
		}

		public object this[PnPColumn column]
		{
			get { return this[column.Name]; }
			set { this[column.Name] = value; }
		}

		void Write(PnPColumn col, object v)
		{
			PnPDatabase db = Table.Database;
			// Marks the row modified, then updates the table that declares the column, then
			// rereads all values.
			db.MarkChanged(RowId, PnPDatabase.Modified);
			db.Exec("UPDATE " + PnPDatabase.ToSQLIdentifier(col.Table.Name) + " SET " + PnPDatabase.ToSQLIdentifier(col.Name) + "=@p0 WHERE PnPID=@p1", v, RowId);
			Reload();
		}

		/// <summary>The value of the accepted version of the row (DBNull for a row added since).</summary>
		public object GetAcceptedValue(string column)
		{
			PnPColumn col = Table.AllColumns[column];
			if (col == null) return null;
			// For a stored row the database gives the accepted value, and a null from it falls
			// back to the current value. A row not yet stored gives DBNull.
			object v = RowId > 0 ? Table.Database.GetAcceptedValue(RowId, col) : DBNull.Value;
			return v ?? this[column];
		}

		public bool IsNull(string column)
		{
			object v = this[column];
			// A column the class lacks also counts as null.
			return v == null || v is DBNull;
		}

		/// <summary>Marks the row deleted (pending); a row added since the last accept goes at once.</summary>
		public void Delete()
		{
			PnPDatabase db = Table.Database;
			// The state is read from the database by RowId and compared with PnPDatabase.Added.
			if (db.GetRowState(RowId) == PnPDatabase.Added)
				db.DeleteRowPhysically(RowId);
			else
				db.MarkChanged(RowId, PnPDatabase.Deleted);
		}

		public void BeginEdit()
		{
			m_editing = true;
			// Edits are keyed without case, so setting one column under different casings keeps
			// only the last value.
			m_edits = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		}

		public void EndEdit()
		{
			// m_editing is cleared before the edits are applied, so each assignment goes to the
			// database, or to the local values of a new row, instead of back into m_edits. On a
			// stored row each edit is its own UPDATE and reload.
			if (!m_editing) return;
			m_editing = false;
			foreach (KeyValuePair<string, object> e in m_edits)
				this[e.Key] = e.Value;
			m_edits = null;
		}

		public void CancelEdit()
		{
			// Pending edits are dropped and nothing is written.
			m_editing = false;
			m_edits = null;
		}
	}

	public class PnPTableIndex
	{
		public PnPTableIndex(string name, string tableName, StringCollection columns)
		{
			Name = name;
			TableName = tableName;
			Columns = columns;
		}

		public string Name { get; private set; }
		public string TableName { get; private set; }
		public StringCollection Columns { get; private set; }
	}

	public class PnPSortItem
	{
		public PnPSortItem(string column, ListSortDirection direction)
		{
			Column = column;
			Direction = direction;
		}

		public string Column { get; private set; }
		public ListSortDirection Direction { get; private set; }

		internal string ToSql()
		{
			// The column is quoted as an identifier; any direction other than Descending sorts
			// ascending.
			return PnPDatabase.ToSQLIdentifier(Column) + (Direction == ListSortDirection.Descending ? " DESC" : " ASC");
		}
	}

	/// <summary>A prepared selection of rows of a table, in the given order.</summary>
	public class PnPSelectFilter
	{
		readonly PnPTable m_table;
		readonly string m_filter;
		readonly List<PnPSortItem> m_sort;

		internal PnPSelectFilter(PnPTable table, string filter, List<PnPSortItem> sort)
		{
			m_table = table;
			m_filter = filter;
			m_sort = sort;
		}

		public PnPRow[] Execute()
		{
			List<string> order = new List<string>();
			if (m_sort != null)
				foreach (PnPSortItem s in m_sort)
					order.Add(s.ToSql());
			// An empty sort list joins to an empty string, so SelectWhere falls back to ordering
			// by PnPID.
			return m_table.SelectWhere(m_filter, string.Join(", ", order)).ToArray();
		}
	}
}
