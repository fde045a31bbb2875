// The data layer's relationships: typed links between two rows (each end with a role), kept as rows of the
// PnPRelationships table, and the relationship types with their roles and properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Autodesk.ProcessPower.DataObjects
{
	/// <summary>A relationship row: its type, and the role and row id of each end.</summary>
	public class PnPRelationship
	{
		internal const string TableName = "PnPRelationships";

		/// <summary>
		/// String columns read as null when empty, because DBNull is not a string. The two row-id
		/// columns go through Convert.ToInt32, which throws on DBNull.
		/// </summary>
		internal PnPRelationship(PnPRow row)
		{
			RelationshipId = row.RowId;
			RelationshipType = row["RelationshipType"] as string;
			Role1 = row["Role1"] as string;
			Role2 = row["Role2"] as string;
			RowId1 = Convert.ToInt32(row["RowId1"]);
			RowId2 = Convert.ToInt32(row["RowId2"]);
			m_guid = row["RelationshipGuid"] as string;
		}

		readonly string m_guid;

		public int RelationshipId { get; private set; }
		public string RelationshipType { get; private set; }
		public string Role1 { get; private set; }
		public string Role2 { get; private set; }
		public int RowId1 { get; private set; }
		public int RowId2 { get; private set; }

		/// <summary>
		/// The stored text is parsed again on every access. Create stores the braced form, which
		/// the Guid constructor accepts. A row with no guid text makes this throw.
		/// </summary>
		public Guid RelationshipGuid { get { return new Guid(m_guid); } }

		/// <summary>The row id of end 0 or end 1.</summary>
		public int this[int end] { get { return end == 0 ? RowId1 : RowId2; } }

		/// <summary>The table of relationship rows, made when first needed.</summary>
		internal static PnPTable Table(PnPDatabase db)
		{
			// The table is made on the first call, derived from the PnPBase table. Its six columns
			// are added before Tables.Add, so Attach creates them in the CREATE TABLE and stores
			// them. AcceptSchemaChanges is then called once.
			PnPTable table = db.Tables[TableName];
			if (table != null) return table;
			table = new PnPTable(TableName, db.Tables[PnPDatabase.PnPBase], false);
			table.Columns.Add(new PnPColumn("RelationshipType", typeof(string), 255));
			table.Columns.Add(new PnPColumn("Role1", typeof(string), 255));
			table.Columns.Add(new PnPColumn("RowId1", typeof(int), -1));
			table.Columns.Add(new PnPColumn("Role2", typeof(string), 255));
			table.Columns.Add(new PnPColumn("RowId2", typeof(int), -1));
			table.Columns.Add(new PnPColumn("RelationshipGuid", typeof(string), 40));
			db.Tables.Add(table);
			db.AcceptSchemaChanges();
			return table;
		}

		/// <summary>Adds a relationship row (pending until accepted) and gives it.</summary>
		public static PnPRelationship Create(PnPDatabase db, string type, string role1, int rowId1, string role2, int rowId2)
		{
			// Table(db) makes sure the table exists before a row goes into it. Values are set
			// while the row has no id, so they are kept locally until Rows.Add inserts them and
			// assigns the id. That id becomes RelationshipId.
			PnPTable table = Table(db);
			PnPRow row = table.NewRow();
			row["RelationshipType"] = type;
			row["Role1"] = role1;
			row["RowId1"] = rowId1;
			row["Role2"] = role2;
			row["RowId2"] = rowId2;
			// Format "B" gives the GUID in braces, here upper-cased.
			row["RelationshipGuid"] = Guid.NewGuid().ToString("B").ToUpperInvariant();
			table.Rows.Add(row);
			return new PnPRelationship(row);
		}
	}

	public class PnPRoleType
	{
		public PnPRoleType(string name, string relatedTable, object cardinality)
		{
			Name = name;
			RelatedTable = relatedTable;
			Cardinality = cardinality;
		}

		public string Name { get; private set; }
		public string RelatedTable { get; private set; }
		public object Cardinality { get; private set; }
	}

	public class PnPRelationshipProperty
	{
		public PnPRelationshipProperty(string name, object propertyType, int length)
		{
			Name = name;
			PropertyType = propertyType;
			Length = length;
		}

		public string Name { get; private set; }
		public object PropertyType { get; private set; }
		public int Length { get; private set; }
	}

	public class PnPRelationshipType
	{
		public PnPRelationshipType(string name)
		{
			Name = name;
			RoleTypes = new List<PnPRoleType>();
			Properties = new List<PnPRelationshipProperty>();
		}

		public string Name { get; private set; }
		public List<PnPRoleType> RoleTypes { get; private set; }
		public List<PnPRelationshipProperty> Properties { get; private set; }

		/// <summary>
		/// Writes one RelationshipType element with a Role child per role and a Property child per
		/// property. FromXml reads back exactly these element and attribute names, so the two must
		/// change together. Cardinality and property type are written with Convert.ToString and
		/// come back as strings.
		/// </summary>
		internal void WriteXml(XmlWriter w)
		{
			w.WriteStartElement("RelationshipType");
			w.WriteAttributeString("name", Name);
			foreach (PnPRoleType r in RoleTypes)
			{
				w.WriteStartElement("Role");
				w.WriteAttributeString("name", r.Name);
				w.WriteAttributeString("table", r.RelatedTable);
				w.WriteAttributeString("cardinality", Convert.ToString(r.Cardinality));
				w.WriteEndElement();
			}
			foreach (PnPRelationshipProperty p in Properties)
			{
				w.WriteStartElement("Property");
				w.WriteAttributeString("name", p.Name);
				w.WriteAttributeString("type", Convert.ToString(p.PropertyType));
				w.WriteAttributeString("length", p.Length.ToString());
				w.WriteEndElement();
			}
			w.WriteEndElement();
		}

		internal static PnPRelationshipType FromXml(XmlElement e)
		{
			PnPRelationshipType t = new PnPRelationshipType(e.GetAttribute("name"));
			foreach (XmlElement r in e.SelectNodes("Role"))
				t.RoleTypes.Add(new PnPRoleType(r.GetAttribute("name"), r.GetAttribute("table"), r.GetAttribute("cardinality")));
			foreach (XmlElement p in e.SelectNodes("Property"))
				t.Properties.Add(new PnPRelationshipProperty(p.GetAttribute("name"), p.GetAttribute("type"), int.Parse(p.GetAttribute("length"))));
			return t;
		}
	}

	/// <summary>The relationship types of a database, each kept as a small XML text.</summary>
	public class PnPRelationshipTypes : IEnumerable<PnPRelationshipType>
	{
		readonly PnPDatabase m_db;

		internal PnPRelationshipTypes(PnPDatabase db)
		{
			m_db = db;
			// The table is created if missing. Name is the primary key and compares without case,
			// so two names differing only in case share one entry.
			m_db.Exec("CREATE TABLE IF NOT EXISTS [PnP$RelationshipTypes] (Name TEXT PRIMARY KEY COLLATE NOCASE, Definition TEXT)");
		}

		public bool Contains(string name) { return this[name] != null; }

		public PnPRelationshipType this[string name]
		{
			get
			{
				// Gives null when no entry has that name. Otherwise it parses the stored XML into
				// a new object on each call, so changes to that object are kept only by calling
				// Add with it.
				string xml = m_db.Scalar("SELECT Definition FROM [PnP$RelationshipTypes] WHERE Name=@p0", name) as string;
				if (xml == null) return null;
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				return PnPRelationshipType.FromXml(doc.DocumentElement);
			}
		}

		public void Add(PnPRelationshipType type)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
				type.WriteXml(w);
			// INSERT OR REPLACE overwrites a type of the same name in any case, so Add also
			// updates. The replaced entry gets a new rowid and moves in the enumeration order.
			m_db.Exec("INSERT OR REPLACE INTO [PnP$RelationshipTypes] (Name, Definition) VALUES (@p0,@p1)", type.Name, sb.ToString());
		}

		internal void WriteXml(XmlWriter w)
		{
			foreach (PnPRelationshipType t in this)
				t.WriteXml(w);
		}

		internal void ReadXml(XmlElement root)
		{
			// A type already stored under a name is kept, so the XML only adds missing types and
			// never overwrites one.
			foreach (XmlElement e in root.SelectNodes("RelationshipType"))
				if (!Contains(e.GetAttribute("name")))
					Add(PnPRelationshipType.FromXml(e));
		}

		public IEnumerator<PnPRelationshipType> GetEnumerator()
		{
			// All names are read first, in rowid order. Each type is then fetched through the
			// indexer, which costs one more query per type.
			foreach (object[] r in m_db.Query("SELECT Name FROM [PnP$RelationshipTypes] ORDER BY rowid"))
				yield return this[(string)r[0]];
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
