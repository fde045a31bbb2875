// The data layer's queries: table selections and equal joins between them, run as SQL over the class tables.
// Columns of a specification are named "Table.Column"; a result column may name them unqualified (the first match wins).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace Autodesk.ProcessPower.DataObjects
{
	/// <summary>
	/// InnerJoin becomes a plain JOIN and LeftJoin a LEFT JOIN in the SQL that
	/// PnPEqualJoinQuerySpecification builds.
	/// </summary>
	public enum JoinType { InnerJoin, LeftJoin }

	public abstract class PnPQuerySpecification
	{
		/// <summary>SQL of a subquery; columns receives the qualified names and types of its columns, in order.</summary>
		internal abstract string ToSql(PnPDatabase db, List<KeyValuePair<string, Type>> columns);

		/// <summary>
		/// Walks the columns in order and stops at the first whose qualified name equals the name
		/// under CompareIdentifiers, or ends with a dot followed by the name, ignoring case. That
		/// match gives its qualified name and its type. Example: for columns [Pipe.Size,
		/// Valve.Size], "Size" resolves to Pipe.Size and "Valve.Size" to Valve.Size. A name that
		/// matches nothing throws ArgumentException.
		/// </summary>
		internal static string Resolve(List<KeyValuePair<string, Type>> columns, string name, out Type type)
		{
			foreach (KeyValuePair<string, Type> c in columns)
				if (PnPDatabase.CompareIdentifiers(c.Key, name) == 0 || c.Key.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
				{
					type = c.Value;
					return c.Key;
				}
			throw new ArgumentException("Unknown column " + name);
		}
	}

	public class PnPTableQuerySpecification : PnPQuerySpecification
	{
		public PnPTableQuerySpecification(string tableName, string filter = null)
		{
			TableName = tableName;
			Filter = filter;
		}

		public string TableName { get; private set; }
		public string Filter { get; private set; }

		internal override string ToSql(PnPDatabase db, List<KeyValuePair<string, Type>> columns)
		{
			// The Tables indexer gives null for an unknown name, so the check below turns that
			// into an ArgumentException.
			PnPTable table = db.Tables[TableName];
			if (table == null)
				throw new ArgumentException("Unknown table " + TableName);
			StringBuilder sql = new StringBuilder("SELECT ");
			bool first = true;
			// AllColumns lists base-table columns first, so the entries added to columns follow
			// the SELECT order. Each column is read through the table that declares it but aliased
			// under this table's name. Example: a column Tag declared on base Equipment and
			// queried through Valve is named Valve.Tag.
			foreach (PnPColumn c in table.AllColumns)
			{
				string name = table.Name + "." + c.Name;
				sql.Append((first ? "" : ", ") + PnPDatabase.ToSQLIdentifier(c.Table.Name) + "." + PnPDatabase.ToSQLIdentifier(c.Name) + " AS " + PnPDatabase.ToSQLIdentifier(name));
				columns.Add(new KeyValuePair<string, Type>(name, c.DataType));
				first = false;
			}
			// FromClause joins the row table with this table and every base on PnPID. Rows whose
			// [PnP$State] is 3 are left out. The Filter text is ANDed in, inside parentheses,
			// exactly as given.
			return sql + " FROM " + table.FromClause() + " WHERE [PnP$State]<>3" + (string.IsNullOrEmpty(Filter) ? "" : " AND (" + Filter + ")");
		}
	}

	public abstract class PnPJoinQuerySpecification : PnPQuerySpecification
	{
		protected PnPJoinQuerySpecification(JoinType joinType, PnPQuerySpecification left, PnPQuerySpecification right)
		{
			JoinType = joinType;
			Left = left;
			Right = right;
		}

		public JoinType JoinType { get; private set; }
		public PnPQuerySpecification Left { get; private set; }
		public PnPQuerySpecification Right { get; private set; }
	}

	/// <summary>Joins two specifications on equal values of the paired columns.</summary>
	public class PnPEqualJoinQuerySpecification : PnPJoinQuerySpecification
	{
		public PnPEqualJoinQuerySpecification(JoinType joinType, StringCollection leftColumns, StringCollection rightColumns, PnPQuerySpecification left, PnPQuerySpecification right)
			: base(joinType, left, right)
		{
			LeftColumns = leftColumns;
			RightColumns = rightColumns;
		}

		public StringCollection LeftColumns { get; private set; }
		public StringCollection RightColumns { get; private set; }

		internal override string ToSql(PnPDatabase db, List<KeyValuePair<string, Type>> columns)
		{
			List<KeyValuePair<string, Type>> lc = new List<KeyValuePair<string, Type>>(), rc = new List<KeyValuePair<string, Type>>();
			// Each side fills its own column list first, because each ON condition resolves one
			// name against the left side only and the other against the right side only.
			string l = Left.ToSql(db, lc), r = Right.ToSql(db, rc);
			List<string> on = new List<string>();
			Type t;
			// Columns are paired by position, so RightColumns needs at least as many entries as
			// LeftColumns. Any extra right entries are ignored.
			for (int i = 0; i < LeftColumns.Count; i++)
				on.Add("L." + PnPDatabase.ToSQLIdentifier(Resolve(lc, LeftColumns[i], out t)) + "=R." + PnPDatabase.ToSQLIdentifier(Resolve(rc, RightColumns[i], out t)));
			// The combined list is the left columns followed by the right ones, matching the
			// column order of SELECT * over the join. A name present on both sides resolves to the
			// left one in later lookups.
			columns.AddRange(lc);
			columns.AddRange(rc);
			return "SELECT * FROM (" + l + ") AS L " + (JoinType == JoinType.LeftJoin ? "LEFT JOIN" : "JOIN") + " (" + r + ") AS R ON " + string.Join(" AND ", on);
		}
	}

	public class PnPQueryDefinition
	{
		public PnPQueryDefinition(StringCollection resultColumns, PnPQuerySpecification specification, string filter = null, List<PnPSortItem> sortItems = null)
		{
			ResultColumns = resultColumns;
			Specification = specification;
			Filter = filter;
			SortItems = sortItems;
		}

		public StringCollection ResultColumns { get; private set; }
		public PnPQuerySpecification Specification { get; private set; }
		public string Filter { get; private set; }
		public List<PnPSortItem> SortItems { get; private set; }
	}

	public class PnPQuery
	{
		readonly PnPDatabase m_db;
		readonly PnPQueryDefinition m_def;

		public PnPQuery(PnPDatabase db, PnPQueryDefinition definition)
		{
			m_db = db;
			m_def = definition;
		}

		/// <summary>Runs the query; the result columns carry the names the definition gives them.</summary>
		public PnPQueryResults Execute()
		{
			// Builds three levels of SQL. The specification's SQL is the inner level, aliased Q.
			// The middle level renames each resolved column to the name the definition gives it.
			// The outer level applies Filter and ORDER BY, so both refer to those result names.
			List<KeyValuePair<string, Type>> columns = new List<KeyValuePair<string, Type>>();
			string spec = m_def.Specification.ToSql(m_db, columns);
			PnPTable result = new PnPTable("QueryResult", null, false);
			StringBuilder sql = new StringBuilder("SELECT ");
			for (int i = 0; i < m_def.ResultColumns.Count; i++)
			{
				Type type;
				string full = PnPQuerySpecification.Resolve(columns, m_def.ResultColumns[i], out type);
				// Result columns are added in the same order as the SELECT list, which the copy
				// loop below relies on when it indexes result.Columns by position.
				result.Columns.Add(new PnPColumn(m_def.ResultColumns[i], type, -1));
				sql.Append((i == 0 ? "" : ", ") + "Q." + PnPDatabase.ToSQLIdentifier(full) + " AS " + PnPDatabase.ToSQLIdentifier(m_def.ResultColumns[i]));
			}
			string outer = "SELECT * FROM (" + sql + " FROM (" + spec + ") AS Q)" + (string.IsNullOrEmpty(m_def.Filter) ? "" : " WHERE " + m_def.Filter);
			List<string> order = new List<string>();
			if (m_def.SortItems != null)
				foreach (PnPSortItem s in m_def.SortItems)
					order.Add(s.ToSql());
			if (order.Count > 0)
				outer += " ORDER BY " + string.Join(", ", order);
			List<PnPRow> rows = new List<PnPRow>();
			// Rows come from NewRow and are never added to a table, so their RowId stays 0 and
			// each assignment only sets the row's own value, converted to the column's type.
			foreach (object[] vals in m_db.Query(outer))
			{
				PnPRow row = result.NewRow();
				for (int i = 0; i < vals.Length; i++)
					row[result.Columns[i]] = vals[i];
				rows.Add(row);
			}
			return new PnPQueryResults(rows);
		}
	}

	/// <summary>The rows a query gave, read one after the other.</summary>
	public class PnPQueryResults
	{
		readonly List<PnPRow> m_rows;
		/// <summary>
		/// Starting at -1 makes the first Next move to row 0. CurrentRow is null before the first
		/// Next and after the last row.
		/// </summary>
		int m_pos = -1;

		internal PnPQueryResults(List<PnPRow> rows) { m_rows = rows; }

		public bool Next() { return ++m_pos < m_rows.Count; }
		public PnPRow CurrentRow { get { return m_pos >= 0 && m_pos < m_rows.Count ? m_rows[m_pos] : null; } }
		/// <summary>
		/// Moving to Count makes a later Next go past the end and return false, and leaves
		/// CurrentRow null.
		/// </summary>
		public void Close() { m_pos = m_rows.Count; }
	}
}
