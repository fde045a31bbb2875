/*
 * Describes a link between two project items. Each side holds a part name, an item GUID, a server
 * DocFile and a DocVersion, and the link carries a type string. Three constructors fill it from
 * project files, from project files plus server documents, or from raw values. Everything is
 * read-only after construction except the two relative file names. Callers pick the side opposite
 * a GUID they already know to find the related item, so nothing here marks either side as the
 * source.
 */
using System;
using Autodesk.ProcessPower.PnPProjectManager;

namespace Autodesk.ProcessPower.ProjectManager
{
    public class ProjectFileAssociation
    {
        private string m_prjpartname1;
        private string m_prjpartname2;
        private string m_item1;
        private string m_item2;
        private DocFile m_doc1;
        private DocFile m_doc2;
        private DocVersion m_ver1;
        private DocVersion m_ver2;
        private string m_type;

        /// <summary>
        /// Fills identity only; documents and versions stay null. A null item leaves its GUID and
        /// part name empty and its relative file name null.
        /// </summary>
        public ProjectFileAssociation(PnPProjectFile item1, PnPProjectFile item2, string assoctype)
        {
            m_item1         = String.Empty;
            m_prjpartname1  = String.Empty;
            m_item2         = String.Empty;
            m_prjpartname2  = String.Empty;
            if (null != item1)
            {
                m_item1         = item1.Guid;
                // Needs item1 to have an owner project with an owner plant project, since the part
                // name is looked up through both.
                m_prjpartname1  = item1.OwnerProject.OwnerPlantProject.ProjectPartName(item1.OwnerProject);
                RelativeFileName1 = item1.RelativeFileName;
            }
            if (null != item2) 
            {
                m_item2         = item2.Guid;
                m_prjpartname2  = item2.OwnerProject.OwnerPlantProject.ProjectPartName(item2.OwnerProject);
                RelativeFileName2 = item2.RelativeFileName;
            }
            m_ver1 = null;
            m_doc1 = null;
            m_ver2 = null;
            m_doc2 = null;
            m_type = assoctype;
        }
        /// <summary>
        /// Handles identity like the constructor above and also stores the documents and versions
        /// as given, nulls included; the stored version is separate from the doc's own Version and
        /// need not match it.
        /// </summary>
        public ProjectFileAssociation(PnPProjectFile item1, DocFile doc1, DocVersion v1, PnPProjectFile item2, DocFile doc2, DocVersion v2, string assoctype)
        {
            m_item1         = String.Empty;
            m_prjpartname1  = String.Empty;
            m_item2         = String.Empty;
            m_prjpartname2  = String.Empty;
            if (null != item1)
            {
                m_item1         = item1.Guid;
                m_prjpartname1  = item1.OwnerProject.OwnerPlantProject.ProjectPartName(item1.OwnerProject);
                RelativeFileName1 = item1.RelativeFileName;
            }
            if (null != item2)
            {
                m_item2         = item2.Guid;
                m_prjpartname2  = item2.OwnerProject.OwnerPlantProject.ProjectPartName(item2.OwnerProject);
                RelativeFileName2 = item2.RelativeFileName;
            }
            m_ver1 = v1;
            m_doc1 = doc1;
            m_ver2 = v2;
            m_doc2 = doc2;
            m_type = assoctype;
        }
        /// <summary>
        /// Stores every value as given with no null handling, so unlike the other constructors the
        /// GUIDs and part names can be null here, and the relative file names stay null.
        /// </summary>
        public ProjectFileAssociation(string prjpart1, string itemguid1, DocFile doc1, DocVersion v1, string prjpart2, string itemguid2, DocFile doc2, DocVersion v2, string assoctype)
        {
            m_prjpartname1  = prjpart1;
            m_item1         = itemguid1;
            m_ver1          = v1;
            m_doc1          = doc1;
            m_prjpartname2  = prjpart2;
            m_item2         = itemguid2;
            m_ver2          = v2;
            m_doc2          = doc2;
            m_type          = assoctype;
        }

        public string ProjectPartName1
        {
            get { return m_prjpartname1; }
        }

        public string ItemGuid1
        {
            get { return m_item1; }
        }

        public DocFile Doc1
        {
            get { return m_doc1; }
        }

        public DocVersion Ver1
        {
            get { return m_ver1; }
        }

        public string ProjectPartName2
        {
            get { return m_prjpartname2; }
        }

        public string ItemGuid2
        {
            get { return m_item2; }
        }

        public DocFile Doc2
        {
            get { return m_doc2; }
        }

        public DocVersion Ver2
        {
            get { return m_ver2; }
        }

        public string AssocType 
        {
            get { return m_type; }
        }

        /// <summary>
        /// Set by the project-file constructors or later by callers; the raw-value constructor
        /// leaves it null.
        /// </summary>
        public string RelativeFileName1 { get; set; }

        public string RelativeFileName2 { get; set; }
    }
}
