/*
 * Resolves the project's support file and directory paths from the project XML, and manages tag
 * formats, project categories and project, drawing and picklist properties stored in the project
 * database. Each path getter calls assertLatestXmlState and then resolves its path only once into
 * a backing field. Setters null that field before writing the XML, so the next read resolves the
 * new value, and ClearProjectSupportFilesCache nulls all of the path fields together. Tag formats
 * are read through a case-insensitive in-memory dictionary that SetTagFormat and DeleteTagFormat
 * discard after changing the table. Most data-layer calls catch exceptions, report them through
 * FireErrorOccurred, and return false, null or an empty result instead of throwing.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using System.Collections.Generic;

using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.ProjectManager
{
    public abstract partial class Project : XmlDocument
    {
        #region Project Items
        /// <summary>
        /// Looks up the item id for the guid through DataLinksManager and passes it to the other
        /// GetProjectItem overload. Returns null, without any lookup, when no DataLinksManager is
        /// present.
        /// </summary>
        public PnPProjectItem GetProjectItem(string guid)
        {
            if (DataLinksManager != null)
                return GetProjectItem(DataLinksManager.GetItemId(guid));

            return null;
        }

        /// <summary>
        /// Returns true only when RemoveItem finishes without throwing. An exception is passed to
        /// FireErrorOccurred with its message and the exception object, and the method then returns
        /// false. Without a DataLinksManager it returns false and raises no event.
        /// </summary>
        public bool RemoveProjectItem(string guid)
        {
            if (DataLinksManager == null)
                return false;

            try
            {
                DataLinksManager.RemoveItem(guid);
                return true;
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs evArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                this.FireErrorOccurred(evArgs);
            }
            return false;
        }

        /// <summary>
        /// Same contract as the guid overload, but removes by row id: true on success, false with
        /// an error event on an exception, and false with no event when no DataLinksManager is
        /// present.
        /// </summary>
        public bool RemoveProjectItem(int rid)
        {
            if (DataLinksManager == null)
                return false;

            try
            {
                DataLinksManager.RemoveItem(rid);
                return true;
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs evArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                this.FireErrorOccurred(evArgs);
            }
            return false;
        }
        #endregion

        #region Virtual Public Methods
        /// <summary>
        /// Nulls every lazily resolved path field so that the next getter call re-reads the XML.
        /// The two tool palette group name fields and the tag format dictionary are not reset here.
        /// </summary>
        public virtual void ClearProjectSupportFilesCache()
        {
            m_sSymbolAndStyleCacheFile = null;
            m_sDataCacheFile = null;
            m_sAnnotationStyleCacheFile = null;
            m_sDwtTemplateFile = null;
            m_sProjectDwfSettingsFile = null;
            m_sProjectDirectory = null;
            m_sProjectDwgDirectory = null;
            m_SymbolsDirectory = null;
            m_SymbolsDirectoryRegistry = null;
            m_sReportQueriesDirectory = null;
            m_sImportExportSettingsDirectory = null;
            m_sToolPaletteDirectory = null;
            m_substPalettesFile = null;
        }
        #endregion

        #region Identical Properties from Plant and Onpipe Project
        /// <summary>
        /// Getter pattern shared by the path properties below: only a null field triggers
        /// resolution. An empty string from getProjectFile, which it returns when no project XML
        /// path is set, is therefore kept until a setter or ClearProjectSupportFilesCache nulls the
        /// field.
        /// </summary>
        public string SymbolAndStyleCacheFile
        {
            get
            {
                assertLatestXmlState();
                if (m_sSymbolAndStyleCacheFile == null)
                    m_sSymbolAndStyleCacheFile = getProjectFile("ProjectFiles/SymbolAndStyleCacheFile");

                return m_sSymbolAndStyleCacheFile;
            }
            // The field is nulled before writing so the next read resolves the stored value rather
            // than returning the old one. Only the element name is passed, because setProjectFile
            // finds or creates the ProjectFiles container itself.
            set
            {
                m_sSymbolAndStyleCacheFile = null;
                setProjectFile("SymbolAndStyleCacheFile", value);
            }
        }

        /// <summary>
        /// Resolved from the ProjectFiles/DataCacheFile node, using the same lazy resolution and
        /// setter reset as SymbolAndStyleCacheFile.
        /// </summary>
        public string DataCacheFile
        {
            get
            {
                assertLatestXmlState();
                if (m_sDataCacheFile == null)
                    m_sDataCacheFile = getProjectFile("ProjectFiles/DataCacheFile");

                return m_sDataCacheFile;
            }
            set
            {
                m_sDataCacheFile = null;
                setProjectFile("DataCacheFile", value);
            }
        }

        /// <summary>
        /// Returns the raw, trimmed relativeFileName attribute, or null when it is absent. Nothing
        /// is cached, and assertLatestXmlState is not called first.
        /// </summary>
        public string DataCacheFileRelativePath
        {
            get
            {
                return getProjectFileRelative("ProjectFiles/DataCacheFile");
            }
        }

        /// <summary>
        /// Resolved from ProjectFiles/AnnotationStyleCacheFile and kept in its own field until a
        /// setter or the clear method nulls it.
        /// </summary>
        public string AnnotationStyleCacheFile
        {
            get
            {
                assertLatestXmlState();
                if (m_sAnnotationStyleCacheFile == null)
                    m_sAnnotationStyleCacheFile = getProjectFile("ProjectFiles/AnnotationStyleCacheFile");

                return m_sAnnotationStyleCacheFile;
            }
            set
            {
                m_sAnnotationStyleCacheFile = null;
                setProjectFile("AnnotationStyleCacheFile", value);
            }
        }

        /// <summary>
        /// The XML element is named ProjectDwtTemplateFile, not DwtTemplateFile, in both the getter
        /// path and the setter element name.
        /// </summary>
        public string DwtTemplateFile
        {
            get
            {
                assertLatestXmlState();

                if (m_sDwtTemplateFile == null)
                    m_sDwtTemplateFile = getProjectFile("ProjectFiles/ProjectDwtTemplateFile");

                return m_sDwtTemplateFile;
            }
            set
            {
                m_sDwtTemplateFile = null;
                setProjectFile("ProjectDwtTemplateFile", value);
            }
        }

        /// <summary>
        /// Unlike DataCacheFileRelativePath, this calls assertLatestXmlState before reading the raw
        /// relativeFileName attribute. The value is not cached.
        /// </summary>
        public string DwtTemplateRelativePath
        {
            get
            {
                assertLatestXmlState();
                return getProjectFileRelative("ProjectFiles/ProjectDwtTemplateFile");
            }
        }

        /// <summary>
        /// Resolved from ProjectFiles/ProjectDwfSettingsFile, with the same null-only caching and
        /// setter reset as the other file paths.
        /// </summary>
        public string ProjectDwfSettingsFile
        {
            get
            {
                assertLatestXmlState();
                if (m_sProjectDwfSettingsFile == null)
                    m_sProjectDwfSettingsFile = getProjectFile("ProjectFiles/ProjectDwfSettingsFile");

                return m_sProjectDwfSettingsFile;
            }
            set
            {
                m_sProjectDwfSettingsFile = null;
                setProjectFile("ProjectDwfSettingsFile", value);
            }
        }

        /// <summary>
        /// Always false in this class. The property is virtual, so a derived project type may
        /// return true.
        /// </summary>
        public virtual bool SupportRevisionClouds
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Backed by m_substPalettesFile, which ClearProjectSupportFilesCache also nulls. The XML
        /// element is SubstitutionPalettesFile.
        /// </summary>
        public string SubstitutionPalettesFile
        {
            get
            {
                assertLatestXmlState();
                if (m_substPalettesFile == null)
                    m_substPalettesFile = getProjectFile("ProjectFiles/SubstitutionPalettesFile");

                return m_substPalettesFile;
            }
            set
            {
                m_substPalettesFile = null;
                setProjectFile("SubstitutionPalettesFile", value);
            }
        }

        /// <summary>
        /// Resolved through getProjectDirectory, which returns the folder that holds the project
        /// XML when the node resolves to null or empty. This path is therefore never empty unless
        /// an exception occurs.
        /// </summary>
        public string ProjectDirectory
        {
            get
            {
                assertLatestXmlState();
                if (m_sProjectDirectory == null)
                    m_sProjectDirectory = getProjectDirectory("ProjectDirectories/ProjectDirectory");

                return m_sProjectDirectory;
            }
            set
            {
                m_sProjectDirectory = null;
                setProjectDirectory("ProjectDirectory", value);
            }
        }

        /// <summary>
        /// Raw, trimmed relativeDirectoryName attribute of the DWG directory node, or null. It is
        /// neither cached nor resolved against any folder.
        /// </summary>
        public string ProjectDwgDirectoryRelative
        {
            get
            {
                return getProjectDirectoryRelative("ProjectDirectories/ProjectDwgDirectory");
            }
        }

        /// <summary>
        /// Cached absolute DWG folder. When the XML gives no path, getProjectDirectory falls back
        /// to the project XML's folder.
        /// </summary>
        public string ProjectDwgDirectory
        {
            get
            {
                assertLatestXmlState();
                if (m_sProjectDwgDirectory == null)
                    m_sProjectDwgDirectory = getProjectDirectory("ProjectDirectories/ProjectDwgDirectory");

                return m_sProjectDwgDirectory;
            }
            set
            {
                m_sProjectDwgDirectory = null;
                setProjectDirectory("ProjectDwgDirectory", value);
            }
        }
        /// <summary>
        /// Built on every call from ProjectXmlFile and the raw relative attribute, bypassing the
        /// cached field. For example, C:\P\Project.xml with relative "Dwg" gives C:\P\Dwg. If the
        /// attribute holds a rooted path, Path.Combine returns that path unchanged.
        /// </summary>
        public string ResolvedProjectDwgDirectory
        {
            get
            {
                string projpath = Path.GetDirectoryName(ProjectXmlFile);
                return Path.Combine(projpath, ProjectDwgDirectoryRelative);
            }
        }
        /// <summary>
        /// Uses two fields. The XML node is resolved only while both fields are null, and a
        /// non-empty XML result wins. When that result is null or empty, the registry value is read
        /// again on every call.
        /// </summary>
        public string SymbolsDirectory
        {
            get
            {
                assertLatestXmlState();
                if ((m_SymbolsDirectory == null) && (m_SymbolsDirectoryRegistry == null))
                {
                    string dirName = Path.GetDirectoryName(m_strProjectXML);
                    m_SymbolsDirectory = FileHelper.ResolveDirectoryName(dirName, DocumentElement.SelectSingleNode("ProjectDirectories/SymbolsDirectory"));
                }

                if (!String.IsNullOrEmpty(m_SymbolsDirectory))
                    return m_SymbolsDirectory;
                try
                {
                    // The value is read from the SymbolLibrary entry under the current user's
                    // product root key. Registry.GetValue returns null when the key is missing and
                    // the "" default when only the value is missing. A non-string value makes the
                    // cast throw, and the empty catch leaves the previous registry field, possibly
                    // null, as the result.
                    string key = @"HKEY_CURRENT_USER\" + HostApplicationServices.Current.UserRegistryProductRootKey;
                    m_SymbolsDirectoryRegistry = (String)(Microsoft.Win32.Registry.GetValue(key, "SymbolLibrary", ""));
                }
                catch
                {
                }
                return m_SymbolsDirectoryRegistry;
            }
            // Both fields are nulled so the next read resolves the XML again instead of returning
            // a stale registry value.
            set
            {
                m_SymbolsDirectory = null;
                m_SymbolsDirectoryRegistry = null;
                setProjectDirectory("SymbolsDirectory", value);
            }
        }

        /// <summary>
        /// Resolved through getProjectDirectory, so a missing or empty node yields the project XML
        /// folder.
        /// </summary>
        public string ReportQueriesDirectory
        {
            get
            {

                assertLatestXmlState();
                if (m_sReportQueriesDirectory == null)
                    m_sReportQueriesDirectory = getProjectDirectory("ProjectDirectories/ReportQueriesDirectory");

                return m_sReportQueriesDirectory;
            }
            set
            {
                m_sReportQueriesDirectory = null;
                setProjectDirectory("ReportQueriesDirectory", value);
            }
        }

        /// <summary>
        /// Same lazy pattern and fallback to the project XML folder as the other directory
        /// properties.
        /// </summary>
        public string ImportExportSettingsDirectory
        {
            get
            {
                assertLatestXmlState();
                if (m_sImportExportSettingsDirectory == null)
                    m_sImportExportSettingsDirectory = getProjectDirectory("ProjectDirectories/ImportExportSettingsDirectory");

                return m_sImportExportSettingsDirectory;
            }
            set
            {
                m_sImportExportSettingsDirectory = null;
                setProjectDirectory("ImportExportSettingsDirectory", value);
            }
        }
        /// <summary>
        /// Resolved from ProjectDirectories/ToolPaletteDirectory and kept until the setter or
        /// ClearProjectSupportFilesCache nulls the field.
        /// </summary>
        public string ToolPaletteDirectory
        {
            get
            {
                assertLatestXmlState();
                if (m_sToolPaletteDirectory == null)
                    m_sToolPaletteDirectory = getProjectDirectory("ProjectDirectories/ToolPaletteDirectory");

                return m_sToolPaletteDirectory;
            }
            set
            {
                m_sToolPaletteDirectory = null;
                setProjectDirectory("ToolPaletteDirectory", value);
            }
        }

        /// <summary>
        /// Only a null or empty field triggers a lookup. When the property is missing,
        /// GetPropertyValue writes an empty string into the field, so a missing property is looked
        /// up again on every read.
        /// </summary>
        public string ToolPaletteGroupNameForPnid
        {
            get
            {
                if (String.IsNullOrEmpty(m_toolPaletteGroupNameForPnid))
                {
                    GetPropertyValue(CategoryType.eProject, GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAME, out m_toolPaletteGroupNameForPnid);
                    return m_toolPaletteGroupNameForPnid;
                }
                else
                    return m_toolPaletteGroupNameForPnid;
            }
            // Updates the project property when it exists and adds it otherwise, then stores the
            // value in the field so later reads skip the lookup.
            set
            {
                ProjectProperty projProp = new ProjectProperty(GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAME);
                if (IsProjectPropertyExist(projProp))
                    SetProjectPropertyValue(projProp, value);
                else
                    AddProperty(CategoryType.eProject, Project.GENERALCATEGORY, Project.PROJECTTOOLPALETTEGROUPNAME, value, false);

                m_toolPaletteGroupNameForPnid = value;
            }
        }
        /// <summary>
        /// Same lookup as the P&amp;ID variant, but under the PROJECTTOOLPALETTEGROUPNAMEFORPIPING
        /// property name.
        /// </summary>
        public string ToolPaletteGroupNameForPiping
        {
            get
            {
                if (String.IsNullOrEmpty(m_toolPaletteGroupNameForPiping))
                {
                    GetPropertyValue(CategoryType.eProject, GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAMEFORPIPING, out m_toolPaletteGroupNameForPiping);
                    return m_toolPaletteGroupNameForPiping;
                }
                else
                    return m_toolPaletteGroupNameForPiping;
            }
            // Adds the property with a final argument of true, where the P&ID setter passes false.
            // Otherwise it matches that setter.
            set
            {
                ProjectProperty projProp = new ProjectProperty(GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAMEFORPIPING);
                if (IsProjectPropertyExist(projProp))
                    SetProjectPropertyValue(projProp, value);
                else
                    AddProperty(CategoryType.eProject, Project.GENERALCATEGORY, Project.PROJECTTOOLPALETTEGROUPNAMEFORPIPING, value, true);

                m_toolPaletteGroupNameForPiping = value;
            }
        }

        /// <summary>
        /// Callers can read this from outside the class, but only derived classes can replace it.
        /// </summary>
        public PnPDataGridColumnPersist ProjectClassPropertyOrder
        {
            get { return this.m_projectDefaultColumnOrder; }
            protected set { this.m_projectDefaultColumnOrder = value; }
        }

        /// <summary>
        /// Returns null for a null or empty node name, or when no column order has been assigned.
        /// Otherwise GetColumnOrderNode supplies the result for the mode and node.
        /// </summary>
        public virtual DataGridPersistNode GetDefaultPropertyOrder(string modeId, string node)
        {
            if (node == null || node == String.Empty)
            {
                return null;
            }
            PnPDataGridColumnPersist columnOrder = this.ProjectClassPropertyOrder;
            if (columnOrder != null)
            {
                return columnOrder.GetColumnOrderNode(modeId, node);
            }
            return null;
        }
        #endregion

        #region Protected helper functions
        /// <summary>
        /// Returns String.Empty when no project XML path is set. Otherwise the node's path is
        /// resolved against the folder that holds the project XML.
        /// </summary>
        protected string getProjectFile(string xPath)
        {
            if (string.IsNullOrEmpty(m_strProjectXML))
                return String.Empty;

            string dirName = Path.GetDirectoryName(m_strProjectXML);
            return FileHelper.ResolveFileName(dirName, DocumentElement.SelectSingleNode(xPath));
        }

        /// <summary>
        /// Returns null when the node or its relativeFileName attribute is missing, and also on any
        /// exception, for example when the document has no root element.
        /// </summary>
        protected string getProjectFileRelative(string xPath)
        {
            try
            {
                XmlNode xnode = DocumentElement.SelectSingleNode(xPath);
                if (xnode == null)
                    return null;

                XmlAttribute attr = (xnode.Attributes.GetNamedItem("relativeFileName") as XmlAttribute);
                if (attr != null)
                    return attr.Value.Trim();

                return null;

            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Writes nothing unless Isloaded() is true. It finds or creates the ProjectFiles
        /// container, then the named child, and passes that node to FileHelper.SetPathInXmlnode
        /// with the XML's folder. Both lookups start with "//", so they match the first element of
        /// that name anywhere in the document.
        /// </summary>
        protected void setProjectFile(string sFile, string value)
        {
            assertLatestXmlState();
            if (Isloaded())
            {
                string dirName = Path.GetDirectoryName(m_strProjectXML);

                XmlNode xnode = null;
                xnode = DocumentElement.SelectSingleNode("//ProjectFiles");
                if (xnode == null)
                {
                    xnode = CreateElement("ProjectFiles");
                    DocumentElement.AppendChild(xnode);
                }

                // The container is always set at this point, either found or just appended to the
                // root.
                if (xnode != null)
                {
                    XmlNode fileNode = xnode.SelectSingleNode("//" + sFile);
                    if (fileNode == null)
                    {
                        fileNode = CreateElement(sFile);
                        xnode.AppendChild(fileNode);
                    }
                    FileHelper.SetPathInXmlnode(this, dirName, ref fileNode, value);
                }
            }
        }

        /// <summary>
        /// When the resolved path is null or empty, the project XML's folder is returned instead;
        /// for C:\P\Project.xml that is C:\P. Any exception yields String.Empty.
        /// </summary>
        protected string getProjectDirectory(string xPath)
        {
            try
            {
                string projpath = Path.GetDirectoryName(m_strProjectXML);
                var path = FileHelper.ResolveDirectoryName(projpath, DocumentElement.SelectSingleNode(xPath));
                return string.IsNullOrEmpty(path) ? projpath : path;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Reads relativeDirectoryName, the directory counterpart of getProjectFileRelative:
        /// trimmed value, or null on a missing node, missing attribute or exception.
        /// </summary>
        protected string getProjectDirectoryRelative(string xPath)
        {
            try
            {
                XmlNode xnode = DocumentElement.SelectSingleNode(xPath);
                if (xnode == null)
                    return null;

                XmlAttribute attr = (xnode.Attributes.GetNamedItem("relativeDirectoryName") as XmlAttribute);
                if (attr != null)
                    return attr.Value.Trim();

                return null;

            }
            catch
            {
                return null;
            }

        }


        /// <summary>
        /// Directory counterpart of setProjectFile. It works under ProjectDirectories, uses
        /// SetDirectoryInXmlnode, and relies on the same document-wide "//" lookups and the
        /// Isloaded() guard.
        /// </summary>
        protected void setProjectDirectory(string sFile, string value)
        {
            assertLatestXmlState();
            if (Isloaded())
            {
                string dirName = Path.GetDirectoryName(m_strProjectXML);

                XmlNode xnode = null;
                xnode = DocumentElement.SelectSingleNode("//ProjectDirectories");
                if (xnode == null)
                {
                    xnode = CreateElement("ProjectDirectories");
                    DocumentElement.AppendChild(xnode);
                }

                if (xnode != null)
                {
                    XmlNode DirNode = xnode.SelectSingleNode("//" + sFile);
                    if (DirNode == null)
                    {
                        DirNode = CreateElement(sFile);
                        xnode.AppendChild(DirNode);
                    }
                    FileHelper.SetDirectoryInXmlnode(this, dirName, ref DirNode, value);
                }
            }
        }
        #endregion

        #region Project Properties access helpers
        /// <summary>
        /// Matching ignores case, so "EFILEOPEN" gives eFileOpen while "FileOpen" gives eUnknown.
        /// Null, empty and unrecognised strings all return eUnknown.
        /// </summary>
        public static WorkHistoryPromptType GetWorkHistoryPromptTypeEnumFromString(string sType)
        {
            WorkHistoryPromptType retValue = WorkHistoryPromptType.eUnknown;
            if (string.IsNullOrEmpty(sType))
                return retValue;

            if (String.Compare(sType, "eFileOpen", true) == 0)
                retValue = WorkHistoryPromptType.eFileOpen;
            else if (String.Compare(sType, "eFileClose", true) == 0)
                retValue = WorkHistoryPromptType.eFileClose;
            else if (String.Compare(sType, "eNoAutoPrompt", true) == 0)
                retValue = WorkHistoryPromptType.eNoAutoPrompt;

            return retValue;
        }

        /// <summary>
        /// True only for eFileOpen, eFileClose and eNoAutoPrompt. eUnknown and any other value
        /// return false.
        /// </summary>
        public static bool ValidateWorkHistoryPromptType(WorkHistoryPromptType type)
        {
            if ((type != WorkHistoryPromptType.eFileOpen) &&
                (type != WorkHistoryPromptType.eFileClose) &&
                (type != WorkHistoryPromptType.eNoAutoPrompt))
                return false;

            return true;
        }

        /// <summary>
        /// True only for eProject, eDrawing and ePickList.
        /// </summary>
        public static bool ValidateCategoryType(CategoryType type)
        {
            if (type != CategoryType.eProject &&
                type != CategoryType.eDrawing &&
                type != CategoryType.ePickList)
                return false;

            return true;
        }

        /// <summary>
        /// Inverse of the string parser for the three valid values. Any other value returns
        /// String.Empty, which the parser maps back to eUnknown.
        /// </summary>
        public static string GetWorkHistoryPromptTypeStringFromEnum(WorkHistoryPromptType type)
        {
            if (type == WorkHistoryPromptType.eFileOpen)
                return "eFileOpen";
            else if (type == WorkHistoryPromptType.eFileClose)
                return "eFileClose";
            else if (type == WorkHistoryPromptType.eNoAutoPrompt)
                return "eNoAutoPrompt";

            return String.Empty;
        }
        /// <summary>
        /// Checks if a Category exists or not.
        /// </summary>
        public bool IsCategoryExists(CategoryType type, string name)
        {
            try
            {
                // A type outside the three cases falls through to return false. An exception from
                // a lookup is reported through FireErrorOccurred and also ends in false.
                switch (type)
                {
                    case CategoryType.eProject:
                        return this.ProjectCategoryExists(name);
                    case CategoryType.eDrawing:
                        return this.DrawingCategoryExists(name);
                    case CategoryType.ePickList:
                        return this.Picklists.Contains(name);
                }
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs evArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                this.FireErrorOccurred(evArgs);
            }
            return false;
        }

        /// <summary>
        /// Checks if given Property exists inside a given Category or not
        /// </summary>
        public bool IsPropertyExists(CategoryType type, string CategoryName, string PropertyName)
        {
            try
            {
                // In the picklist case the category is checked first, so a missing picklist
                // returns false rather than indexing an absent entry.
                switch (type)
                {
                    case CategoryType.eProject:
                        ProjectProperty projProp = new ProjectProperty(CategoryName, PropertyName);
                        return this.IsProjectPropertyExist(projProp);
                    case CategoryType.eDrawing:
                        DrawingProperty drawingProp = new DrawingProperty(CategoryName, PropertyName);
                        return this.IsDrawingPropertyExist(drawingProp);
                    case CategoryType.ePickList:
                        bool bRet = false;
                        if (this.Picklists.Contains(CategoryName))
                            bRet = this.Picklists[CategoryName].Contains(PropertyName);
                        return bRet;
                }
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs evArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                this.FireErrorOccurred(evArgs);
            }

            return false;
        }

        /// <summary>
        /// To get the property value for the specified Property of the specified Category (used for Project/ Drawing Properties)
        /// </summary>
        public bool GetPropertyValue(CategoryType type, string CategoryName, string PropertyName, out string PropertyValue)
        {
            // Set before the try so the out value is always assigned: empty on every failure path,
            // including a caught exception.
            PropertyValue = string.Empty;
            try
            {
                switch (type)
                {
                    // A null property value counts as not found, while an empty string counts as
                    // found and returns true.
                    case CategoryType.eProject:
                        ProjectProperty propMeta = this.GetProjectPropertyMetadata(CategoryName, PropertyName);
                        if (propMeta != null)
                        {
                            string propValue = this.GetProjectPropertyValue(propMeta);
                            if (propValue != null)
                            {
                                PropertyValue = propValue;
                                return true;
                            }
                        }
                        break;
                    // For drawings the result is the property metadata's Description, not a value
                    // stored for any one drawing.
                    case CategoryType.eDrawing:
                        DrawingProperty prop = this.GetDrawingPropertyMetadata(CategoryName, PropertyName);
                        if (prop != null)
                        {
                            PropertyValue = prop.Description;
                            return true;
                        }
                        break;
                    // Returns the Description of the named picklist entry, but only when both the
                    // picklist and the entry exist.
                    case CategoryType.ePickList:
                        if (this.Picklists.Contains(CategoryName))
                        {
                            PnPPicklist picklist = this.Picklists[CategoryName];
                            if (picklist.Contains(PropertyName))
                            {
                                PropertyValue = picklist[PropertyName].Description;
                                return true;
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs evArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                this.FireErrorOccurred(evArgs);
            }

            return false;
        }
        #endregion

        #region Projects Tag Format
        /// <summary>
        /// Creates the dictionary only when it is null. Its keys ignore case, so "Pump" and "PUMP"
        /// share one entry.
        /// </summary>
        internal void InitTagFormatCache()
        {
            if (m_TagFormatCache == null)
            {
                m_TagFormatCache = new Dictionary<string, CachedTagFormat>(StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Drops the whole dictionary rather than removing entries, so the next GetTagFormat starts
        /// with an empty cache.
        /// </summary>
        internal void ClearTagFormatCache()
        {
            m_TagFormatCache = null;
        }

        /// <summary>
        /// Cache hit: a null entry means the name is known to be absent and returns false; any
        /// other entry returns its stored values. On a miss the row is read from the database and
        /// the outcome, present or absent, is cached.
        /// </summary>
        public virtual bool GetTagFormat(string strName, out string strValue, out string strBaseClass)
        {
            strValue = string.Empty;
            strBaseClass = string.Empty;
            InitTagFormatCache();

            CachedTagFormat formatEntry;
            if (m_TagFormatCache.TryGetValue(strName, out formatEntry))
            {
                if (formatEntry == null)
                    return false;

                // Entry was pre-cached
                strValue = formatEntry.TagFormat;
                strBaseClass = formatEntry.BaseClass;
                return true;
            }

            // Load tag format from the database
            PnPRow row = GetTagFormatRow(strName);
            if (row == null)
            {
                // Absence is cached as null so repeated lookups of a missing name skip the
                // database until SetTagFormat or DeleteTagFormat clears the dictionary.
                m_TagFormatCache[strName] = null;
                return false;
            }

            strValue = row[TAGFORMATSVALUECOLUMN].ToString();
            strBaseClass = row[TAGFORMATSCLASSNAMECOLUMN].ToString();

            m_TagFormatCache[strName] = new CachedTagFormat(strValue, strBaseClass);
            return true;
        }

        /// <summary>
        /// Returns false without touching the database when the name or the class name is null or
        /// empty. An existing row gets the new value, while a missing name gets a new row holding
        /// name, value and class.
        /// </summary>
        public virtual bool SetTagFormat(string strName, string strValue, string strClassName, bool bCommit)
        {
            if (string.IsNullOrEmpty(strName) || string.IsNullOrEmpty(strClassName))
                return false;

            CheckInitialized();

            // Perform the addition
            var cache = m_dataLinkManager.GetPnPDatabase();
            try
            {
                PnPRowIdArray changedRows = new PnPRowIdArray();
                PnPRow existingRow = GetTagFormatRow(strName);
                if (existingRow != null)
                {
                    existingRow[TAGFORMATSVALUECOLUMN] = strValue;
                    // The stored class name is kept when it appears, ignoring case, among the
                    // names GetNamesInClassHierarchy returns for strClassName, and is replaced
                    // otherwise. For example, if those names are "Pump" and "Equipment" and the
                    // row holds "equipment", the row keeps "equipment".
                    StringCollection collection = GetNamesInClassHierarchy(strClassName);
                    string sName = existingRow[TAGFORMATSCLASSNAMECOLUMN].ToString();
                    bool bFound = false;
                    foreach (string str in collection)
                    {
                        if (String.Compare(str, sName, true) == 0)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        existingRow[TAGFORMATSCLASSNAMECOLUMN] = strClassName;
                    }

                    changedRows.AddLast(existingRow.RowId);
                }
                else
                {
                    PnPTable table = cache.Tables[TAGFORMATSTABLE];
                    PnPRow row = table.NewRow();

                    row[TAGFORMATSNAMECOLUMN] = strName;
                    row[TAGFORMATSVALUECOLUMN] = strValue;
                    row[TAGFORMATSCLASSNAMECOLUMN] = strClassName;

                    table.Rows.Add(row);

                    changedRows.AddLast(row.RowId);
                }

                // Changes are accepted only when bCommit is set; otherwise they stay pending in
                // the database. The dictionary is cleared either way so later reads see the
                // changed row.
                if (bCommit && changedRows.Count > 0)
                {
                    cache.AcceptChanges(changedRows);
                }

                this.ClearTagFormatCache();
                return true;

            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs evArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                this.FireErrorOccurred(evArgs);
            }

            return false;
        }

        /// <summary>
        /// Returns the names of tag formats whose class matches sInputClassName, or any name in its
        /// hierarchy when bIncludeInherited is set, ignoring case. The result is empty when the
        /// class name is empty, the database is null, or the database has no table named after the
        /// class.
        /// </summary>
        public virtual StringCollection GetTagFormats(string sInputClassName, bool bIncludeInherited)
        {
            StringCollection collection = new StringCollection();
            if (string.IsNullOrEmpty(sInputClassName))
                return collection;

            CheckInitialized();
            PnPDatabase database = m_dataLinkManager.GetPnPDatabase();
            if (database == null)
                return collection;

            // Check if we have a table for this characteristic class. A characteristic class
            // may exist in the CharacteristicClasses table, but not have an associated table
            if (!database.Tables.Contains(sInputClassName))
                return collection;

            // Create the StringCollection
            CheckProjectTable(database, TAGFORMATSTABLE);
            StringCollection nameCollection = new StringCollection();
            if (bIncludeInherited)
            {
                nameCollection = GetNamesInClassHierarchy(sInputClassName);
            }
            else
            {
                nameCollection.Add(sInputClassName);
            }


            // There is a class hierarchy existing for the current class name. 
            // Iterate through the hierarchy and populate the StringCollection.
            string sClassName = string.Empty;
            PnPTable table = database.Tables[TAGFORMATSTABLE];
            PnPRow[] rows = table.Select();
            // Scans every tag format row once. The break stops a row from being added twice when
            // several hierarchy names match it.
            for (int i = 0; i < rows.Length; i++)
            {
                sClassName = rows[i][TAGFORMATSCLASSNAMECOLUMN].ToString();
                foreach (string str in nameCollection)
                {
                    if (String.Compare(sClassName, str, true) == 0)
                    {
                        collection.Add(rows[i][TAGFORMATSNAMECOLUMN].ToString());
                        break;
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// Returns false when no row has the name. Otherwise the row is deleted, committed only
        /// when bCommit is set, and the dictionary is cleared so a cached entry cannot hide the
        /// deletion.
        /// </summary>
        public bool DeleteTagFormat(string tagFormatName, bool bCommit)
        {
            // get the tag format rpw
            PnPRow row = GetTagFormatRow(tagFormatName);
            PnPRowIdArray changedRows = new PnPRowIdArray();

            if (row == null)
                return false;

            changedRows.AddLast(row.RowId);

            // Delete row
            row.Delete();

            // Accept changes
            if (bCommit)
            {
                // GetTagFormatRow has already called CheckInitialized before m_dataLinkManager is
                // used here.
                PnPDatabase pnpDataBase = m_dataLinkManager.GetPnPDatabase();
                pnpDataBase.AcceptChanges(changedRows);
            }
            this.ClearTagFormatCache();
            return true;
        }

        /// <summary>
        /// Both the column name and the value go through ToSQLIdentifier and ToSQLLiteral before
        /// being formatted into the "{0}={1}" filter. Only the first matching row is returned, and
        /// null when none match.
        /// </summary>
        internal PnPRow GetTagFormatRow(string strName)
        {
            CheckInitialized();
            PnPDatabase database = m_dataLinkManager.GetPnPDatabase();
            CheckProjectTable(database, TAGFORMATSTABLE);

            PnPTable table = database.Tables[TAGFORMATSTABLE];
            PnPRow[] rows = table.Select(String.Format("{0}={1}",
                                         PnPDatabase.ToSQLIdentifier(TAGFORMATSNAMECOLUMN),
                                         PnPDatabase.ToSQLLiteral(strName)));

            // There should be max one row for the given name
            PnPRow row = null;
            if (rows != null && rows.Length != 0)
            {
                row = rows[0];
            }
            return row;
        }
        #endregion

        #region Project Categories and its helpers
        /// <summary>
        /// Returns the metadata information for the Project Categories
        /// </summary>
        public List<ProjectCategory> GetProjectCategoryMetadata()
        {
            // Called outside the try, so an exception from it reaches the caller, while failures
            // inside the loop are reported and return the list built so far.
            CheckInitialized();

            List<ProjectCategory> catList = new List<ProjectCategory>();
            try
            {
                PnPDatabase databaseCache = CacheDatabase;

                CheckProjectTable(databaseCache, PROJECTCATEGORIESTABLE);
                PnPTable tableProjCats = databaseCache.Tables[PROJECTCATEGORIESTABLE];
                PnPRow[] rows = tableProjCats.Select();
                for (int i = 0; i < rows.Length; i++)
                {
                    PnPRow row = rows[i];
                    string Name = (string)row[CATEGORYNAME];
                    string Value = string.Empty;
                    // The display name comes from the project string table when it holds a
                    // non-empty entry for the category name, and from the DISPLAYNAME column
                    // otherwise.
                    m_OwnerPlantProject.GetStringTableReader().FindLocalizedString(AppStringTableReader.StringTableType.eProject, Name, ref Value);
                    ProjectCategory cat = new ProjectCategory(Name,
                                                             String.IsNullOrEmpty(Value) ? (string)row[DISPLAYNAME] : Value);
                    catList.Add(cat);
                }
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs evArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                this.FireErrorOccurred(evArgs);
            }
            return catList;
        }

        /// <summary>
        /// Checks if Categories exist or not.
        /// </summary>
        public bool HasProjectCategories()
        {
            // Builds the full category list just to test whether it holds anything. A read failure
            // yields an empty list and so returns false.
            List<ProjectCategory> catList = this.GetProjectCategoryMetadata();
            return (catList.Count > 0);
        }

        /// <summary>
        /// Checks if Category exists or not.
        /// </summary>
        public bool ProjectCategoryExists(string catname)
        {
            // Compares names ignoring case. Each call reloads all categories from the database.
            List<ProjectCategory> categories = this.GetProjectCategoryMetadata();
            foreach (ProjectCategory cat in categories)
            {
                if (String.Compare(cat.Name, catname, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// To add category. If the category exists, it won't be overwritten. Information will change in the cache.
        /// </summary>
        public bool AddProjectCategory(ProjectCategory cat)
        {
            // Adds a row without checking here for an existing category of the same name. It
            // returns true even when the database or table is missing and nothing was added.
            try
            {
                CheckInitialized();
                PnPDatabase databaseCache = CacheDatabase;
                CheckProjectTable(databaseCache, PROJECTCATEGORIESTABLE);
                if (databaseCache != null)
                {
                    if (databaseCache.Tables.Contains(PROJECTCATEGORIESTABLE))
                    {
                        PnPTable tableProjCats = databaseCache.Tables[PROJECTCATEGORIESTABLE];
                        PnPRow rowProjCats = tableProjCats.NewRow();
                        rowProjCats[CATEGORYNAME] = cat.Name;
                        rowProjCats[DISPLAYNAME] = cat.DisplayName;
                        tableProjCats.Rows.Add(rowProjCats);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs evArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                this.FireErrorOccurred(evArgs);
            }
            return false;
        }

        /// <summary>
        /// To remove category. Information will be removed from the cache.
        /// </summary>
        public bool RemoveProjectCategory(ProjectCategory cat)
        {
            // Removes each of the category's properties first, then deletes every row with that
            // category name, and accepts no changes. It returns true even when no row matched.
            try
            {
                CheckInitialized();
                PnPDatabase databaseCache = CacheDatabase;
                CheckProjectTable(databaseCache, PROJECTCATEGORIESTABLE);

                //Remove all properties pertaining to this category
                List<ProjectProperty> projProps = this.GetProjectPropertyMetadata(cat.Name);
                foreach (ProjectProperty projProp in projProps)
                {
                    this.RemoveProjectProperty(projProp);
                }

                //Remove this category
                PnPTable table = databaseCache.Tables[PROJECTCATEGORIESTABLE];
                PnPRow[] rows = table.Select(String.Format("{0}={1}",
                                             PnPDatabase.ToSQLIdentifier(CATEGORYNAME),
                                             PnPDatabase.ToSQLLiteral(cat.Name)));
                foreach (PnPRow row in rows)
                {
                    row.Delete();
                }

                return true;
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs evArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                this.FireErrorOccurred(evArgs);
            }
            return false;
        }
        #endregion

        #region Project Property access helper methods
        /// <summary>
        /// A property exists when metadata can be found for its category and name.
        /// </summary>
        public bool IsProjectPropertyExist(ProjectProperty prop)
        {
            return this.GetProjectPropertyMetadata(prop.Category, prop.Name) != null;
        }

        /// <summary>
        /// Project properties are columns of PROJECTTABLE, so removal drops the column mapped from
        /// the category and name. It returns false when that column is absent or an exception is
        /// reported.
        /// </summary>
        public bool RemoveProjectProperty(ProjectProperty prop)
        {
            try
            {
                CheckInitialized();
                PnPDatabase database = DataLinksManager.GetPnPDatabase();
                CheckProjectTable(database, PROJECTTABLE);

                PnPTable table = database.Tables[PROJECTTABLE];
                string columnName = FindColumnNameByProjectPropertyName(prop.Category, prop.Name);
                if (table.Columns.Contains(columnName))
                {
                    table.Columns.Remove(columnName);
                    return true;
                }
            }
            catch (Exception e)
            {
                ProjectErrorOccurredEventArgs evArgs = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                FireErrorOccurred(evArgs);
            }
            return false;
        }
        #endregion
    }
}
