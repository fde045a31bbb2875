using System;
using System.IO;
using System.Xml;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Localized display strings, read from two XML string-table files: the project's
    /// customization file (written by SetLocalizedString) and the shipped translation file,
    /// looked up in that order. A file holds
    /// &lt;StringTables&gt;&lt;StringTable type="PROJECT"&gt;&lt;String key=".." subKey=".." override=".."&gt;text&lt;/String&gt;...
    /// An entry whose override attribute equals Override (a drawing standard such as "DIN") is
    /// preferred to one without that attribute. A missing file holds no strings.
    /// </summary>
    public class AppStringTableReader
    {
        public enum StringTableType
        {
            PROJECT,
            eProject,
            ePropertyDisplayNames,
            eDrawingCategories,
            DrawingProperty,
            PROJECTCUSTOMCOLUMNS,
            PROJECTPICKLISTNAME,
            PROJECTPICKLISTVALUE,
            PROJECTPICKLISTDESCRIPTION,
            StringTable_UIStrings,
            PROJECT_AUTOGEN_TEXT,
            PROJECT_AUTOGEN_DESCRIPTIONS,
            DRAWING_AUTOGEN_TEXT,
            DRAWING_AUTOGEN_DESCRIPTIONS,
            SPEC_DEFINITION_TEXT,
            SPEC_DEFINITION_DESCRIPTIONS
        }

        private string m_translationFile;
        private string m_customizationFile;
        private XmlDocument m_translation;
        private XmlDocument m_customization;

        public AppStringTableReader()
        {
        }

        /// <summary>
        /// The drawing standard whose entries are preferred, e.g. "DIN".
        /// </summary>
        public string Override { get; set; }

        public string TranslationFile
        {
            get { return m_translationFile; }
            set { m_translationFile = value; m_translation = null; }
        }

        public string CustomizationFile
        {
            get { return m_customizationFile; }
            set { m_customizationFile = value; m_customization = null; }
        }

        public bool FindLocalizedString(StringTableType type, string key, ref string value)
        {
            return FindLocalizedString(type, key, null, ref value);
        }

        /// <summary>
        /// Looks up the string of key (and subKey, e.g. a picklist and one of its values). Leaves
        /// value as it was and returns false when no table holds it.
        /// </summary>
        public bool FindLocalizedString(StringTableType type, string key, string subKey, ref string value)
        {
            if (m_customization == null)
                m_customization = Read(m_customizationFile);
            return Find(new XmlDocument[] { m_customization, Translation }, type, key, subKey, ref value);
        }

        /// <summary>
        /// Like FindLocalizedString, but only in the shipped translation file, not in the
        /// project's customizations.
        /// </summary>
        public bool FindGlobalString(StringTableType type, string key, ref string value)
        {
            return Find(new XmlDocument[] { Translation }, type, key, null, ref value);
        }

        private XmlDocument Translation
        {
            get
            {
                if (m_translation == null)
                    m_translation = Read(m_translationFile);
                return m_translation;
            }
        }

        private bool Find(XmlDocument[] docs, StringTableType type, string key, string subKey, ref string value)
        {
            foreach (XmlDocument doc in docs)
            {
                XmlElement found = null;
                foreach (XmlElement e in Entries(doc, type, key, subKey))
                {
                    if (found == null || (!string.IsNullOrEmpty(Override) && e.GetAttribute("override") == Override))
                        found = e;
                }
                if (found != null)
                {
                    value = found.InnerText;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the string of key (and subKey) into the customization file.
        /// </summary>
        public void SetLocalizedString(StringTableType type, string key, string subKey, string value)
        {
            if (string.IsNullOrEmpty(m_customizationFile))
                return;
            m_customization = Read(m_customizationFile);
            XmlElement entry = null;
            foreach (XmlElement e in Entries(m_customization, type, key, subKey))
            {
                if (!e.HasAttribute("override"))
                    entry = e;
            }
            if (entry == null)
            {
                XmlElement table = null;
                foreach (XmlElement t in m_customization.DocumentElement.SelectNodes("StringTable"))
                {
                    if (t.GetAttribute("type") == type.ToString())
                        table = t;
                }
                if (table == null)
                {
                    table = m_customization.CreateElement("StringTable");
                    table.SetAttribute("type", type.ToString());
                    m_customization.DocumentElement.AppendChild(table);
                }
                entry = m_customization.CreateElement("String");
                entry.SetAttribute("key", key);
                if (subKey != null)
                    entry.SetAttribute("subKey", subKey);
                table.AppendChild(entry);
            }
            entry.InnerText = value ?? string.Empty;
            string dir = Path.GetDirectoryName(m_customizationFile);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            m_customization.Save(m_customizationFile);
        }

        private static XmlDocument Read(string file)
        {
            XmlDocument doc = new XmlDocument();
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
                doc.Load(file);
            else
                doc.LoadXml("<StringTables/>");
            return doc;
        }

        private static System.Collections.Generic.IEnumerable<XmlElement> Entries(XmlDocument doc, StringTableType type, string key, string subKey)
        {
            foreach (XmlElement table in doc.DocumentElement.SelectNodes("StringTable"))
            {
                if (table.GetAttribute("type") != type.ToString())
                    continue;
                foreach (XmlElement e in table.SelectNodes("String"))
                {
                    if (string.Equals(e.GetAttribute("key"), key, StringComparison.OrdinalIgnoreCase)
                        && (subKey == null ? !e.HasAttribute("subKey")
                                           : string.Equals(e.GetAttribute("subKey"), subKey, StringComparison.OrdinalIgnoreCase)))
                        yield return e;
                }
            }
        }
    }
}
