using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// One entry of an import/export map: a property of a class and the external column it is
    /// read from or written to.
    /// </summary>
    [Serializable]
    public class PnPMapEntry
    {
        public string ClassName { get; set; }
        public string PropertyName { get; set; }
        public string ExternalName { get; set; }
    }

    /// <summary>
    /// A named import/export map of the project, kept in its own XML file (XmlFileName, in the
    /// project's import/export settings folder).
    /// </summary>
    [Serializable]
    public class PnPMap : PnPCollectionItem
    {
        private string m_xmlFileName;

        public PnPMap()
        {
            Entries = new List<PnPMapEntry>();
        }

        public PnPMap(string name)
            : base(name)
        {
            Entries = new List<PnPMapEntry>();
        }

        /// <summary>
        /// File name of the map; by default its name with the extension .xml.
        /// </summary>
        public string XmlFileName
        {
            get { return String.IsNullOrEmpty(m_xmlFileName) ? Name + ".xml" : m_xmlFileName; }
            set { m_xmlFileName = value; }
        }

        public List<PnPMapEntry> Entries { get; set; }

        public void ToXmlFile(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(PnPMap)).Serialize(fs, this);
            }
        }

        public static PnPMap FromXmlFile(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                PnPMap map = (PnPMap)new XmlSerializer(typeof(PnPMap)).Deserialize(fs);
                if (String.IsNullOrEmpty(map.m_xmlFileName))
                    map.XmlFileName = Path.GetFileName(fileName);
                return map;
            }
        }
    }
}
