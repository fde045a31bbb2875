using System;
using System.Collections.Generic;
using System.Xml;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
    public abstract partial class Project : System.Xml.XmlDocument
    {
        protected void CreateProjectMetadataInDataCache()
        {
            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            PnPTable pt = db.Tables[PnPDatabase.PnPBase];

            // METADATA: PROJECT_CATEGORIES
            if (!db.Tables.Contains(PROJECTCATEGORIESTABLE))
            {
                // Each metadata table is created only when it is missing, so calling this again on
                // an existing project leaves its data alone.
                PnPTable table = new PnPTable(PROJECTCATEGORIESTABLE, pt, false);

                PnPRow dr;
                PnPColumn pc = new PnPColumn(CATEGORYNAME, typeof(string), MaxCategoryNameLength);
                table.Columns.Add(pc);
                PnPColumn dpc = new PnPColumn(DISPLAYNAME, typeof(string), 255);
                table.Columns.Add(dpc);
                db.Tables.Add(table);

                //Add a row containing the default category i.e. General
                dr = table.NewRow();
                dr[CATEGORYNAME] = GENERALCATEGORY;
                dr[DISPLAYNAME] = LocalResources.IDS_GENERAL_CATEGORY_DISPLAY_NAME;
                table.Rows.Add(dr);
            }

            // PROJECT METADATA
            if (!db.Tables.Contains(PROJECTTABLE))
            {
                // The table is added before the properties so that AddProjectProperty can add
                // their columns to it.
                PnPTable table = new PnPTable(PROJECTTABLE, pt, false);

                db.Tables.Add(table);

                //Add row containing the default project properties.
                PnPRow dr;
                //Add the ProjectName property in the General category.
                ProjectProperty pp = new ProjectProperty(GENERALCATEGORY, PROJECTNAMECOLUMN, LocalResources.IDS_ROJECT_NAME_DISPLAY_NAME, String.Empty);
                AddProjectProperty(pp);

                //Add the ProjectDescription property in the General category.
                ProjectProperty ppd = new ProjectProperty(GENERALCATEGORY, PROJECTDESCRIPTIONCOLUMN, LocalResources.IDS_PROJECT_DESCRIPTION_DISPLAY_NAME, String.Empty);
                AddProjectProperty(ppd);

                //Add the ProjectNumber property in the General category.
                ProjectProperty ppn = new ProjectProperty(GENERALCATEGORY, PROJECTNUMBERCOLUMN, LocalResources.IDS_PROJECT_NUMBER_DISPLAY_NAME, String.Empty);
                AddProjectProperty(ppn);

                //Add the ProjectVersion property in the General category.
                ProjectProperty ppv = new ProjectProperty(GENERALCATEGORY, PROJECTVERSIONCOLUMN, LocalResources.IDS_PROJECT_VERSION_DISPLAY_NAME, String.Empty);
                AddProjectProperty(ppv);

                //Add the ProjectStandard property in the General category.
                ProjectProperty pps = new ProjectProperty(GENERALCATEGORY, PROJECTSTANDARDCOLUMN, LocalResources.IDS_PROJECT_STANDARD_DISPLAY_NAME, String.Empty);
                AddProjectProperty(pps);

                ProjectProperty ptpgn = new ProjectProperty(GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAME, PROJECTTOOLPALETTEGROUPNAME, String.Empty);
                AddProjectProperty(ptpgn);

                ProjectProperty ptpgnp = new ProjectProperty(GENERALCATEGORY, PROJECTTOOLPALETTEGROUPNAMEFORPIPING, PROJECTTOOLPALETTEGROUPNAMEFORPIPING, String.Empty);
                AddProjectProperty(ptpgnp);

                //Add the row to the Project Table.
                dr = table.NewRow();
                table.Rows.Add(dr);

                // Remember the initial p.id of the newly created row.
                m_prjId = dr.RowId;
            }

            // METADATA: DRAWING_CATEGORIES
            if (!db.Tables.Contains(DRAWINGCATEGORIESTABLE))
            {
                PnPTable table = new PnPTable(DRAWINGCATEGORIESTABLE, pt, false);

                PnPColumn pc = new PnPColumn(CATEGORYNAME, typeof(string), MaxCategoryNameLength);
                table.Columns.Add(pc);
                PnPColumn dpc = new PnPColumn(DISPLAYNAME, typeof(string), 255);
                table.Columns.Add(dpc);

                db.Tables.Add(table);
            }

            // PickList METADATA
            if (!db.Tables.Contains(PICKLISTTABLE))
            {
                PnPTable table = new PnPTable(PICKLISTTABLE, pt, false);

                PnPColumn pc1 = new PnPColumn(PICKLISTNAMECOLUMN, typeof(string), 255);
                table.Columns.Add(pc1);
                PnPColumn pc2 = new PnPColumn(PICKLISTDISPLAYNAMECOLUMN, typeof(string), 255);
                table.Columns.Add(pc2);
                PnPColumn pc3 = new PnPColumn(PICKLISTTYPECOLUMN, typeof(string), 255);
                table.Columns.Add(pc3);
                // The read-only flag is a bool column of width 1. Pick lists copied from sources
                // without it default to false.
                PnPColumn pc4 = new PnPColumn(PICKLIST_ISREADONLY_COLUMN, typeof(bool), 1);
                table.Columns.Add(pc4);

                db.Tables.Add(table);
            }

            // PickListValues METADATA
            if (!db.Tables.Contains(PICKLISTVALUESTABLE))
            {
                PnPTable table = new PnPTable(PICKLISTVALUESTABLE, pt, false);

                PnPColumn pc1 = new PnPColumn(PICKLISTVALUECOLUMN, typeof(string), 255);
                table.Columns.Add(pc1);
                // This holds the row id of the parent pick list. The -1 size appears to set no
                // length, as int columns need none.
                PnPColumn pc2 = new PnPColumn(PICKLISTIDCOLUMN, typeof(int), -1);
                table.Columns.Add(pc2);
                PnPColumn pc3 = new PnPColumn(PICKLISTVALUEDESCRIPTIONCOLUMN, typeof(string), 255);
                table.Columns.Add(pc3);

                db.Tables.Add(table);
            }

            // ProjectVariables METADATA
            if (!db.Tables.Contains(PROJECTVARIABLESTABLE))
            {
                PnPTable table = new PnPTable(PROJECTVARIABLESTABLE, pt, false);

                PnPColumn pc1 = new PnPColumn(PROJECTVARIABLESNAMECOLUMN, typeof(string), 255);
                table.Columns.Add(pc1);
                PnPColumn pc2 = new PnPColumn(PROJECTVARIABLESVALUECOLUMN, typeof(string), 255);
                table.Columns.Add(pc2);

                db.Tables.Add(table);
            }

            // MetadataTagFormats METADATA
            if (!db.Tables.Contains(TAGFORMATSTABLE))
            {
                PnPTable table = new PnPTable(TAGFORMATSTABLE, pt, false);

                PnPColumn pc1 = new PnPColumn(TAGFORMATSNAMECOLUMN, typeof(string), 255);
                table.Columns.Add(pc1);
                PnPColumn pc2 = new PnPColumn(TAGFORMATSVALUECOLUMN, typeof(string), 255);
                table.Columns.Add(pc2);
                PnPColumn pc3 = new PnPColumn(TAGFORMATSCLASSNAMECOLUMN, typeof(string), 255);
                table.Columns.Add(pc3);

                db.Tables.Add(table);
            }

            //Create the WorkHistory Project Table
            CreateWorkHistoryTable();

            CreateFileNameFormatTable();

            CreateAutoGenPropertiesTable();

            CreateDrawingCustomPropertiesTable();
        }

        //Copy project properties between projects
        protected void CopyProperties(Project prj)
        {
            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            //Copy the Property Metadata In Cache
            PnPTable pt = db.Tables[PROJECTCATEGORIESTABLE];
            
            //Get the categories from the parent project where this method is called from.
            List<ProjectCategory> categories = prj.GetProjectCategoryMetadata();
            foreach (ProjectCategory pc in categories)
            {
                List<ProjectProperty> curprops = new List<ProjectProperty>();
                
                //Get the rows with matching category name
                PnPRow[] columns = pt.Select(String.Format("{0}={1}", PnPDatabase.ToSQLIdentifier(CATEGORYNAME), PnPDatabase.ToSQLLiteral(pc.Name)));
                
                //If the category already exists in the project where the parent's properties wil be copied to,
                //then bring in the properties within that category of the source project.
                if (columns == null || columns.Length == 0)
                {
                    //Add the category first, then the properties within the category to the project.
                    PnPRow row = pt.NewRow();
                    row[CATEGORYNAME] = pc.Name;
                    row[DISPLAYNAME] = pc.DisplayName;
                    pt.Rows.Add(row);
                }
                else
                {
                    //Store the list of properties for comparison
                    curprops = GetProjectPropertyMetadata(pc.Name);
                }

                //Copy the properties within the category.
                List<ProjectProperty> prjproplist = prj.GetProjectPropertyMetadata(pc.Name);
               
                // Next, for each property, see if it is part of the list of properties and if it is 
                // not part, add the property.
                foreach (ProjectProperty pp in prjproplist)
                {
                    bool propfound = false;
                    foreach (ProjectProperty ppl in curprops)
                    {
                        // Properties are compared by name without regard to case; a match is not
                        // added again.
                        if (String.Compare(pp.Name, ppl.Name, true) == 0)
                        {
                            propfound = true;
                            break;
                        }
                    }

                    if (!propfound)
                    {
                        AddProjectProperty(pp);
                    }

                    // Copy the project property values
                    string value;
                    // The value is copied whether or not the property is new, so existing target
                    // values are overwritten. Empty source values are never copied.
                    if (prj.GetPropertyValue(CategoryType.eProject, pc.Name, pp.Name, out value) 
                        && !String.IsNullOrEmpty(value))
                    {
                        SetProjectPropertyValueV1(pp, value);
                    }

                }
            }
            
            // Copy the drawing categories - dwg Metadata In Cache
            List<PnPProjectDrawing> drawings = GetPnPDrawingFiles();
            pt = db.Tables[DRAWINGCATEGORIESTABLE];

            //Get the categories from the parent project where this method is called from.
            List<DrawingCategory> dcategories = prj.GetDrawingCategoryMetadata();
            foreach (DrawingCategory dc in dcategories)
            {
                List<DrawingProperty> curdwgprops = new List<DrawingProperty>();

                //Get the rows with matching category name
                PnPRow[] cols = pt.Select(String.Format("{0}={1}", PnPDatabase.ToSQLIdentifier(CATEGORYNAME), PnPDatabase.ToSQLLiteral(dc.Name)));

                //If the category already exists in the project where the parent's properties wil be copied to,
                //then bring in the properties within that category of the source project.
                if (cols == null || cols.Length == 0)
                {
                    //Add the category first, then the properties within the category to the project.
                    PnPRow row = pt.NewRow();
                    row[CATEGORYNAME] = dc.Name;
                    row[DISPLAYNAME] = dc.DisplayName;
                    pt.Rows.Add(row);
                }
                //Store the list of properties for comparison
                curdwgprops = GetDrawingPropertyMetadata(dc.Name);

                //Copy the properties within the category.
                List<DrawingProperty> drwgproplist = prj.GetDrawingPropertyMetadata(dc.Name);

                // Next, for each property, see if it is part of the list of properties and if it is 
                // not part, add the property.
                foreach (DrawingProperty dp in drwgproplist)
                {
                    bool propfound = false;
                    foreach (DrawingProperty dpl in curdwgprops)
                    {
                        if (String.Compare(dp.Name, dpl.Name, true) == 0)
                        {
                            propfound = true;
                            break;
                        }
                    }
                    if (!propfound)
                    {
                        AddDrawingProperty(dp);
                        // Since this is a new property, values cannot be present in the current project.
                        // Just copy the values from the source project
                        foreach (PnPProjectDrawing drawing in drawings)
                        {
                            string value;
                            if (prj.GetDrawingPropertyValue(drawing.Guid, dc.Name, dp.Name, out value)
                                && !String.IsNullOrEmpty(value))
                            {
                                SetDrawingPropertyValue(drawing.Guid, dc.Name, dp.Name, value);
                            }
                        }
                    }
                    else
                    {
                        UpdateDrawingProperty(dp);
                    }
                }

            }

            // Copy the pick list metadata
            PnPDatabase sourceDB = prj.DataLinksManager.GetPnPDatabase();
            PnPTable picklist_source_table = sourceDB.Tables[PICKLISTTABLE];
            bool hasreadonlycolumn = picklist_source_table.Columns.Contains(PICKLIST_ISREADONLY_COLUMN);
            PnPTable picklistvalues_source_table = sourceDB.Tables[PICKLISTVALUESTABLE];

            PnPTable picklist_dest_table = db.Tables[PICKLISTTABLE];
            PnPTable picklistvalues_dest_table = db.Tables[PICKLISTVALUESTABLE];

            // This maps each source pick-list row id to the new destination row id, so copied
            // values can point at their new parent list.
            Dictionary<int, int> picklist_keys = new Dictionary<int, int>();
            // Pick lists, variables and tag formats are appended without a duplicate check.
            // Running the copy twice adds every row again.
            PnPRow[] rows = picklist_source_table.Select();
            foreach (PnPRow row in rows)
            {
                // read all the rows and add them to the destination table
                PnPRow drow = picklist_dest_table.NewRow();
                drow[PICKLISTNAMECOLUMN] = row[PICKLISTNAMECOLUMN];
                drow[PICKLISTTYPECOLUMN] = row[PICKLISTTYPECOLUMN];
                drow[PICKLISTDISPLAYNAMECOLUMN] = row[PICKLISTDISPLAYNAMECOLUMN];
                // Older source databases may lack the read-only column; those lists are copied as
                // not read-only.
                drow[PICKLIST_ISREADONLY_COLUMN] = hasreadonlycolumn ? row[PICKLIST_ISREADONLY_COLUMN] : false;
                picklist_dest_table.Rows.Add(drow);
                // The destination row id is read after Rows.Add, so the row must be added before
                // the mapping is stored.
                picklist_keys[row.RowId] = drow.RowId;
            }

            // copy the list of values, pointing them to the new pick list rows
            PnPRow[] valrows = picklistvalues_source_table.Select();
            foreach (PnPRow valrow in valrows)
            {
                // read all the rows and add them to the destination table
                int id = Convert.ToInt32(valrow[PICKLISTIDCOLUMN]);
                int destId = -1;
                // Values whose pick list is not among the copied source lists are dropped.
                if (picklist_keys.TryGetValue(id, out destId))
                {
                    PnPRow drow = picklistvalues_dest_table.NewRow();
                    drow[PICKLISTVALUEDESCRIPTIONCOLUMN] = valrow[PICKLISTVALUEDESCRIPTIONCOLUMN];
                    drow[PICKLISTVALUECOLUMN] = valrow[PICKLISTVALUECOLUMN];
                    drow[PICKLISTIDCOLUMN] = destId;
                    picklistvalues_dest_table.Rows.Add(drow);
                }
            }

            // Copy the ProjectVariables metadata
            PnPTables tables = prj.DataLinksManager.GetPnPDatabase().Tables;
            if (tables.Contains(PROJECTVARIABLESTABLE))
            {
                PnPTable source_table = tables[PROJECTVARIABLESTABLE];
                PnPTable dest_table = db.Tables[PROJECTVARIABLESTABLE];
                PnPRow[] source_rows = source_table.Select();
                foreach (PnPRow row in source_rows)
                {
                    PnPRow destRow = dest_table.NewRow();
                    destRow[PROJECTVARIABLESNAMECOLUMN] = row[PROJECTVARIABLESNAMECOLUMN];
                    destRow[PROJECTVARIABLESVALUECOLUMN] = row[PROJECTVARIABLESVALUECOLUMN];
                    dest_table.Rows.Add(destRow);
                }
            }

            tables = prj.DataLinksManager.GetPnPDatabase().Tables;
            if (tables.Contains(TAGFORMATSTABLE))
            {
                PnPTable source_table = tables[TAGFORMATSTABLE];
                PnPTable dest_table = db.Tables[TAGFORMATSTABLE];
                PnPRow[] source_rows = source_table.Select();
                foreach (PnPRow row in source_rows)
                {
                    PnPRow destRow = dest_table.NewRow();
                    destRow[TAGFORMATSNAMECOLUMN] = row[TAGFORMATSNAMECOLUMN];
                    destRow[TAGFORMATSVALUECOLUMN] = row[TAGFORMATSVALUECOLUMN];
                    destRow[TAGFORMATSCLASSNAMECOLUMN] = row[TAGFORMATSCLASSNAMECOLUMN];
                    dest_table.Rows.Add(destRow);
                }
            }
        }

        //Copy the tag registry definitions from the source project
        internal void CopyTagRegistryDefinitions(Project tmpProj)
        {
            CheckInitialized();

            DataLinksManager srcLinksMgr = tmpProj.DataLinksManager;
            DataLinksManager destLinksMgr = DataLinksManager;

            System.Collections.Specialized.StringCollection tagRegNames = srcLinksMgr.TagRegistryNames;
            foreach (string tagRegName in tagRegNames)
            {
                try
                {
                    destLinksMgr.CreateTagRegistry(tagRegName);
                    List<KeyValuePair<string, string>> tagCols = srcLinksMgr.GetTagEnlistedColumns(tagRegName);
                    foreach (KeyValuePair<string, string> pair in tagCols)
                    {
                        destLinksMgr.EnlistColumnInTagRegistry(tagRegName, pair.Key, pair.Value);
                    }
                }
                catch
                {
                }
            }
            // Changes are accepted once after all registries are processed, and the in-memory tag
            // registry is then rebuilt.
            destLinksMgr.AcceptChanges();
            InitializeTagRegistry();
        }

        public void CreateHistoryStatus()
        {
            // Check if History Status exist
            if (DocumentElement.SelectSingleNode("DrawingHistoryStatus") != null)
                return;

            // Statuses are stored in this order as child elements.
            string[] statusary = {"<Unassigned>", "In progress", "For review", "Revision 1", "Revision 2",
                               "Revision 3", "Revision 4", "Final", "Archive" };
            XmlNode firstElem = CreateElement("DrawingHistoryStatus");
            DocumentElement.AppendChild(firstElem);
            for (int i = 0; i < statusary.Length; i++)
            {
                XmlNode elem = CreateElement("StatusItem");
                elem.InnerText = statusary[i];
                firstElem.AppendChild(elem);
            }
        }

        //Helper method to map Drawing Properties to column names.
        private string DrawingPropertyNameToTableName(string cat, string prop)
        {
            // The category match is case-insensitive. Only the General category maps properties
            // straight onto column names, and its Title property maps to the title column.
            bool useGeneralCategory = String.Compare(GENERALCATEGORY, cat, true) == 0;

            string colname = String.Empty;
            // If category is general
            if (useGeneralCategory)
            {
                // Check special properties
                if (PnPDatabase.CompareIdentifiers(prop, XMLDWGTITLE) == 0)
                {
                    // Title
                    colname = TITLECOLUMN;
                }
                else
                {
                    // Other general properties
                    colname = prop;
                }
            }
            else
            {
                // Others
                colname = cat + "_" + prop;	// we could have done a String.Format() but for perf.
            }

            return colname;
        }

        // Helper function to make new table column name for drawing property
        private string MakeColumnNameFromDrawingPropertyName(string cat, string prop)
        {
            string colname = DrawingPropertyNameToTableName(cat, prop);

            // Ensure new name is unique
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            // Without a database or drawings table the name is returned without the length cut or
            // the uniqueness check.
            if (null != db && db.Tables.Contains(DRAWINGSTABLE))
            {
                PnPTable drTable = db.Tables[DRAWINGSTABLE];
                // The name is cut to the database limit before the uniqueness loop, because the
                // loop only checks the lengths of the suffixes it appends.
                if (colname.Length > PnPDatabase.MaxColumnNameLength)
                    colname = colname.Substring(0, PnPDatabase.MaxColumnNameLength);
                int iCount = 1;
                while (drTable.Columns.Contains(colname))
                {
                    // If the suffix would push the name past the limit, the base is shortened so
                    // the suffix still fits. The suffix adds to any digits already appended; for
                    // example "Name" can become "Name1" and then "Name12".
                    if ((colname.Length + iCount.ToString().Length) > PnPDatabase.MaxColumnNameLength)
                        colname = colname.Substring(0, PnPDatabase.MaxColumnNameLength - iCount.ToString().Length);

                    colname = colname + iCount.ToString();
                    iCount += 1;
                }
            }

            return colname;
        }

        // Helper function to find table column name for drawing property
        private string FindColumnNameByDrawingPropertyName(string cat, string prop)
        {
            // The NUL separator keeps pairs apart that plain joining would merge, for example
            // "A"+"B_C" and "A_B"+"C".
            string catprop = String.Format("{0}\0{1}", cat, prop);
            string colname = string.Empty;
            if (null != m_dwgPropertyMapping && m_dwgPropertyMapping.TryGetValue(catprop, out colname))
            {
                return colname;
            }

            // Go through table searching for match
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            if (null != db && db.Tables.Contains(DRAWINGSTABLE))
            {
                PnPTable drTable = db.Tables[DRAWINGSTABLE];
                foreach (PnPColumn dc in drTable.Columns)
                {
                    string catAtt = drTable.GetColumnAttribute(dc.Name, "DrawingCategory");
                    string propAtt = drTable.GetColumnAttribute(dc.Name, "DrawingProperty");
                    if ((String.Compare(cat, catAtt, true) == 0) && (String.Compare(prop, propAtt, true) == 0))
                    {
                        colname = dc.Name;
                        if (null != m_dwgPropertyMapping)
                        {
                            m_dwgPropertyMapping.Add(catprop, colname);
                        }
                        return colname;
                    }
                }
            }

            // If we get here, no match found
            // mapping was not found with attributes check the name - we should not assume attributes are present.

            // Give a guess as to the table column that would be assigned to the property/category
            // combination.
            colname = DrawingPropertyNameToTableName(cat, prop);
            // The guessed name is cached as well, so a later lookup returns it without scanning
            // the columns again until the mapping is cleared.
            if (null != m_dwgPropertyMapping)
            {
                m_dwgPropertyMapping.Add(catprop, colname);
            }
            return colname;
        }

        // Helper function that converts a table column into a DrawingProperty class. Returns
        //  null if the column if used by the Project Manager for special needs (e.g., object enablers).
        // NOTE: This method must follow same convention as DrawingPropertyNameToTableName() and
        //         FindColumnNameByDrawingPropertyName()
        private DrawingProperty TableColumnToDrawingProperty(PnPColumn col)
        {
            string cat = String.Empty;
            string prop = String.Empty;
            if (null != col.Table)
            {
                cat = col.Table.GetColumnAttribute(col.Name, "DrawingCategory");
                prop = col.Table.GetColumnAttribute(col.Name, "DrawingProperty");
            }

            // If no attributes, guess (so this would work with legacy PPD project files)
            if (String.IsNullOrEmpty(cat) && String.IsNullOrEmpty(prop))
            {
                // We can guess from name and if incorrect we worst we return null DrawingProperty.
                string colname = col.Name;
                List<DrawingCategory> drwcat = GetDrawingCategoryMetadata();
                foreach (DrawingCategory dc in drwcat)
                {
                    // These are reset on each pass so that a category that fails to match leaves
                    // nothing behind for the general-property check further down.
                    cat = String.Empty;
                    prop = String.Empty;
                    // Only a match at the very start of the column name counts, with the
                    // underscore right after the category name. For "Process_Pressure" and
                    // category "Process", the property comes out as "Pressure".
                    int pos = colname.IndexOf(dc.Name, StringComparison.InvariantCultureIgnoreCase);
                    // A column name equal to the category name, or shorter, has no property part,
                    // so it is skipped and the next category is tried.
                    if ((pos == 0) && (dc.Name.Length < colname.Length))
                    {
                        if ('_' == colname[dc.Name.Length])
                        {
                            cat = dc.Name;
                            prop = colname.Substring(dc.Name.Length + 1);
                            break;
                        }
                    }
                }
            }

            // If we cannot find the correct category, then this column must be a
            //  general property.
            if (String.IsNullOrEmpty(cat))
            {
                // Guess list of possible properties
                if (null == s_GenaralDwgProperties)
                {
                    s_GenaralDwgProperties = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
                    s_GenaralDwgProperties.Add("PnID", false);
                    s_GenaralDwgProperties.Add(TITLECOLUMN, false);
                    s_GenaralDwgProperties.Add("Area", false);
                    s_GenaralDwgProperties.Add("Author", false);
                    s_GenaralDwgProperties.Add("Description", false);
                }
                if (!s_GenaralDwgProperties.ContainsKey(col.Name))
                    return null;
                cat = GENERALCATEGORY;
                prop = col.Name;
                // Make sure we respond with title name as from XML definitions
                if (PnPDatabase.CompareIdentifiers(prop, TITLECOLUMN) == 0)
                    prop = XMLDWGTITLE;
            }
            else
            {
                // Check to make sure this property is not a value that is system used.
                // Simplest (although not full proof) method is through name prediction.
                if (null == s_SystemDwgColumns)
                {
                    s_SystemDwgColumns = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);

                    s_SystemDwgColumns.Add("CloudMasterId", false);
                    s_SystemDwgColumns.Add("CloudSequenceId", false);
                    s_SystemDwgColumns.Add("CloudCheckedOut", false);

                    s_SystemDwgColumns.Add("VaultFileMasterId", false);
                    s_SystemDwgColumns.Add("VaultFileId", false);
                    s_SystemDwgColumns.Add("VaultSyncId", false);
                    s_SystemDwgColumns.Add("VaultCheckedOut", false);
                    s_SystemDwgColumns.Add("VaultCloaked", false);
                }
                // Columns kept by the system are never shown as drawing properties.
                if (s_SystemDwgColumns.ContainsKey(prop))
                    return null;
            }

            DrawingProperty dp = new DrawingProperty();
            dp.Name = prop;
            dp.Category = cat;

            string temp = String.Empty;
            dp.Description = "";

            // A localized display name takes priority over the one stored on the column; the
            // property name is the last fallback.
            if (m_OwnerPlantProject.GetStringTableReader().FindLocalizedString(
                Autodesk.ProcessPower.Common.AppStringTableReader.StringTableType.DrawingProperty, cat, prop, ref temp)
                    && !String.IsNullOrEmpty(temp))
            {
                dp.DisplayName = temp;
            }

            // Maybe the display name was registered into the dictionary, if so try and get it from there
            if (null != col.Table)
            {
                if (String.IsNullOrEmpty(dp.DisplayName))
                {
                    dp.DisplayName = col.Table.GetColumnAttribute(col.Name, PnPDatabase.DisplayNameAttribute);
                }
                dp.Description = col.Table.GetColumnAttribute(col.Name, "Description");
            }

            if (String.IsNullOrEmpty(dp.DisplayName))
                dp.DisplayName = prop;

            return dp;
        }

        //Add a drawing property
        public bool AddDrawingProperty(DrawingProperty dwgprop)
        {
            try
            {
                // We do error checking in here instead of doing it in the caller.
                CheckInitialized();

                PnPDatabase db = DataLinksManager.GetPnPDatabase();

                // ensure table
                CheckProjectTable(db, DRAWINGSTABLE);
                PnPTable drTable = db.Tables[DRAWINGSTABLE];

                PnPColumn dc = null;
                // The name is already made unique, so this check is normally true. When it is not,
                // false is returned.
                string newname = MakeColumnNameFromDrawingPropertyName(dwgprop.Category, dwgprop.Name);
                if (!drTable.Columns.Contains(newname))
                {
                    dc = new PnPColumn(newname, typeof(System.String), 255);
                    drTable.Columns.Add(dc);
                    // Save off as meta data attributes
                    drTable.SetColumnAttribute(dc.Name, "DrawingCategory", dwgprop.Category);
                    drTable.SetColumnAttribute(dc.Name, "DrawingProperty", dwgprop.Name);
                    drTable.SetColumnAttribute(dc.Name, PnPDatabase.DisplayNameAttribute, dwgprop.DisplayName);
                    drTable.SetColumnAttribute(dc.Name, "Description", dwgprop.Description);

                    return true;
                }
            }
            catch (Exception)
            {
                // Just catch it, if we run into catch block it means we were 
                // not able to add the column to the table
            }

            return false;
        }

        //Update existing drawing properties
        public bool UpdateDrawingProperty(DrawingProperty dwgprop)
        {
            try
            {
                // We do error checking in here instead of doing it in the caller.
                CheckInitialized();

                PnPDatabase db = DataLinksManager.GetPnPDatabase();

                // ensure table
                CheckProjectTable(db, DRAWINGSTABLE);
                PnPTable drTable = db.Tables[DRAWINGSTABLE];

                PnPColumn dc = null;
                string colName = FindColumnNameByDrawingPropertyName(dwgprop.Category, dwgprop.Name);
                if (drTable.Columns.Contains(colName))
                {
                    // Clean up the mapping
                    if (null != m_dwgPropertyMapping)
                        m_dwgPropertyMapping.Clear();

                    dc = drTable.Columns[colName];

                    // Save off as meta data attributes
                    drTable.SetColumnAttribute(dc.Name, PnPDatabase.DisplayNameAttribute, dwgprop.DisplayName);
                    drTable.SetColumnAttribute(dc.Name, "Description", dwgprop.Description);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Just catch it, if we run into catch block it means we were 
                // not able to update the column
            }

            return false;
        }

        //Remove existing drawing properties
        public bool RemoveDrawingProperty(DrawingProperty dwgprop)
        {
            try
            {
                // We do error checking in here instead of doing it in the caller.
                CheckInitialized();

                PnPDatabase db = DataLinksManager.GetPnPDatabase();

                // ensure table
                CheckProjectTable(db, DRAWINGSTABLE);
                PnPTable drTable = db.Tables[DRAWINGSTABLE];

                string colName = FindColumnNameByDrawingPropertyName(dwgprop.Category, dwgprop.Name);
                if (drTable.Columns.Contains(colName))
                {
                    // Clean up the mapping
                    if (null != m_dwgPropertyMapping)
                        m_dwgPropertyMapping.Clear();

                    // Remove from metadata
                    drTable.Columns.Remove(colName);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Just catch it, if we run into catch block it means we were 
                // not able to remove the column from the table
            }

            return false;
        }

    }
   
}
