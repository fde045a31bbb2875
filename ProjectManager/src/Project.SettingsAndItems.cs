using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Xml;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataLinks;
using System.Drawing.Design;
using System.Collections.Specialized;
#if !TEST
    using Autodesk.AutoCAD.ApplicationServices;
    using ApplicationServices = Autodesk.AutoCAD.ApplicationServices.Application;
    using AcDocument = Autodesk.AutoCAD.ApplicationServices.Document;
// ReSharper disable once CheckNamespace

#endif


namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    ///     Define class for a project
    /// </summary>
    public abstract partial class Project : XmlDocument
    {
        //ReportErrorState
        /// <summary>
        ///     Sets the current session state of the given report type to TRUE or FALSE.
        ///     This method accepts either upper case or lower case state strings.  For more details, please see
        ///     <seealso cref="ReportErrorState" />.
        /// </summary>
        /// <param name="name">The report state to retrieve</param>
        /// <param name="bValue">The value to assign</param>
        /// <returns>TRUE if the state was successfully set; otherwise FALSE.</returns>
        public bool SetReportErrorStateString(string name, bool bValue)
        {
            //Avoid data consistency issues.
            assertLatestXmlState();
            if (!Isloaded())
            {
                return false;
            }

            var xnValState = DocumentElement.SelectSingleNode("ValidationSettings");

            if (xnValState == null)
            {
                xnValState = CreateElement("ValidationSettings");
                DocumentElement.AppendChild(xnValState);
                if (xnValState == null)
                {
                    return false;
                }
            }
            
            var isLegacyAcadObject = s_legacyAcadObjectRESNames.Contains(name);
            var isLegacyPnPObject = !isLegacyAcadObject && s_legacyPnPObjectRESNames.Contains(name);

            if (!isLegacyAcadObject && !isLegacyPnPObject)
            {
                var xnEnabledGuids = xnValState.SelectSingleNode("EnabledRuleGuids");
                if (xnEnabledGuids == null)
                {
                    xnEnabledGuids = CreateElement("EnabledRuleGuids");
                    if (xnEnabledGuids == null)
                    {
                        return false;
                    }
                    xnValState.AppendChild(xnEnabledGuids);
                }

                var xnRuleGuid = xnEnabledGuids.SelectSingleNode(string.Format("RuleGuid[Guid={0}]", ToXPathLiteral(name)));
                if (xnRuleGuid == null)
                {
                    xnRuleGuid = CreateElement("RuleGuid");
                    if (xnRuleGuid == null)
                    {
                        return false;
                    }

                    var xnGuid = CreateElement("Guid");
                    if (xnGuid == null)
                    {
                        return false;
                    }
                    var xtnGuid = CreateTextNode(name);
                    if (xtnGuid == null)
                    {
                        return false;
                    }
                    xnGuid.AppendChild(xtnGuid);
                    xnRuleGuid.AppendChild(xnGuid);
                    xnEnabledGuids.AppendChild(xnRuleGuid);
                }

                var xnEnabled = xnRuleGuid.SelectSingleNode("Enabled");

                if (xnEnabled == null)
                {
                    xnEnabled = CreateElement("Enabled");
                    if (xnEnabled == null)
                    {
                        return false;
                    }

                    var xtnEnabled = CreateTextNode("Undefined");
                    if (xtnEnabled == null)
                    {
                        return false;
                    }

                    xnEnabled.AppendChild(xtnEnabled);
                    xnRuleGuid.AppendChild(xnEnabled);
                }
                xnEnabled.InnerText = bValue ? "true" : "false";
                return true;
            }
            
            var xnReportError = (XmlElement)xnValState.SelectSingleNode("ReportError");
            if (xnReportError == null)
            {
                xnReportError = CreateElement("ReportError");
                xnValState.AppendChild(xnReportError);
                if (xnReportError == null)
                {
                    return false;
                }
            }
            var xtnPnPObject = (XmlElement)xnReportError.SelectSingleNode("PnPObject");
            if (xtnPnPObject == null)
            {
                xtnPnPObject = CreateElement("PnPObject");
                xnReportError.AppendChild(xtnPnPObject);
                if (xtnPnPObject == null)
                {
                    return false;
                }
            }

            var xtnAutoCADObject = (XmlElement)xnReportError.SelectSingleNode("AutoCADObject");
            if (xtnAutoCADObject == null)
            {
                xtnAutoCADObject = CreateElement("AutoCADObject");
                xnReportError.AppendChild(xtnAutoCADObject);
                if (xtnAutoCADObject == null)
                {
                    return false;
                }
            }

            var strValue = bValue ? "true" : "false";
            if (isLegacyAcadObject)
            {
                xtnAutoCADObject.SetAttribute(name, strValue);
            }
            else
            {
                xtnPnPObject.SetAttribute(name, strValue);
            }
            return true;
        }

        /// <summary>
        ///     Builds an XPath string literal for the given value, quoting it safely.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
            {
                return "''";
            }
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        ///     Retrieve the status for each of the report error type.  For more details please see
        ///     <seealso cref="ReportErrorState" />.
        /// </summary>
        /// <param name="enumReportError">The report state to retrieve</param>
        /// <returns>TRUE if the state is set; otherwise FALSE.</returns>
        /// <remark>This method has been deprecated in favor of GetReportErrorStateString.</remark>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use GetReportErrorStateString.")]
        public bool GetReportErrorState(ReportErrorState enumReportError)
        {
            if (
               enumReportError != ReportErrorState.eAllEntities &&
                enumReportError != ReportErrorState.eAnnotation &&
                enumReportError != ReportErrorState.eApparentConnection &&
                enumReportError != ReportErrorState.eBlock &&
                enumReportError != ReportErrorState.eCircle &&
                enumReportError != ReportErrorState.eFlowDirectionConflict &&
                enumReportError != ReportErrorState.eLine &&
                enumReportError != ReportErrorState.eNonTerminatingLine &&
                enumReportError != ReportErrorState.eOrphanedAnnotation &&
                enumReportError != ReportErrorState.ePolyline &&
                enumReportError != ReportErrorState.eSizeMismatch &&
                enumReportError != ReportErrorState.eSpecMismatch &&
                enumReportError != ReportErrorState.eUnresolvedOffPageArrow &&
                enumReportError != ReportErrorState.eFlippedReducer &&
                enumReportError != ReportErrorState.eNonReducingReducer
                )
            {
                return false;
            }

            return GetReportErrorStateString(char.ToLowerInvariant(enumReportError.ToString()[1]) + enumReportError.ToString().Substring(2));
        }

        public bool GetReportErrorStateString(string name)
        {
            //Avoid data consistency issues.
            assertLatestXmlState();
            if (!Isloaded())
            {
                return false;
            }

            var xnValState = DocumentElement.SelectSingleNode("ValidationSettings");

            if (xnValState == null)
            {
                return false;
            }

            var enabled = true;

            var isLegacyAcadObject = s_legacyAcadObjectRESNames.Contains(name);
            var isLegacyPnPObject = !isLegacyAcadObject && s_legacyPnPObjectRESNames.Contains(name);

            if (!isLegacyAcadObject && !isLegacyPnPObject)
            {
                var xnEnabled = xnValState.SelectSingleNode(string.Format("EnabledRuleGuids/RuleGuid/Enabled[../Guid={0}]", ToXPathLiteral(name)));
                enabled = xnEnabled != null && StringComparer.InvariantCultureIgnoreCase.Equals("true", xnEnabled.InnerText);
            }
            else
            {
                var xnReportError = xnValState.SelectSingleNode("ReportError");
                if (xnReportError == null)
                {
                    return false;
                }
                var xmlReportErrorElement = (XmlElement)xnReportError.SelectSingleNode("PnPObject");
                var legacyXmlReportErrorElement = (XmlElement)xnReportError.SelectSingleNode("AutoCADObject");

                if (xmlReportErrorElement == null && legacyXmlReportErrorElement == null)
                {
                    return false;
                }
                var value = string.Empty;

                if (isLegacyAcadObject)
                {
                    if (legacyXmlReportErrorElement != null && legacyXmlReportErrorElement.HasAttribute(name))
                    {
                        value = legacyXmlReportErrorElement.Attributes.GetNamedItem(name).Value;
                    }
                }
                else
                {
                    if (xmlReportErrorElement != null && xmlReportErrorElement.HasAttribute(name))
                    {
                        value = xmlReportErrorElement.Attributes.GetNamedItem(name).Value;
                    }
                }
                if (!string.IsNullOrEmpty(value) && string.Compare(value, "false", true) == 0)
                {
                    enabled = false;
                }
            }
            
            return enabled;
        }

        
        /// <summary>
        ///     Retrieves the state of a specified ValidationState
        /// </summary>
        /// <param name="enumValState">The given validation state</param>
        /// <returns>TRUE if state is set; otherwise FALSE.</returns>
        public bool GetValidationState(ValidationState enumValState)
        {
            //Avoid data consistency issues.
            assertLatestXmlState();
            if (
                enumValState != ValidationState.eArchiveProject &&
                enumValState != ValidationState.eLoadProject &&
                enumValState != ValidationState.ePlotPublish &&
                enumValState != ValidationState.eRefreshProject &&
                enumValState != ValidationState.eReport
                )
            {
                return false;
            }

            if (!Isloaded())
            {
                return false;
            }

            var xnValidationSettings = DocumentElement.SelectSingleNode("ValidationSettings");
            if (xnValidationSettings == null)
            {
                return false;
            }

            var xnValState = (XmlElement)xnValidationSettings.SelectSingleNode("ValidationState");

            if (xnValState == null)
            {
                return false;
            }

            var bResult = false;
            var str = string.Empty;
            switch (enumValState)
            {
                case ValidationState.eArchiveProject:
                    if (xnValState.HasAttribute("archiveProject"))
                    {
                        str = xnValState.Attributes.GetNamedItem("archiveProject").Value;
                    }
                    break;
                case ValidationState.eReport:
                    if (xnValState.HasAttribute("report"))
                    {
                        str = xnValState.Attributes.GetNamedItem("report").Value;
                    }
                    else
                    {
                        bResult = true;
                    }
                    break;
                case ValidationState.eRefreshProject:
                    if (xnValState.HasAttribute("refreshProject"))
                    {
                        str = xnValState.Attributes.GetNamedItem("refreshProject").Value;
                    }
                    break;
                case ValidationState.eLoadProject:
                    if (xnValState.HasAttribute("loadProject"))
                    {
                        str = xnValState.Attributes.GetNamedItem("loadProject").Value;
                    }
                    break;
                case ValidationState.ePlotPublish:
                    if (xnValState.HasAttribute("plotPublish"))
                    {
                        str = xnValState.Attributes.GetNamedItem("plotPublish").Value;
                    }
                    else
                    {
                        bResult = true;
                    }
                    break;
            }
            if (!string.IsNullOrEmpty(str) && string.Compare(str, "true", true) == 0)
            {
                bResult = true;
            }
            return bResult;
        }

        /// <summary>
        ///     Allows the programmer to set the state for each of the ValidationState types.
        /// </summary>
        /// <param name="enumValState">The given validation state</param>
        /// <returns>TRUE if the state was successfully set; otherwise FALSE.</returns>
        public bool SetValidationState(ValidationState enumValState, bool bValue)
        {
            //Avoid data consistency issues.
            assertLatestXmlState();
            if (
                enumValState != ValidationState.eArchiveProject &&
                enumValState != ValidationState.eLoadProject &&
                enumValState != ValidationState.ePlotPublish &&
                enumValState != ValidationState.eRefreshProject &&
                enumValState != ValidationState.eReport
                )
            {
                return false;
            }

            if (!Isloaded())
            {
                return false;
            }

            // get / create the Validation Settings node
            var xnValidationSettings = DocumentElement.SelectSingleNode("ValidationSettings");
            if (xnValidationSettings == null)
            {
                xnValidationSettings = CreateElement("ValidationSettings");
                DocumentElement.AppendChild(xnValidationSettings);
                if (xnValidationSettings == null)
                {
                    return false;
                }
            }
            var xnValState = (XmlElement)xnValidationSettings.SelectSingleNode("ValidationState");
            if (xnValState == null)
            {
                xnValState = CreateElement("ValidationState");
                xnValidationSettings.AppendChild(xnValState);
                if (xnValState == null)
                {
                    return false;
                }
            }
            var strValue = bValue ? "true" : "false";
            switch (enumValState)
            {
                case ValidationState.eArchiveProject:
                    xnValState.SetAttribute("archiveProject", strValue);
                    break;
                case ValidationState.eReport:
                    xnValState.SetAttribute("report", strValue);
                    break;
                case ValidationState.eRefreshProject:
                    xnValState.SetAttribute("refreshProject", strValue);
                    break;
                case ValidationState.eLoadProject:
                    xnValState.SetAttribute("loadProject", strValue);
                    break;
                case ValidationState.ePlotPublish:
                    xnValState.SetAttribute("plotPublish", strValue);
                    break;
            }
            return true;
        }

        public static float InteractiveZoomFactor
        {
            get
            {
                try
                {
                    var zoomFactorString = (string)Microsoft.Win32.Registry.GetValue(sRegUserFixedProfile, "InteractiveZoomFactor", "");
                    if (!string.IsNullOrEmpty(zoomFactorString))
                    {
                        if (float.TryParse(zoomFactorString, out var zoomFactor))
                        {
                            float min = 0;
                            float max = 1;
                            if (zoomFactor.CompareTo(min)>=0 && zoomFactor.CompareTo(max) <=0)
                            {
                                return zoomFactor;
                            }
                            Microsoft.Win32.Registry.SetValue(sRegUserFixedProfile, "InteractiveZoomFactor", "0.6");
                        }
                    }
                }
                catch 
                {
                   
                }
                return 0.6f;
            }
            set
            {
                float min = 0;
                float max = 1;
                if (value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0)
                {
                    Microsoft.Win32.Registry.SetValue(sRegUserFixedProfile, "InteractiveZoomFactor", value.ToString());
                }
            }
        }

        public virtual Single GetZoomFactor()
        {
            return InteractiveZoomFactor;
        }

        /// <summary>
        ///  Mode of Work Histroy Prompting
        /// </summary>
        public WorkHistoryPromptType WorkHistoryPromptType
        {
            get
            {
                //Avoid data consistency issues.
                assertLatestXmlState();
                if (!Isloaded())
                {
                    return WorkHistoryPromptType.eUnknown;
                }
                var xnGeneralSettings = (XmlElement)DocumentElement.SelectSingleNode("GeneralSettings");

                if (xnGeneralSettings == null)
                {
                    return WorkHistoryPromptType.eUnknown;
                }
                if (xnGeneralSettings.HasAttribute("workHistory"))
                {
                    var value = xnGeneralSettings.Attributes.GetNamedItem("workHistory").Value;
                    return GetWorkHistoryPromptTypeEnumFromString(value);
                }
                return WorkHistoryPromptType.eUnknown;
            }
            set
            {
                //Avoid data consistency issues.
                assertLatestXmlState();
                if (Isloaded() && ValidateWorkHistoryPromptType(value))
                {
                    var xnGeneralSettings = (XmlElement)DocumentElement.SelectSingleNode("GeneralSettings");
                    if (xnGeneralSettings == null)
                    {
                        xnGeneralSettings = CreateElement("GeneralSettings");
                        DocumentElement.AppendChild(xnGeneralSettings);
                    }
                    xnGeneralSettings.SetAttribute("workHistory", GetWorkHistoryPromptTypeStringFromEnum(value));
                }
            }
        }

        /// <summary>
        ///  If project has drawing auto generated properties defined?
        /// </summary>
        public bool HasDefinedDrawingAutogenProperties
        {
            get
            {
                //Avoid data consistency issues.
                assertLatestXmlState();
                if (!Isloaded())
                {
                    return false;
                }
                var query = "/Project/DrawingAutogen/DrawingAutogenItem";
                var nodeList = DocumentElement.SelectNodes(query);
                if (nodeList == null)
                {
                    return false;
                }
                return nodeList.Count > 0;
            }
        }

        /// <summary>
        ///  Annotation offsetting distance.
        /// </summary>
        public float AnnotationOffsetDistance
        {
            get
            {
                //Avoid data consistency issue.
                assertLatestXmlState();
                var distance = 1.0f;
                if (Isloaded())
                {
                    var setting = (XmlElement)SelectSingleNode("/Project/GeneralSettings");
                    if (setting != null && setting.HasAttribute("annotationOffsetDistance"))
                    {
                        var attr = setting.Attributes["annotationOffsetDistance"];
                        float parsed;
                        if (float.TryParse(attr.Value, out parsed))
                            distance = parsed;
                    }
                }
                return distance;
            }
            set
            {
                //Avoid data consistency issue.
                assertLatestXmlState();
                if (Isloaded())
                {
                    var root = DocumentElement;
                    var setting = (XmlElement)root.SelectSingleNode("//GeneralSettings");
                    if (setting == null)
                    {
                        setting = CreateElement("GeneralSettings");
                        root.AppendChild(setting);
                    }
                    if (setting != null)
                    {
                        setting.SetAttribute("annotationOffsetDistance", value.ToString());
                    }
                }
            }
        }

        public string GetLocalResolvedFilePath(PnPProjectFile file)
        {
            if (OwnerPlantProject == null || OwnerPlantProject.DocumentService == null)
            {
                return file.ResolvedFilePath;
            }
            return OwnerPlantProject.DocumentService.LocalResolvedFilePath(file);
        }

        public string GetLocalResolvedFolderPath(PnPProjectFolder folder)
        {
            if (OwnerPlantProject == null || OwnerPlantProject.DocumentService == null)
            {
                return folder.ResolvedFolderPath;
            }
            return OwnerPlantProject.DocumentService.LocalResolvedFolderPath(folder);
        }

        /// <summary>
        ///  Compose resolved path of a xref path (pathName) in a X-ref (owner).
        /// </summary>
        public string GetXrefLocalResolvedPath(string ownerPath, string xrefPath)
        {
            var finalized = string.Empty;

            /*
             * Compose final path: if path name contains project drawing directory part, combine it with root. 
             */
            var idx = xrefPath.IndexOf(ProjectName);
            var drawsIdx = xrefPath.IndexOf(ProjectDwgDirectoryRelative);
            if (idx > 0 && drawsIdx > 0)
            {
                xrefPath = xrefPath.Substring(drawsIdx);

                finalized = Path.Combine(ProjectDirectory, xrefPath);
            }
            else
            {
                finalized = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ownerPath), xrefPath));
            }
            return finalized;
        }

        /// <summary>
        ///  Create a project item based on its id.
        /// </summary>
        public virtual PnPProjectItem CreateProjectItem(int id)
        {
            if (DataLinksManager == null)
            {
                return null;
            }

            try
            {
                var mDB = DataLinksManager.GetPnPDatabase();
                var mTable = mDB.Tables[DRAWINGSTABLE];
                var row = mTable.Rows.Find(id);
                return CreateProjectItem(row);
            }
            catch (Exception ex)
            {
                var args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }
            return null;
        }

        /// <summary>
        ///  Create a project item based on its guid.
        /// </summary>
        public virtual PnPProjectItem CreateProjectItem(Guid guid)
        {
            if (DataLinksManager == null)
            {
                return null;
            }
            try
            {
                var mDB = DataLinksManager.GetPnPDatabase();
                var mTable = mDB.Tables[DRAWINGSTABLE];
                var rows = mTable.Select(string.Format("{0}={1}", PnPDatabase.ToSQLIdentifier("PnPGuid"), PnPDatabase.ToSQLLiteral(guid)));
                if (rows != null && rows.Length == 1)
                {
                    return CreateProjectItem(rows[0]);
                }
            }
            catch (Exception ex)
            {
                var args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }
            return null;
        }

        /// <summary>
        ///  Create a project item based on its row object.
        /// </summary>
        public virtual PnPProjectItem CreateProjectItem(PnPRow row)
        {
            if (row == null)
            {
                return null;
            }
            try
            {
                var oPnPType = row["PnPType"];
                var pnpType = "DWG";
                PnPProjectItem item = null;
                if (!Convert.IsDBNull(oPnPType))
                {
                    pnpType = Convert.ToString(oPnPType);
                }

                if (string.Compare(pnpType, "DWG", StringComparison.Ordinal) == 0)
                {
                    item = new PnPProjectDrawing(this, row);
                }
                else if (string.Compare(pnpType, "FOLDER", StringComparison.Ordinal) == 0)
                {
                    item = new PnPProjectFolder(this, row);
                }
                else if (string.Compare(pnpType, "MISC", StringComparison.Ordinal) == 0)
                {
                    item = new PnPProjectMiscItem(this, row);
                }
                else if (string.Compare(pnpType, "SPEC", StringComparison.Ordinal) == 0)
                {
                    item = new PnPProjectSpecItem(this, row);
                }
                return item;
            }
            catch (Exception ex)
            {
                var args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }
            return null;
        }

        /// <summary>
        ///     Finds a project item based on the item guid.  In order for the item to be found it must exist in this specific
        ///     project.
        /// </summary>
        /// <param name="guid">The guid of the project object in the project database.</param>
        /// <returns>
        ///     The PnPProjectItem object if it exists in the project database; otherwise returns a NULL if no item exists with
        ///     the provided guid.
        /// </returns>
        public PnPProjectItem FindProjectItem(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return null;
            }

            try
            {
                var linksManager = DataLinksManager;
                //incase we don't have linksvisible, return null
                var itemID = (linksManager != null) ?
                    DataLinksManager.GetItemId(guid) :
                    -1; // An obviously invalid item id

                if (itemID > 0)
                {
                    return GetProjectItem(itemID);
                }
            }
            catch (Exception ex)
            {
                var args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }
            return null;
        }

        /// <summary>
        ///     Finds a project item based on the item id.  In order for the item to be found it must exist in this specific
        ///     project.
        /// </summary>
        /// <param name="id">The id of the project object in the project database.</param>
        /// <returns>
        ///     The PnPProjectItem object if it exists in the project database; otherwise returns a NULL if no item exists with
        ///     the provided id.
        /// </returns>
        public PnPProjectItem FindProjectItem(int id)
        {
            return GetProjectItem(id);
        }

        /// <summary>
        ///     Finds a project item based on the item guid.  In order for the item to be found it must exist in this specific
        ///     project.
        /// </summary>
        /// <param name="guid">The guid of the project object in the project database.</param>
        /// <returns>
        ///     The PnPProjectItem object if it exists in the project database; otherwise returns a NULL if no item exists with
        ///     the provided guid.
        /// </returns>
        public PnPProjectItem FindProjectItem(Guid guid)
        {
            return GetProjectItem(guid);
        }

        public List<PnPProjectItem> ProjectItems
        {
            get
            {
                var projectItems = new List<PnPProjectItem>();
                try
                {
                    var mDB = DataLinksManager.GetPnPDatabase();
                    var mTable = mDB.Tables[DRAWINGSTABLE];
                    var mRows = mTable.Select(string.Format("{0}='' or {1} is null",
                                                             PnPDatabase.ToSQLIdentifier(DWGPARENTGUIDPROP),
                                                             PnPDatabase.ToSQLIdentifier(DWGPARENTGUIDPROP)));
                    if (mRows != null)
                    {
                        foreach (var row in mRows)
                        {
                            var item = CreateProjectItem(row);
                            if (item != null)
                            {
                                projectItems.Add(item);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                    FireErrorOccurred(args);
                }
                return projectItems;
            }
        }

        /// <summary>
        ///  Returns the List of DWG project files.
        /// </summary>
        public virtual List<PnPProjectFile> ProjectFiles
        {
            get
            {
                var projectFiles = new List<PnPProjectFile>();
                try
                {
                    var items = GetProjectItemsByType(ProjectFileItemType);
                    foreach (var item in items)
                    {
                        var file = item as PnPProjectFile;
                        if (file != null)
                        {
                            projectFiles.Add(file);
                        }
                    }
                }
                catch (Exception ex)
                {
                    var args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                    FireErrorOccurred(args);
                }
                return projectFiles;
            }
        }

        /// <summary>
        ///  Find DWG project item by pathname.
        /// </summary>
        public PnPProjectFile FindProjectFileByPath(string fpath)
        {
            try
            {
                var projectFiles = ProjectFiles;
                foreach (var item in projectFiles)
                {
                    if (string.Compare(item.RelativeFileName, fpath, StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare(item.ResolvedFilePath, fpath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return item;
                    }
                }
            }
            catch (Exception ex)
            {
                var args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }
            return null;
        }

        /// <summary>
        ///  Find project folder by pathname.
        /// </summary>
        public PnPProjectFolder FindProjectFolderByPath(string fpath)
        {
            try
            {
                var items = GetProjectItemsByType("FOLDER");
                foreach (var item in items)
                {
                    var folder = item as PnPProjectFolder;
                    if (folder != null)
                    {
                        if (string.Compare(folder.RelativeFolderPath, fpath, StringComparison.OrdinalIgnoreCase) == 0 ||
                           string.Compare(folder.ResolvedFolderPath, fpath, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return folder;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }
            return null;
        }

        public virtual string ProjectFileItemType
        {
            get { return "DWG"; }
        }

        public virtual List<Tuple<PnPProjectFile, string>> SelectRelatedProjectFiles(PnPProjectFile pfile)
        {
            var finalizedList = new List<Tuple<PnPProjectFile, string>>();
            StringCollection xrefs = null;
            var drawingFilePath = GetLocalResolvedFilePath(pfile);

            // Retrieve also Xref files.
            if (!FileExistsChecker.FileExists(drawingFilePath, 3000))
            {
                //doesn't need to report because user might have to ignore broken <drawing-path>.
                return finalizedList;
            }
            var isDwgFile = drawingFilePath.ToLower().EndsWith(".dwg");
            if (!isDwgFile)
            {
                return finalizedList;
            }

            #region Finding selected drawing xref : 

            try
            {
                var acadDMgr = ApplicationServices.DocumentManager;
                bool opened = false;

                //Loop all opened documents, to see if drawing file is open. If not open, peek it
                foreach (AcDocument doc in acadDMgr)
                {
                    if (string.Compare(doc.Name, drawingFilePath, true) == 0)
                    {
                        Database db = doc.Database;
                        xrefs = CollectXrefsForDatabase(db);
                        opened = true;                     
                        break;
                    }
                }
               
                if (!opened)
                {
                    try
                    {
                        // Load references only
                        using (Database db = new Database(false, true))
                        {
                            db.ReadDwgFile(drawingFilePath, System.IO.FileShare.Read, true, null);
                            xrefs = CollectXrefsForDatabase(db);
                        }
                    }
                    catch { }
                }
                if (xrefs != null)
                {
                    foreach (string item in xrefs)
                    {                        
                        var projectParts = OwnerPlantProject.ProjectParts;
                        foreach (Project childProject in projectParts)
                        {
                            var xrefPath = childProject.GetXrefLocalResolvedPath(drawingFilePath, item);

                            var xrefFile = childProject.GetDwgByLocalResolvedPath(xrefPath);
                            if (xrefFile != null)
                            {
                                finalizedList.Add(new Tuple<PnPProjectFile, string>(xrefFile, "XREF"));                                
                                break;
                            }
                        }
                    }
                }
            }
            catch { }

            #endregion

            return finalizedList;
        }

        /// <summary>
        ///  Find all xref paths in a database object. If database objet has been opened, use its collections.
        /// </summary>
        /// <param name="db">database object</param>
        /// <returns>An string list contains xref path</returns>
        protected StringCollection CollectXrefsForDatabase(Database db)
        {
            StringCollection xrefPaths = new StringCollection();
            // Read xref paths
            using (OpenCloseTransaction tr = new OpenCloseTransaction())
            {
                using (BlockTable blockTab = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable)
                {

                    foreach (ObjectId blockId in blockTab)
                    {
                        using (BlockTableRecord blockRec = tr.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord)
                        {
                            if (blockRec.IsAnonymous || blockRec.IsLayout)
                                continue;

                            if (!blockRec.IsFromExternalReference &&
                                !blockRec.IsFromOverlayReference)
                                continue;

                            if (blockRec.IsUnloaded)
                                continue;

                            xrefPaths.Add(blockRec.PathName);
                        }
                    }
                }

                tr.Commit();
            }

            return xrefPaths;
        }

        public virtual List<Tuple<string, string>> SelectExternalReferencedFiles(PnPProjectFile pfile)
        {
            var finalizedList = new List<Tuple<string, string>>();

            if (!(pfile is PnPProjectDrawing))
            {
                return finalizedList;
            }

            var drawingFilePath = GetLocalResolvedFilePath(pfile);

            if (!FileExistsChecker.FileExists(drawingFilePath, 3000))
            {
                //doesn't need to report because user might have to ignore broken <drawing-path>.
                return finalizedList;
            }

            var isDwgFile = drawingFilePath.ToLower().EndsWith(".dwg");
            if (!isDwgFile)
            {
                return finalizedList;
            }

            try
            {
                //Loop all opened documents, to see if drawing file is open. If not open, peek it
                var acadDMgr = ApplicationServices.DocumentManager;
                var opened = false;
                foreach (AcDocument doc in acadDMgr)
                {
                    if (string.Compare(doc.Name, drawingFilePath, true) == 0)
                    {
                        var db = doc.Database;
                        finalizedList = CollectNonDwgXrefsForDatabase(drawingFilePath, db);
                        opened = true;
                        break;
                    }
                }

                if (!opened)
                {
                    Database db = null;
                    try
                    {
                        db = new Database(false, true);
                        db.ReadDwgFile(drawingFilePath, System.IO.FileShare.Read, true, null);
                        finalizedList = CollectNonDwgXrefsForDatabase(drawingFilePath, db);
                        db.Dispose();
                    }
                    catch (Exception)
                    {
                        if (db != null)
                        {
                            db.Dispose();
                        }
                    }
                }
            }
            catch { }

            return finalizedList;
        }
    }
}
