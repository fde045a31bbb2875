// Where a project's database lives: for a local project a SQLite file.
using System.IO;
using System.Xml;

namespace Autodesk.ProcessPower.DataObjects
{
	public class PnPDatabaseLink
	{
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
	}
}
