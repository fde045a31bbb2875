// Stand-in for the CAD host's COM automation objects (Autodesk.AutoCAD.Interop): the application and its
// documents, passed on to the ApplicationServices stand-in. Only the members the libraries call.
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Interop
{
    /// <summary>
    /// These objects wrap the ApplicationServices documents: SaveAs always writes the current DWG
    /// version and ignores the save type and security arguments, which the host's COM SaveAs
    /// honours.
    /// </summary>
    public class AcadApplication
    {
        internal AcadApplication(DocumentCollection documents) { Documents = new AcadDocuments(documents); }

        public AcadDocuments Documents { get; private set; }

        /// <summary>The host's install folder.</summary>
        public string Path { get { return System.IO.Path.GetDirectoryName(typeof(AcadApplication).Assembly.Location); } }
    }

    public class AcadDocuments
    {
        readonly DocumentCollection m_documents;
        internal AcadDocuments(DocumentCollection documents) { m_documents = documents; }

        public AcadDocument Add(object template) { return new AcadDocument(m_documents.Add(template as string)); }
    }

    public class AcadDocument
    {
        readonly Document m_document;
        internal AcadDocument(Document document) { m_document = document; }

        public bool Saved { get { return !m_document.Database.Unsaved; } }

        public void Save() { SaveAs(m_document.Name, null, null); }

        public void SaveAs(string fullFileName, object saveAsType, object securityParams)
        {
            m_document.Database.SaveAs(fullFileName, DwgVersion.Current);
            m_document.Name = fullFileName;
        }

        public void Close(object saveChanges, object fileName)
        {
            if (saveChanges is bool && (bool)saveChanges)
                SaveAs(fileName as string ?? m_document.Name, null, null);
            m_document.Close();
        }
    }
}

namespace Autodesk.AutoCAD.Interop.Common { internal static class NamespaceMarker { } }
