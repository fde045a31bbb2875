// Stand-in for the CAD host's block table and the definitions of external references, underlays and raster
// images (Autodesk.AutoCAD.DatabaseServices): plain records kept in memory with their drawing (the block table is
// saved in the drawing's file). Only the members the libraries call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>The blocks of a drawing (layouts, plain blocks and external references).</summary>
    public class BlockTable : DBObject, IEnumerable<ObjectId>
    {
        readonly List<BlockTableRecord> m_records = new List<BlockTableRecord>();

        public ObjectId Add(BlockTableRecord record)
        {
            record.AddTo(Database);
            m_records.Add(record);
            return record.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            foreach (BlockTableRecord r in m_records)
                yield return r.ObjectId;
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal override void Write(System.IO.BinaryWriter w)
        {
            w.Write(m_records.Count);
            foreach (BlockTableRecord r in m_records)
            {
                w.Write(r.m_handle);
                r.Write(w);
            }
        }

        internal override void Read(System.IO.BinaryReader r, Database db)
        {
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                var record = new BlockTableRecord { m_handle = r.ReadInt64() };
                record.Read(r, db);
                Add(record);
            }
        }
    }

    public class BlockTableRecord : DBObject
    {
        public string Name { get; set; }
        public bool IsAnonymous { get; set; }
        public bool IsLayout { get; set; }
        public bool IsFromExternalReference { get; set; }
        public bool IsFromOverlayReference { get; set; }
        public bool IsUnloaded { get; set; }
        public string PathName { get; set; }

        internal override void Write(System.IO.BinaryWriter w)
        {
            w.Write(Name ?? "");
            w.Write(PathName ?? "");
            w.Write((IsAnonymous ? 1 : 0) | (IsLayout ? 2 : 0) | (IsFromExternalReference ? 4 : 0) | (IsFromOverlayReference ? 8 : 0) | (IsUnloaded ? 16 : 0));
        }

        internal override void Read(System.IO.BinaryReader r, Database db)
        {
            Name = r.ReadString();
            PathName = r.ReadString();
            int flags = r.ReadInt32();
            IsAnonymous = (flags & 1) != 0;
            IsLayout = (flags & 2) != 0;
            IsFromExternalReference = (flags & 4) != 0;
            IsFromOverlayReference = (flags & 8) != 0;
            IsUnloaded = (flags & 16) != 0;
        }
    }

    public abstract class UnderlayDefinition : DBObject
    {
        public string ActiveFileName { get; set; }

        /// <summary>The key of the named-objects dictionary that holds the definitions of a kind.</summary>
        public static string GetDictionaryKey(Type type)
        {
            if (type == typeof(DwfDefinition)) return "DWFDEFINITIONS";
            if (type == typeof(PdfDefinition)) return "PDFDEFINITIONS";
            if (type == typeof(DgnDefinition)) return "DGNDEFINITIONS";
            throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, type.FullName);
        }
    }

    public class DwfDefinition : UnderlayDefinition { }
    public class PdfDefinition : UnderlayDefinition { }
    public class DgnDefinition : UnderlayDefinition { }

    public class RasterImageDef : DBObject
    {
        public string ActiveFileName { get; set; }
        public bool IsEmbedded { get; set; }

        /// <summary>The drawing's image dictionary (IMAGE_DICT of the named objects), or Null.</summary>
        public static ObjectId GetImageDictionary(Database db)
        {
            var nod = (DBDictionary)DBObject.Find(db.NamedObjectsDictionaryId);
            return nod.Contains("IMAGE_DICT") ? nod.GetAt("IMAGE_DICT") : ObjectId.Null;
        }
    }
}
