using System;
using System.Collections.Specialized;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.PnPCommonDbx
{
    /// <summary>
    /// Drawing-level helpers of the project manager: tag uniqueness, the "tag being assigned"
    /// mark, and the model references (NW models, point clouds) a drawing holds.
    /// </summary>
    public class PnPCommonUtilsDbxMgd
    {
        private const string TAGREGISTRY = "PnPTagRegistry";
        private static int s_tagBeingAssigned = -1;

        /// <summary>
        /// Marks the row whose tag is being assigned and returns the previous mark (-1 for none),
        /// so that passing it back restores the previous state.
        /// </summary>
        public int setTagIsBeingAssigned(int rowId)
        {
            int previous = s_tagBeingAssigned;
            s_tagBeingAssigned = rowId;
            return previous;
        }

        /// <summary>
        /// False when the tag registry holds the tag for another row; then rowIdFound is that row
        /// and dwgIdFound a drawing it is linked in (-1 when not linked).
        /// </summary>
        public bool isTagUnique(DataLinksManager dlm, string tag, ref int dwgIdFound, ref int rowIdFound, int rowId)
        {
            int found = dlm.FindRowByTag(TAGREGISTRY, tag);
            if (found <= 0 || found == rowId)
                return true;
            rowIdFound = found;
            foreach (PpObjectId oid in dlm.FindAcPpObjectIds(found))
            {
                dwgIdFound = oid.DwgId;
                break;
            }
            return false;
        }

        public static StringCollection CollectRefrencedNWModels(Database db)
        {
            return CollectReferences(db, "BIM_DEFINITIONS");
        }

        public static StringCollection CollectRefrencedPointCloudModels(Database db)
        {
            return CollectReferences(db, "POINTCLOUD_EX_DICT");
        }

        /// <summary>
        /// Paths kept (as text records) in a definitions dictionary of the drawing's named
        /// objects dictionary; empty when the drawing has none.
        /// </summary>
        private static StringCollection CollectReferences(Database db, string dictionaryName)
        {
            StringCollection paths = new StringCollection();
            using (OpenCloseTransaction tr = new OpenCloseTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                if (nod.Contains(dictionaryName))
                {
                    DBDictionary defs = tr.GetObject(nod.GetAt(dictionaryName), OpenMode.ForRead) as DBDictionary;
                    if (defs != null)
                    {
                        foreach (DBDictionaryEntry entry in defs)
                        {
                            Xrecord rec = tr.GetObject(entry.Value, OpenMode.ForRead) as Xrecord;
                            if (rec != null && rec.Data != null)
                                paths.Add(Encoding.UTF8.GetString(rec.Data));
                        }
                    }
                }
                tr.Commit();
            }
            return paths;
        }
    }
}
