// Stand-in for the CAD host's drawing database (Autodesk.AutoCAD.DatabaseServices): a drawing keeps its objects and
// named dictionaries in memory and reads/saves them in a plain file of its own. No application logic lives here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1 }

    public enum DwgVersion { Current = 0, AC1032 = 33 }

    public struct ObjectId : IEquatable<ObjectId>
    {
        readonly IntPtr m_id;
        public ObjectId(IntPtr id) { m_id = id; }
        public static readonly ObjectId Null = new ObjectId(IntPtr.Zero);
        public IntPtr OldIdPtr { get { return m_id; } }
        /// <summary>The object's handle: its identity in its drawing, kept in the drawing's file.</summary>
        public Handle Handle { get { DBObject obj = DBObject.Find(this); return new Handle(obj == null ? 0 : obj.m_handle); } }
        public bool IsNull { get { return m_id == IntPtr.Zero; } }
        public bool Equals(ObjectId other) { return m_id == other.m_id; }
        public override bool Equals(object obj) { return obj is ObjectId && Equals((ObjectId)obj); }
        public override int GetHashCode() { return m_id.GetHashCode(); }
        public override string ToString() { return "(" + m_id.ToInt64() + ")"; }
    }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
    }

    /// <summary>An object of a drawing; its id is unique in the process, its handle in its drawing.</summary>
    public class DBObject : DisposableWrapper
    {
        static long s_lastId;
        internal static readonly Dictionary<ObjectId, DBObject> s_objects = new Dictionary<ObjectId, DBObject>();

        protected DBObject() { }
        protected DBObject(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete) { }

        public ObjectId ObjectId { get; private set; }
        public Database Database { get; private set; }
        internal long m_handle;

        internal void AddTo(Database db)
        {
            if (!ObjectId.IsNull)
                return;
            Database = db;
            lock (s_objects)
            {
                ObjectId = new ObjectId(new IntPtr(++s_lastId));
                s_objects[ObjectId] = this;
            }
            db.AddHandle(this);
        }

        internal static DBObject Find(ObjectId id)
        {
            DBObject obj;
            lock (s_objects)
                s_objects.TryGetValue(id, out obj);
            return obj;
        }

        // Objects stay in their drawing after a using block ends: nothing native to free.
        protected override void Dispose(bool disposing) { }

        internal virtual void Write(BinaryWriter w) { }
        internal virtual void Read(BinaryReader r, Database db) { }
    }

    public abstract class Entity : DBObject
    {
        protected Entity(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete) { }
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(ObjectId value) { Value = value; }
        public ObjectId Value { get; }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        readonly SortedDictionary<string, DBObject> m_entries = new SortedDictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string key) { return m_entries.ContainsKey(key); }

        public ObjectId GetAt(string key)
        {
            DBObject obj;
            if (!m_entries.TryGetValue(key, out obj))
                throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
            return obj.ObjectId;
        }

        public ObjectId SetAt(string key, DBObject value)
        {
            m_entries[key] = value;
            value.AddTo(Database);
            return value.ObjectId;
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator()
        {
            foreach (var e in m_entries)
                yield return new DBDictionaryEntry(e.Value.ObjectId);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal override void Write(BinaryWriter w)
        {
            w.Write(m_entries.Count);
            foreach (var e in m_entries)
            {
                w.Write(e.Key);
                w.Write(e.Value is DBDictionary ? "D" : "X");
                w.Write(e.Value.m_handle);
                e.Value.Write(w);
            }
        }

        internal override void Read(BinaryReader r, Database db)
        {
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                string key = r.ReadString();
                DBObject value = r.ReadString() == "D" ? (DBObject)new DBDictionary() : new Xrecord();
                value.m_handle = r.ReadInt64();
                SetAt(key, value);
                value.Read(r, db);
            }
        }
    }

    /// <summary>A dictionary entry that holds plain data.</summary>
    public class Xrecord : DBObject
    {
        public byte[] Data { get; set; }

        internal override void Write(BinaryWriter w)
        {
            byte[] data = Data ?? new byte[0];
            w.Write(data.Length);
            w.Write(data);
        }

        internal override void Read(BinaryReader r, Database db) { Data = r.ReadBytes(r.ReadInt32()); }
    }

    /// <summary>A drawing. Its UnmanagedObject is a stable native pointer that maps back to it.</summary>
    public class Database : DisposableWrapper
    {
        const string FileTag = "HOSTDWG1";
        DBDictionary m_nod;
        bool m_undoRecording = true;
        long m_lastHandle;
        readonly Dictionary<long, ObjectId> m_handles = new Dictionary<long, ObjectId>();
        internal bool Unsaved; // a committed change not yet saved

        /// <summary>
        /// Both flags are ignored, so the drawing starts with only its named-objects dictionary,
        /// whereas AutoCAD with buildDefaultDrawing true builds the default tables and layouts.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
            : base(Marshal.AllocHGlobal(IntPtr.Size), true)
        {
            FingerprintGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
            m_nod = new DBDictionary();
            m_nod.AddTo(this);
        }

        public Database() : this(true, true) { }

        protected override void DeleteUnmanagedObject() { Marshal.FreeHGlobal(UnmanagedObject); }

        /// <summary>Gives a new object of the drawing the next handle (one read from the file keeps its own).</summary>
        internal void AddHandle(DBObject obj)
        {
            if (obj.m_handle == 0)
                obj.m_handle = ++m_lastHandle;
            m_handles[obj.m_handle] = obj.ObjectId;
        }

        /// <summary>The object of the drawing with that handle.</summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            // createIfNotFound and identifier are ignored, and a handle not in the drawing always
            // throws KeyNotFound, whereas AutoCAD with createIfNotFound true makes a new id for
            // it.
            ObjectId id;
            if (!m_handles.TryGetValue(objHandle.Value, out id))
                throw new Runtime.Exception(ErrorStatus.KeyNotFound, "Handle " + objHandle.Value);
            return id;
        }

        public string FingerprintGuid { get; set; }
        public string Filename { get; private set; }
        public ObjectId NamedObjectsDictionaryId { get { return m_nod.ObjectId; } }
        public bool UndoRecording { get { return m_undoRecording; } }
        public void DisableUndoRecording(bool disable) { m_undoRecording = !disable; }
        /// <summary>True while the host undoes in this drawing (the host sets it).</summary>
        public bool IsUndoing { get; set; }
        public bool RetainOriginalThumbnailBitmap { get; set; }
        public TransactionManager TransactionManager { get { return new TransactionManager(this); } }
        public System.Drawing.Bitmap ThumbnailBitmap { get; set; }

        BlockTable m_blockTable;
        /// <summary>
        /// The block table is made empty on first request, with no model space or paper space
        /// records, unlike a default AutoCAD drawing; SaveAs writes it only once it has been made.
        /// </summary>
        public ObjectId BlockTableId
        {
            get
            {
                if (m_blockTable == null)
                {
                    m_blockTable = new BlockTable();
                    m_blockTable.AddTo(this);
                }
                return m_blockTable.ObjectId;
            }
        }

        /// <summary>Reads a drawing exchange file; the stand-in's exchange format is its own drawing file.</summary>
        public void DxfIn(string fileName, string logFilename) { ReadDwgFile(fileName, FileShare.Read, true, null); }

        /// <summary>The stand-in reads a drawing file whole, so nothing stays open.</summary>
        public void CloseInput(bool closeFile) { }

        /// <summary>
        /// Reads only files in the format SaveAs writes here (tag, fingerprint, last handle,
        /// dictionaries, then block table), not DWG; mode, allowCPConversion and password are
        /// ignored.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare mode, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName))
                throw new Runtime.Exception(ErrorStatus.FileNotFound, fileName);
            using (var r = new BinaryReader(File.OpenRead(fileName)))
            {
                if (r.ReadString() != FileTag)
                    throw new Runtime.Exception(ErrorStatus.InvalidInput, fileName);
                FingerprintGuid = r.ReadString();
                m_lastHandle = r.ReadInt64();
                m_handles.Clear();
                m_nod = new DBDictionary();
                m_nod.AddTo(this);
                m_nod.Read(r, this);
                m_blockTable = null;
                if (r.BaseStream.Position < r.BaseStream.Length)
                    ((BlockTable)DBObject.Find(BlockTableId)).Read(r, this);
            }
            Filename = fileName;
        }

        /// <summary>Raised when a save of the drawing begins, before its file is written.</summary>
        public event DatabaseIOEventHandler BeginSave;

        /// <summary>
        /// Writes this stub's own format, not DWG, and ignores version.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            if (BeginSave != null)
                BeginSave(this, new DatabaseIOEventArgs());
            using (var w = new BinaryWriter(File.Create(fileName)))
            {
                w.Write(FileTag);
                w.Write(FingerprintGuid);
                w.Write(m_lastHandle);
                m_nod.Write(w);
                if (m_blockTable != null)
                    m_blockTable.Write(w);
            }
            Filename = fileName;
            Unsaved = false;
        }
    }

    public delegate void DatabaseIOEventHandler(object sender, DatabaseIOEventArgs e);

    public class DatabaseIOEventArgs : EventArgs
    {
    }

    public class Transaction : IDisposable
    {
        readonly List<Database> m_written = new List<Database>();

        public virtual DBObject GetObject(ObjectId id, OpenMode mode)
        {
            DBObject obj = DBObject.Find(id);
            if (obj == null)
                throw new Runtime.Exception(ErrorStatus.NullObjectPointer, "Object " + id + " is not in a drawing");
            if (mode == OpenMode.ForWrite && obj.Database != null)
                m_written.Add(obj.Database);
            return obj;
        }

        /// <summary>
        /// openErased is ignored, since nothing in this stub is ever erased.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return GetObject(id, mode); }

        /// <summary>
        /// Does nothing here, whereas AutoCAD ties the new object to the transaction so that an
        /// abort removes it.
        /// </summary>
        public virtual void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public virtual void Commit() { foreach (Database db in m_written) db.Unsaved = true; }
        /// <summary>
        /// Disposing without Commit keeps every change, unlike AutoCAD, where it aborts the
        /// transaction and rolls the changes back.
        /// </summary>
        public void Dispose() { }
    }

    public class OpenCloseTransaction : Transaction { }

    public class TransactionManager
    {
        internal TransactionManager(Database db) { }
        public Transaction StartTransaction() { return new Transaction(); }
    }

    public class HostApplicationServices
    {
        static readonly HostApplicationServices s_current = new HostApplicationServices();
        public static HostApplicationServices Current { get { return s_current; } }
        public static Database WorkingDatabase { get; set; }
        /// <summary>
        /// A fixed key here, whereas AutoCAD returns the registry root of the installed product.
        /// </summary>
        public string UserRegistryProductRootKey { get { return @"Software\EnterpriseApplications\Host"; } }
    }
}
