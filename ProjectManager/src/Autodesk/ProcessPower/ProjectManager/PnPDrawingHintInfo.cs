/*
 * Keeps a drawing's project hint as UTF-8 text of name=value lines in an Xrecord under the named
 * objects dictionary. Each property getter reads and parses the whole record, and each setter
 * reads it, changes one entry and writes every entry back. Reading never creates anything, while
 * any write creates the two dictionaries and the record that are missing. All access goes through
 * the transaction and database given to the constructor, so that transaction must still be open
 * whenever a property is used.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The project hint a drawing carries: which project (and part) it belongs to, its guid and
    /// path. Kept as name=value lines in the record "PnPDrawingHintInfo" of the drawing's
    /// Autodesk_PNP/PNP_PROJECTMGR dictionary; reading a drawing without a hint gives nulls,
    /// and writing creates the dictionaries.
    /// </summary>
    public class PnPDrawingHintInfo
    {
        private const string PNPDICT = "Autodesk_PNP";
        private const string PROJECTMGRDICT = "PNP_PROJECTMGR";
        private const string HINTRECORD = "PnPDrawingHintInfo";

        private Transaction m_tr;
        private Database m_db;

        /// <summary>
        /// The object keeps no values of its own, so every later get or set depends on this
        /// transaction still being active.
        /// </summary>
        public PnPDrawingHintInfo(Transaction tr, Database db)
        {
            m_tr = tr;
            m_db = db;
        }

        public string FileGuid
        {
            get { return Get("FileGuid"); }
            set { Set("FileGuid", value); }
        }

        public string FilePath
        {
            get { return Get("FilePath"); }
            set { Set("FilePath", value); }
        }

        public string ProjectXML
        {
            get { return Get("ProjectXML"); }
            set { Set("ProjectXML", value); }
        }

        public string PlantProjectXML
        {
            get { return Get("PlantProjectXML"); }
            set { Set("PlantProjectXML", value); }
        }

        /// <summary>
        /// The project part type of the drawing.
        /// </summary>
        public string FileType
        {
            get { return Get("FileType"); }
            set { Set("FileType", value); }
        }

        public string Version
        {
            get { return Get("Version"); }
            set { Set("Version", value); }
        }

        /// <summary>
        /// True when the drawing was last saved outside its project.
        /// </summary>
        public bool LastWriteNonProject
        {
            // A missing entry makes Get return null, which does not compare equal to "true", so
            // the result is false; "TRUE" or "True" give true.
            get { return String.Compare(Get("LastWriteNonProject"), "true", StringComparison.OrdinalIgnoreCase) == 0; }
            set { Set("LastWriteNonProject", value ? "true" : "false"); }
        }

        /// <summary>
        /// The drawing no longer belongs to a project: its project references are cleared.
        /// False when the drawing has no hint.
        /// </summary>
        public bool UpdateHint_OnDrawingRemovedFromProject()
        {
            // Checking with create false means a drawing without a hint gets no dictionaries just
            // from this call.
            if (GetRecord(false) == null)
                return false;
            // FilePath, Version, LastWriteNonProject and any other entries survive the rewrite.
            Dictionary<string, string> values = Read();
            values.Remove("FileGuid");
            values.Remove("ProjectXML");
            values.Remove("PlantProjectXML");
            values.Remove("FileType");
            Write(values);
            return true;
        }

        private string Get(string name)
        {
            string value;
            // A stored "Name=" gives an empty string, while an absent name gives null.
            return Read().TryGetValue(name, out value) ? value : null;
        }

        private void Set(string name, string value)
        {
            Dictionary<string, string> values = Read();
            // A null value deletes the entry, so a later Get returns null rather than an empty
            // string.
            if (value == null)
                values.Remove(name);
            else
                values[name] = value;
            Write(values);
        }

        private DBDictionary GetDictionary(DBDictionary parent, string name, bool create)
        {
            // An existing dictionary is opened for write when creating, because the caller may add
            // a child to it next.
            if (parent.Contains(name))
                return (DBDictionary)m_tr.GetObject(parent.GetAt(name), create ? OpenMode.ForWrite : OpenMode.ForRead);
            if (!create)
                return null;
            DBDictionary dict = new DBDictionary();
            parent.SetAt(name, dict);
            // The new dictionary is attached to its parent first and then registered, so it
            // commits or rolls back with the transaction.
            m_tr.AddNewlyCreatedDBObject(dict, true);
            return dict;
        }

        private Xrecord GetRecord(bool create)
        {
            // The named objects dictionary is opened for write only on the path that may add
            // entries.
            DBDictionary nod = (DBDictionary)m_tr.GetObject(m_db.NamedObjectsDictionaryId, create ? OpenMode.ForWrite : OpenMode.ForRead);
            DBDictionary pnp = GetDictionary(nod, PNPDICT, create);
            DBDictionary mgr = pnp != null ? GetDictionary(pnp, PROJECTMGRDICT, create) : null;
            if (mgr == null)
                return null;
            if (mgr.Contains(HINTRECORD))
                return (Xrecord)m_tr.GetObject(mgr.GetAt(HINTRECORD), create ? OpenMode.ForWrite : OpenMode.ForRead);
            if (!create)
                return null;
            Xrecord rec = new Xrecord();
            mgr.SetAt(HINTRECORD, rec);
            m_tr.AddNewlyCreatedDBObject(rec, true);
            return rec;
        }

        private Dictionary<string, string> Read()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            Xrecord rec = GetRecord(false);
            if (rec == null || rec.Data == null)
                return values;
            // For "FileGuid=a\nVersion=2\n", the split gives three pieces, and the final empty
            // piece has no '=' and is skipped.
            foreach (string line in Encoding.UTF8.GetString(rec.Data).Split('\n'))
            {
                int eq = line.IndexOf('=');
                // Only the first '=' splits, so "Path=a=b" yields the name Path with the value
                // "a=b". A line starting with '=' has an empty name and is dropped.
                if (eq > 0)
                    values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return values;
        }

        private void Write(Dictionary<string, string> values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in values)
                sb.Append(kv.Key).Append('=').Append(kv.Value.Replace('\n', ' ')).Append('\n');
            // The whole record is replaced, and the dictionaries and record are created if any is
            // missing.
            GetRecord(true).Data = Encoding.UTF8.GetBytes(sb.ToString());
        }
    }
}
