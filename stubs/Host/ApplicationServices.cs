// Stand-in for the CAD host's application and documents (Autodesk.AutoCAD.ApplicationServices): the open
// drawings of the session, each with its drawing database and command line. Only the members the
// libraries call; no application logic.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        static readonly DocumentCollection s_documents = new DocumentCollection();
        static Interop.AcadApplication s_acadApplication;

        public static DocumentCollection DocumentManager { get { return s_documents; } }

        /// <summary>The host's COM application object (an Interop.AcadApplication).</summary>
        public static object AcadApplication
        {
            get
            {
                if (s_acadApplication == null)
                    s_acadApplication = new Interop.AcadApplication(s_documents);
                return s_acadApplication;
            }
        }
    }

    /// <summary>The drawings open in the session; the last one opened is the active one.</summary>
    public class DocumentCollection : IEnumerable
    {
        readonly List<Document> m_documents = new List<Document>();

        public int Count { get { return m_documents.Count; } }

        public Document MdiActiveDocument { get; set; }

        /// <summary>Opens a new drawing made from a template drawing file (none: an empty drawing).</summary>
        public Document Add(string templateFileName)
        {
            var db = new Database(true, false);
            if (!string.IsNullOrEmpty(templateFileName) && System.IO.File.Exists(templateFileName))
                db.ReadDwgFile(templateFileName, System.IO.FileShare.Read, true, "");
            return Open(db, "Drawing" + (m_documents.Count + 1) + ".dwg", false);
        }

        /// <summary>Opens a drawing file.</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            var db = new Database(false, false);
            db.ReadDwgFile(fileName, System.IO.FileShare.Read, true, "");
            return Open(db, fileName, forReadOnly);
        }

        Document Open(Database db, string name, bool readOnly)
        {
            var doc = new Document(this, db, name, readOnly);
            m_documents.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Close(Document doc)
        {
            m_documents.Remove(doc);
            if (MdiActiveDocument == doc)
                MdiActiveDocument = m_documents.Count > 0 ? m_documents[m_documents.Count - 1] : null;
        }

        public IEnumerator GetEnumerator() { return m_documents.GetEnumerator(); }
    }

    public class Document
    {
        readonly DocumentCollection m_owner;
        readonly List<string> m_commands = new List<string>();

        internal Document(DocumentCollection owner, Database db, string name, bool readOnly)
        {
            m_owner = owner;
            Database = db;
            Name = name;
            IsReadOnly = readOnly;
            Editor = new Editor();
        }

        public string Name { get; internal set; }
        public Database Database { get; private set; }
        public bool IsReadOnly { get; private set; }
        public Editor Editor { get; private set; }

        /// <summary>Command strings queued for the host's command line, in order.</summary>
        public IList<string> QueuedCommands { get { return m_commands; } }

        public DocumentLock LockDocument() { return new DocumentLock(); }

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            m_commands.Add(command);
        }

        internal void Close() { m_owner.Close(this); }
    }

    public static class DocumentExtension
    {
        /// <summary>The document's COM object (an Interop.AcadDocument).</summary>
        public static object GetAcadDocument(this Document doc) { return new Interop.AcadDocument(doc); }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get { return ApplicationServices.Application.DocumentManager; } }
    }
}
