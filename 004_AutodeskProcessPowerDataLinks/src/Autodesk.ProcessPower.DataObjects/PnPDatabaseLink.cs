// Where a project's database lives: for a local project a SQLite file. A cache file (.dcf) records the link it was made with.
using System.IO;
using System.Xml;

namespace Autodesk.ProcessPower.DataObjects
{
	public class PnPDatabaseLink
	{
		public PnPDatabaseLink() { }

		public PnPDatabaseLink(string dataSource) { DataSource = dataSource; }

		/// <summary>The database file; empty means the cache file itself.</summary>
		public string DataSource { get; set; }

		public void ToXmlFile(string fileName, bool bOverwrite)
		{
			if (!bOverwrite && File.Exists(fileName))
				throw new IOException(fileName + " exists");
			XmlDocument doc = new XmlDocument();
			XmlElement e = doc.CreateElement("PnPDatabaseLink");
			e.SetAttribute("DataSource", DataSource ?? "");
			doc.AppendChild(e);
			doc.Save(fileName);
		}

		public static PnPDatabaseLink FromXmlFile(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			return new PnPDatabaseLink(doc.DocumentElement.GetAttribute("DataSource"));
		}
	}
}
