using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Management;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Security.Principal;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.ProjectManager
{
    public abstract partial class Project : XmlDocument
    {
        #region Project information...

        /// <summary>
        /// Title	  : AddProjectProperty
        /// Purpose   : Add a custom property to a Project metadata
        /// Arguments : cat   - Project category name
        ///             prop  - Project property name
        /// Return    : true  - Success
        ///             false - Failure
        /// </summary>
        public bool AddProjectProperty(ProjectProperty prjprop)
        {
            try
            {
                //make sure the object is initialized correctly
                CheckInitialized();

                //open a table view for the project metadata
                PnPDatabase db = DataLinksManager.GetPnPDatabase();

                //check if the project information table exists
                CheckProjectTable(db, PROJECTTABLE);
                PnPTable tb = db.Tables[PROJECTTABLE];

                //construct a new column for the project property
                PnPColumn col = null;
                string colname = MakeColumnNameFromProjectPropertyName(prjprop.Category, prjprop.Name);
                // When a column with this name already exists, nothing is added and the method
                // returns false. Because MakeColumnNameFromProjectPropertyName returns a free name
                // whenever the table exists, this branch is normally taken.
                if (!tb.Columns.Contains(colname))
                {
                    // Every custom project property is stored as a string column of the maximum
                    // string length, whatever its intended type.
                    col = new PnPColumn(colname, typeof(string), PnPDatabase.MaxStringValueLength);
                    
                    //add a new column to the table
                    tb.Columns.Add(col);

                    //set the attributes
                    tb.SetColumnAttribute(col.Name, "ProjectCategory", prjprop.Category); //NOXLATE
                    tb.SetColumnAttribute(col.Name, "ProjectProperty", prjprop.Name); //NOXLATE
                    tb.SetColumnAttribute(col.Name, PnPDatabase.DisplayNameAttribute, prjprop.DisplayName);
                    tb.SetColumnAttribute(col.Name, "Description", prjprop.Description); //NOXLATE

                    return true;
                }
            }
            catch (Exception ex)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }
            return false;
        }

        /// <summary>
        /// Title	  : GetProjectPropertyMetadata
        /// Purpose   : get a list of property metadata objects of specified category.
        /// Arguments : catname - Project category name
        /// Return    : list of ProjectProperty objects
        /// </summary>
        public List<ProjectProperty> GetProjectPropertyMetadata(string catname)
        {
            //ensure initialize properly
            CheckInitialized();

            //open a table view for the project metadata
            PnPDatabase db = DataLinksManager.GetPnPDatabase();

            //check if the project information table exists
            CheckProjectTable(db, PROJECTTABLE);
            PnPTable tb = db.Tables[PROJECTTABLE];

            //enumerate the table columns
            List<ProjectProperty> propsList = new List<ProjectProperty>();
            foreach (PnPColumn clu in tb.Columns)
            {
                ProjectProperty prop = TableColumnToProjectProperty(clu);
                if (String.Compare(prop.Category, catname, true) == 0)
                {
                    //add the property to the list
                    propsList.Add(prop);
                }
            }
            return propsList;
        }

        /// <summary>
        /// Title	  : GetProjectPropertyMetadata
        /// Purpose   : get a specific property meta data object
        /// Arguments : catname - Project category name
        ///             prop  - Project property name
        /// Return    : an ProjectProperty object if found or null if cannot find the specified property 
        /// </summary>
        public ProjectProperty GetProjectPropertyMetadata(string catname, string propname)
        {
            List<ProjectProperty> propsList = GetProjectPropertyMetadata(catname);
            foreach (ProjectProperty prop in propsList)
            {
                if (string.Compare(propname, prop.Name, true) == 0)
                {
                    return prop;
                }
            }

            return null;
        }
        /// <summary>
        /// Title	  : GetProjectPropertyValue
        /// Purpose   : Get value for a project property.
        /// Arguments : prop  -   Project property object
        /// Return    : property value string - if the property value can be found properly
        ///           : string.Empty - otherwise
        /// </summary>
        public string GetProjectPropertyValue(ProjectProperty prop)
        {
            //ensure initialize properly
            CheckInitialized();

            //open a table view for the project metadata
            PnPRow projectrow = ProjectRow;
            if (projectrow == null)
            {
                return string.Empty;
            }

            string colName = FindColumnNameByProjectPropertyName(prop.Category, prop.Name);
            try
            {
                // A DBNull cell and any read failure both come back as an empty string, so callers
                // cannot tell a blank value from a missing property.
                if (!projectrow.IsNull(colName))
                    return projectrow[colName].ToString();
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Title	  : SetProjectPropertyValue
        /// Purpose   : set the value string of a category property
        /// Arguments : prop    -  ProjectProperty object
        ///             value   -  value to be set
        /// Return    : true    -  Successfully
        ///             false   -  Error occurs when get the database handle or writing a new value.
        /// </summary>
        public bool SetProjectPropertyValue(ProjectProperty prop, string value)
        {
            //cache the project name
            if (string.Compare(prop.Category, GENERALCATEGORY, true) == 0 &&
                string.Compare(prop.Name, PROJECTNAMECOLUMN, true) == 0)
            {
                m_projName = value;
            }

            //cache the project description
            if (string.Compare(prop.Category, GENERALCATEGORY, true) == 0 &&
                string.Compare(prop.Name, PROJECTDESCRIPTIONCOLUMN, true) == 0)
            {
                m_projDescription = value;

                //sync with the OwnerPlantProject object
                if (OwnerPlantProject != null)
                {
                    OwnerPlantProject.Description = value;
                }
            }

            return SetProjectPropertyValueV1(prop, value);
        }
        public bool SetProjectPropertyValue(string sCategoryName, string sPropertyName, string sPropertyValue)
        {
            ProjectProperty prop = new ProjectProperty(sCategoryName, sPropertyName);
            return SetProjectPropertyValue(prop, sPropertyValue);
        }
        protected virtual bool SetProjectPropertyValueV1(ProjectProperty prop, string value)
        {
            //ensure initialize properly
            CheckInitialized();

            //open a table view for the project metadata
            PnPRow projectrow = ProjectRow;
            if (projectrow == null)
            {
                return false;
            }

            string colName = FindColumnNameByProjectPropertyName(prop.Category, prop.Name);
            try
            {
                object oldval = projectrow[colName];
                // A null value clears the cell to DBNull; an empty string is stored as an empty
                // string. The cell is written only when the value actually differs, so an
                // unchanged value does not mark the row as modified.
                if (value == null)
                {
                    if (!Convert.IsDBNull(oldval))
                        projectrow[colName] = DBNull.Value;
                }
                else
                {
                    // This is an ordinal, case-sensitive comparison, so a change in letter case
                    // alone is still written.
                    if (String.Compare(value, Convert.ToString(oldval)) != 0)
                        projectrow[colName] = value;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Title	  : ProjectPropertyNameToTableName
        /// Purpose   : mangle project category,property name to "category_prop" format.
        /// This function is the inverse of <see ref="TableColumnToProjectProperty"/>
        /// </summary>
        private string ProjectPropertyNameToTableName(string cat, string prop)
        {

            //Always mangle category/prop name
            bool bgeneral = (string.Compare(GENERALCATEGORY, cat, true) == 0);
            string tablename;

            if (bgeneral)
            {
                tablename = prop;
            }
            else
            {
                tablename = cat + "_" + prop; //NOXLATE
            }
            return tablename;
        }

        /// <summary>
        /// Builds a column name for a new project property that is unique in the project table.
        /// When the database or table is missing, the plain mangled name is returned unchanged.
        /// </summary>
        private string MakeColumnNameFromProjectPropertyName(string cat, string prop)
        {
            //Always mangle category/prop name
            string colname = ProjectPropertyNameToTableName(cat, prop);
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            if ((db != null) &&
                (db.Tables.Contains(PROJECTTABLE)))
            {
                PnPTable tb = db.Tables[PROJECTTABLE];
                // Column names are cut to the database limit before the uniqueness check, so two
                // long names that share a prefix can end up sharing a base name. The counter below
                // then tells them apart.
                if (colname.Length > PnPDatabase.MaxColumnNameLength)
                    colname = colname.Substring(0, PnPDatabase.MaxColumnNameLength);
                int uniquifier = 1;
                // A colliding name gets a counter appended until it is free. For example,
                // "Site_Area" already taken becomes "Site_Area1". The name is first cut back so
                // that name plus counter stays within MaxColumnNameLength.
                while (tb.Columns.Contains(colname))
                {
                    if ((colname.Length + uniquifier.ToString().Length) > PnPDatabase.MaxColumnNameLength)
                        colname = colname.Substring(0, PnPDatabase.MaxColumnNameLength - uniquifier.ToString().Length);
                    colname = colname + uniquifier;
                    uniquifier++;
                }
            }
            return colname;
        }

        private string FindColumnNameByProjectPropertyName(string cat, string prop)
        {
            //search the table for a column name
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            if ((db != null) &&
                (db.Tables.Contains(PROJECTTABLE)))
            {
                PnPTable tb = db.Tables[PROJECTTABLE];

                //Let's look for this property / category in the attributes
                foreach(PnPColumn col in tb.Columns)
                {
                    // Columns created by AddProjectProperty carry the category and property names
                    // as attributes. This lookup matches on those, case-insensitively, rather than
                    // on the column name, because the column name may have been truncated or given
                    // a counter.
                    string catAtt = tb.GetColumnAttribute(col.Name, "ProjectCategory"); //NOXLATE
                    string propAtt = tb.GetColumnAttribute(col.Name, "ProjectProperty"); //NOXLATE
                    if ((String.Compare(cat, catAtt, true) == 0) &&
                        (String.Compare(prop, propAtt, true) == 0))
                    {
                        return col.Name;
                    }
                }
            }

            //Otherwise create a normalized property name
            bool bgeneral = (string.Compare(GENERALCATEGORY, cat, true) == 0);
            string tablename;

            if (bgeneral)
                tablename = prop;
            else
                tablename = cat + "_" + prop; //NOXLATE

            return tablename;
        }
        private ProjectProperty TableColumnToProjectProperty(PnPColumn col)
        {
            //try to find its catgory and property name from the table column attribute
            string cat = string.Empty;
            string propName = string.Empty;
            // A column detached from any table carries no attributes and falls straight through to
            // name parsing.
            if (col.Table != null)
            {

                //load cat and prop names from the attribute
                cat = col.Table.GetColumnAttribute(col.Name, "ProjectCategory"); //NOXLATE
                propName = col.Table.GetColumnAttribute(col.Name, "ProjectProperty"); //NOXLATE

            }
            if (string.IsNullOrEmpty(cat) && string.IsNullOrEmpty(propName))
            {
                //in case there is no such info, parse the column name to retrieve these
                //info from its name
                string tablename = col.Name;
                List<ProjectCategory> cats = GetProjectCategoryMetadata();
                foreach (ProjectCategory c in cats)
                {
                    cat = string.Empty;
                    propName = string.Empty;

                    //check if table name starts with "{category name}_"
                    int foundIndex = tablename.IndexOf(c.Name, System.StringComparison.InvariantCultureIgnoreCase);
                    // Only taken when the column carries no category/property attributes, so the
                    // name is split instead. For example, a column "Site_Area" with a category
                    // "Site" gives category "Site" and property "Area". The first category that
                    // matches wins, so the order of GetProjectCategoryMetadata decides between
                    // overlapping category names.
                    if (foundIndex == 0 && (c.Name.Length < tablename.Length) && (tablename[c.Name.Length] == '_'))
                    {
                        // Found entire part of the matching category name, skip one '_'
                        cat = c.Name;
                        propName = tablename.Substring(c.Name.Length + 1);
                        break;
                    }
                }

                //if not found, must be a general category
                if (string.IsNullOrEmpty(cat))
                {
                    // A column that matches no category's "{name}_" prefix is read as a General
                    // property whose name is the whole column name. This is the inverse of the
                    // General case in ProjectPropertyNameToTableName, which adds no prefix.
                    cat = GENERALCATEGORY;
                    propName = tablename;
                }
            }
            //create a project property
            ProjectProperty prop = new ProjectProperty();
            prop.Name = propName;
            prop.Category = cat;
            prop.Description = string.Empty;
            
            //try to localize display name from the language string table
            string strDisplayName = string.Empty;
            // A localized name from the string table takes priority. After that comes the column's
            // display-name attribute, and finally the bare property name, so DisplayName is never
            // left empty.
            if (m_OwnerPlantProject.GetStringTableReader().
                    FindLocalizedString(AppStringTableReader.StringTableType.ePropertyDisplayNames, propName, ref strDisplayName))
            {
                if(!String.IsNullOrEmpty(strDisplayName))
                {
                    prop.DisplayName = strDisplayName;
                }
            }

            //load the metadata from the attribute
            if (col.Table != null)
            {
                if(string.IsNullOrEmpty(prop.DisplayName))
                    prop.DisplayName = col.Table.GetColumnAttribute(col.Name, PnPDatabase.DisplayNameAttribute);
                prop.Description = col.Table.GetColumnAttribute(col.Name, "Description"); //NOXLATE
            }
            if(string.IsNullOrEmpty(prop.DisplayName))
                prop.DisplayName = propName;

            return prop;
        }

        #endregion

        #region Drawing...

        /// <summary>
        /// Check if the drawing property category exists
        /// </summary>
        /// <returns>true if the drawing propert category exists</returns>
        public bool    HasDrawingPropertyCategories
        {
            get
            {
                List<DrawingCategory> l = GetDrawingCategoryMetadata();
                return l != null && l.Count > 0;
            }
        }

        /// <summary>
        /// Title	  : GetDrawingPropertyMetadata
        /// Purpose   : get a specific drawing property object
        /// Arguments : catname - Drawing category name
        ///             prop  - Drawing property name
        /// Return    : DrawingProperty instance / null if not found
        /// </summary>
        public DrawingProperty GetDrawingPropertyMetadata(string catname, string propname)
        {
            List<DrawingProperty> propsList = GetDrawingPropertyMetadata(catname);
            foreach (DrawingProperty prop in propsList)
            {
                if (string.Compare(propname, prop.Name, true) == 0)
                {
                    return prop;
                }
            }
            return null;
        }

        /// <summary>
        /// Title     : GetDrawingCategoryMetadata
        /// Purpose   : get a list of drawing property category objects
        /// Arguments : none
        /// Return    : list of DrawingCategory objects
        /// </summary>
        public List<DrawingCategory> GetDrawingCategoryMetadata()
        {
            List<DrawingCategory> categories = new List<DrawingCategory>();

            //open a table view for the project metadata
            PnPDatabase db = this.CacheDatabase;

            //check that the drawing categories table exists
            CheckProjectTable(db, DRAWINGCATEGORIESTABLE);
            // Every row of the categories table is read. The display name from the table is used
            // only when the string table has no localized name for the category.
            PnPTable tb = db.Tables[DRAWINGCATEGORIESTABLE];

             // Select all rows - workaround until clients support SELECT = 'ALL'
            PnPRow[]  rows = tb.Select();
            foreach(PnPRow row in rows)
            {
                // Look for localized drawing category name - if not found use name given in project file
                string category = (string)row[CATEGORYNAME];
                string strDisplayName = string.Empty;
                this.m_OwnerPlantProject.GetStringTableReader().
                    FindLocalizedString(AppStringTableReader.StringTableType.eDrawingCategories, category, ref strDisplayName);
                 DrawingCategory cat = new DrawingCategory(category,
                    (string.IsNullOrEmpty(strDisplayName) == true) ? (string)row[DISPLAYNAME] : strDisplayName);
                categories.Add(cat);
            }

            return categories;
        }

        /// <summary>
        /// Title	  : DrawingCategoryExists
        /// Purpose   : Check if the drawing category exists
        /// Arguments : Name   - Drawing category name
        /// Return    : True if the cat exists, false otherwise
        /// </summary>
        public bool DrawingCategoryExists(string catname)
        {
            var cats = GetDrawingCategoryMetadata();
            
            foreach (DrawingCategory cat in cats)
            {
                if (String.Compare(cat.Name, catname, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Title	  : AddDrawingCategory
        /// Purpose   : Add a custom catetory to a drawing metadata
        /// Arguments : cat  - Drawing category object
        /// Return    : true  - Success
        ///           : false - Failure
        public bool AddDrawingCategory(DrawingCategory cat)
        {
            try
            {
                // CacheDatabase is used here, while the drawing property methods use the
                // DataLinksManager database.
                PnPDatabase db = CacheDatabase;
                if (db != null)
                {
                    PnPTable tb = db.Tables[DRAWINGCATEGORIESTABLE];

                    //Add new rows
                    PnPRow row = tb.NewRow();
                    row[CATEGORYNAME] = cat.Name;
                    row[DISPLAYNAME] = cat.DisplayName;
                    tb.Rows.Add(row);

                }
                return true;
            }
            catch (Exception)
            {
                // Some Cat exists already
            }
            return false;
        }

        /// <summary>
        /// Title	  : RemoveDrawingCategory
        /// Purpose   : Remove a custom category from a drawing metadata
        /// Arguments : cat  - Drawing category object(must not be the built-in General category)
        /// Return    : true  - Success
        ///           : false - Failure
        /// </summary>
        public bool RemoveDrawingCategory(DrawingCategory cat)
        {
            try
            {
                //make sure the object is initialized correctly
                CheckInitialized();

                //open a table view for the project metadata
                PnPDatabase db = CacheDatabase;

                //check if the drawing categories table exists
                CheckProjectTable(db, DRAWINGCATEGORIESTABLE);

                //remove all the drawing properties given a drawing category name
                List<DrawingProperty> propsList = GetDrawingPropertyMetadata(cat.Name);
                foreach (DrawingProperty prop in propsList)
                {
                    RemoveDrawingProperty(prop);
                }

                //remove all the drawing categories with a given cat name
                PnPTable tb = db.Tables[DRAWINGCATEGORIESTABLE];
                // The category name goes through ToSQLLiteral and the column through
                // ToSQLIdentifier, so quotes in a name do not break the filter expression.
                PnPRow[] rows = tb.Select(string.Format("{0}={1}", 
                                            PnPDatabase.ToSQLIdentifier(CATEGORYNAME), 
                                            PnPDatabase.ToSQLLiteral(cat.Name)));
                foreach (PnPRow row in rows)
                {
                    row.Delete();
                }

                return true;
            }
            catch (Exception ex)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }
            return false;
        }

        /// <summary>
        /// Title     : IsDrawingPropertyExist
        /// Purpose   : check if the drawing property exists
        /// Arguments : none
        /// Return    : return true if exists, false otherwise
        /// </summary>
        public bool IsDrawingPropertyExist(DrawingProperty prop)
        {
            DrawingProperty dwgprop = GetDrawingPropertyMetadata(prop.Category, prop.Name);
            return (dwgprop != null);
        }

        /// <summary>
        /// Title	  : GetDrawingPropertyMetadata
        /// Purpose   : get a list of property metadata objects of specified category.
        /// Arguments : catname - Drawing category name
        /// Return    : list of DrawingProperty objects
        /// </summary>
        public List<DrawingProperty> GetDrawingPropertyMetadata(string catname)
        {
            CheckInitialized();
            //open a table view for the project metadata
            List<DrawingProperty> propsList = new List<DrawingProperty>();

            //open a table view for the project metadata
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            //check if the project information table exists
            CheckProjectTable(db, DRAWINGSTABLE);
            PnPTable tb = db.Tables[DRAWINGSTABLE];
            //enumerate the table columns
            foreach (PnPColumn clu in tb.Columns)
            {
                DrawingProperty prop = TableColumnToDrawingProperty(clu);
                // A null result is skipped, and matching by category is case-insensitive.
                if ((prop != null) && (String.Compare(prop.Category, catname, true) == 0))
                {
                    //add the property to the list
                    propsList.Add(prop);
                }
            }
            return propsList;
        }

        /// <summary>
        /// Title	  : GetDrawingProperties
        /// Purpose   : get properties in a list of KeyValuePair object for a drawing according to a category name.
        /// Arguments : sName             - Drawing name
        ///             sCategoryName     - Drawing Category name
        /// Return    : the list of KeyValuePair object for the given drawing property
        /// </summary>
        public List<KeyValuePair<string, string>> GetDrawingProperties(string sDrawing, string sCategoryName)
        {
            List<KeyValuePair<string, string>> retValue = new List<KeyValuePair<string, string>>();
            try
            {
                //make sure the object is initialized correctly
                CheckInitialized();

                //first make up the drawing xml file path+name
                String dwgguid = string.Empty;

                //check if sDrawing is already a guid string
                if (IsGuid(sDrawing))
                {
                    //direct assign
                    dwgguid = sDrawing;
                }
                else
                {
                    //get the pnp drawing file first
                    PnPProjectDrawing pdwg = GetDwgFile(sDrawing);
                    if (pdwg == null)
                    {
                        return retValue;
                    }
                    dwgguid = pdwg.Guid;
                }

                DataLinksManager mgr = DataLinksManager;

                //find the associated dwg id
                int dwgid = mgr.GetDrawingId(dwgguid);

                //open a table view for the project metadata
                PnPDatabase db = mgr.GetPnPDatabase();

                //check if the drawing information table exists
                CheckProjectTable(db, DRAWINGSTABLE);
                PnPTable tb = db.Tables[DRAWINGSTABLE];

                // The drawings table is keyed by drawing id. A drawing with no stored properties
                // has no row and yields an empty list.
                PnPRow row = tb.Rows.Find(dwgid);
                if (row == null)
                    return retValue;

                //enumerate the table columns
                foreach (PnPColumn clu in tb.Columns)
                {
                    DrawingProperty prop = TableColumnToDrawingProperty(clu);
                    if ((prop != null) && (String.Compare(prop.Category, sCategoryName, true) == 0))
                    {
                        try
                        {
                            // Get property value from row indexed Pnp table
                            string sValue = (row.IsNull(clu.Name) == true) ? string.Empty : Convert.ToString(row[clu.Name]);
                            KeyValuePair<string, string> entry = new KeyValuePair<string, string>(prop.Name, sValue);
                            //add the property to the list    
                            retValue.Add(entry);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }
            return retValue;
        }

        /// <summary>
        /// Title	  : GetDrawingPropertyValue
        /// Purpose   : retrieve the property value from a drawing file
        /// Arguments : sDrawing    - The drawing file name
        ///             sCategoryName  - Category name
        ///             sPropertyName  - Property name to read
        ///             sPropertyValue - containing the property value which can be empty
        /// Return    : true         - Success
        ///             false        - Failure
        /// </summary>
        public bool GetDrawingPropertyValue(string sDrawing, string sCategoryName, string sPropertyName, out string sPropertyValue)
        {
            sPropertyValue = string.Empty;
            try
            {
                //make sure the object is initialized correctly
                CheckInitialized();

                //get the pnp drawing file first
                PnPProjectDrawing pdwg = GetDwgFile(sDrawing);
                if (pdwg == null)
                {
                    return false;
                }

                return GetDrawingPropertyValue(pdwg, sCategoryName, sPropertyName, out sPropertyValue);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Title	  : GetDrawingPropertyValue
        /// Purpose   : retrieve the property value from a drawing file
        /// Arguments : pdwg          - The PnpProjectDrawing object
        ///             sCategoryName - Category name
        ///             sPropertyName - Property name to read
        ///             sPropertyValue - containing the property value which can be empty
        /// Return    : true         - Success
        ///             false        - Failure
        /// </summary>
        public bool GetDrawingPropertyValue(PnPProjectDrawing pdwg, string sCategoryName, string sPropertyName, out string sPropertyValue)
        {
            sPropertyValue = string.Empty;
            try
            {
                //make sure the object is initialized correctly
                CheckInitialized();

                //find the associated dwg id
                DataLinksManager mgr = DataLinksManager;
                int dwgid = mgr.GetDrawingId(pdwg.Guid);

                //check if the drawing information table exists
                PnPDatabase db = mgr.GetPnPDatabase();
                CheckProjectTable(db, DRAWINGSTABLE);
                PnPTable tb = db.Tables[DRAWINGSTABLE];

                //verify if the property exists
                string colName = FindColumnNameByDrawingPropertyName(sCategoryName, sPropertyName);
                // A property with no matching column reports false and leaves the value empty, the
                // same as a drawing with no row.
                if (!tb.Columns.Contains(colName)) return false;

                //retrieve the value
                StringCollection keyvalues = new StringCollection();
                keyvalues.Add(colName);
                // The lookup passes only the requested column in the key-value list, so just that
                // column is fetched for the drawing's row.
                PnPRow row = tb.Rows.Find(dwgid, keyvalues);
                if (row == null)
                    return false;
                sPropertyValue = row.IsNull(colName) ? string.Empty : (string)row[colName];
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Title	  : SetDrawingProperties
        /// Purpose   : set the value string of multiple category properties of a drawing
        /// Arguments : sDrawing   - The drawing file name
        ///             sCategory  - The category name of the properties to be updated
        /// Return    : None
        /// </summary>
        public void SetDrawingProperties(string sDwgFileName, string sCategory, List<KeyValuePair<string, string>> properties)
        {
            // Each pair is written separately, and the individual results are discarded, so one
            // failure does not stop the remaining properties.
            foreach (KeyValuePair<string, string> e in properties)
            {
                SetDrawingPropertyValue(sDwgFileName, sCategory, e.Key, e.Value);
            }
        }

        /// <summary>
        /// Title	:   SetDrawingPropertyValue
        /// Purpose :   set the value string of a drawing for the specified category property
        /// Arguments : sDrawing         - The drawing file name
        ///             sCategoryName    - Category name
        ///             sPropertyName    - ProjectProperty object
        ///             sPropertyValue   - value to be set
        /// Return    : true      - Successfully
        ///             false     - Error occurs when get the database handle or writing a new value.
        /// </summary>
        public bool SetDrawingPropertyValue(string sDrawing, string sCategoryName, string sPropertyName, string sPropertyValue)
        {
            // First get the dwg file based on name and open the 
            // file and set properties
            PnPProjectDrawing pdwg = GetDwgFile(sDrawing);
            if (pdwg == null)
            {
                return false;
            }

            DataLinksManager mgr = DataLinksManager;

            //find the associated dwg id
            int dwgid = mgr.GetDrawingId(pdwg.Guid);

            //if drawing info is not in the drawing table then add the property
            StringCollection cols = new StringCollection();
            StringCollection vals = new StringCollection();
            // The column name comes from FindColumnNameByDrawingPropertyName and is not checked
            // here. DataLinksManager.SetDrawingProperties adds or updates the value for the
            // drawing id, and the method returns true whenever the drawing was found.
            string col = FindColumnNameByDrawingPropertyName(sCategoryName, sPropertyName);
            cols.Add(col);
            vals.Add(sPropertyValue);
            mgr.SetDrawingProperties(dwgid, cols, vals);
            return true;
        }

        //The drawing property must already exist in the drawing table
        public bool AcceptDrawingProperties(string sDrawing)
        {
            // First get the dwg file based on name and open the 
            // file and set properties
            PnPProjectDrawing pdwg = GetDwgFile(sDrawing);
            if (pdwg == null)
            {
                return false;
            }
            DataLinksManager mgr = DataLinksManager;

            //find the associated dwg id
            int dwgid = mgr.GetDrawingId(pdwg.Guid);
            // Ids of zero or below are treated as drawings that are not known to the data links
            // manager.
            if (dwgid <= 0)
            {
                return false;
            }

            return AcceptDrawingProperties(dwgid);
        }
        public bool AcceptDrawingProperties(int dwgid)
        {
            if (dwgid <= 0)
            {
                return false;
            }

            //The DataLinksManager is only lightly connected to the Table. For DWG that
            //don't have property changes, they are not in the Table, and therefore accessing
            //an non-existant property generates an exception. The AcceptProperties method
            //only applies to the connected rows of the Table, and it is the DWGs that already
            //contain some properties, are in the Table, and are also in the transaction
            //where properties are changed.
            DataLinksManager mgr = DataLinksManager;
            PnPDatabase localdb = mgr.GetPnPDatabase();
            // Only this drawing's row is accepted. Pending changes on other drawings stay
            // unaccepted.
            PnPRowIdArray ids = new PnPRowIdArray();
            ids.AddLast(dwgid);
            localdb.AcceptChanges(ids, true);
            return true;
        }

        #endregion

        /// <summary>
        /// Title	  : GetCategoryNames
        /// Purpose   : Get a list of names of categories for specified category tye
        /// Arguments : type            -   CategoryType
        /// Return    : a StringCollection containing category names
        /// </summary>
        public List<string> GetCategoryNames(Autodesk.ProcessPower.ProjectManager.CategoryType type)
        {
            List<string> strcoll = new List<string>();

            try
            {
                switch (type)
                {
                    case Autodesk.ProcessPower.ProjectManager.CategoryType.eProject:
                        {
                            List<ProjectCategory> catlist = GetProjectCategoryMetadata();
                            if (catlist != null)
                            {
                                foreach (ProjectCategory cat in catlist)
                                {
                                    strcoll.Add(cat.Name);
                                }
                            }
                            break;
                        }
                    case Autodesk.ProcessPower.ProjectManager.CategoryType.eDrawing:
                        {
                            List<DrawingCategory> catlist = GetDrawingCategoryMetadata();
                            if (catlist != null)
                            {
                                foreach (DrawingCategory cat in catlist)
                                {
                                    strcoll.Add(cat.Name);
                                }
                            }
                            break;
                        }
                    case Autodesk.ProcessPower.ProjectManager.CategoryType.ePickList:
                        {
                            PnPPicklistCollection plcoll = Picklists;
                            foreach (PnPPicklist pl in plcoll)
                            {
                                strcoll.Add(pl.Name);
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }

            return strcoll;
        }

        /// <summary>
        /// Title	  : GetCategoryDetails
        /// Purpose   : Get KeyValuePair of properties within the specified category
        /// Arguments : type            -   Category type
        ///             strCategoryName -   Category name
        /// Return    : a KeyValuePair instance containing the property name-value pairs in the category
        /// </summary>
        public List<KeyValuePair<string, string>> GetCategoryDetails(
                                                        Autodesk.ProcessPower.ProjectManager.CategoryType type,
                                                        string sCategoryName
                                                        )
        {
            List<KeyValuePair<string, string>> strcoll = new List<KeyValuePair<string, string>>();

            try
            {
                switch (type)
                {
                    case Autodesk.ProcessPower.ProjectManager.CategoryType.eProject:
                        {
                            List<ProjectProperty> proplist = GetProjectPropertyMetadata(sCategoryName);
                            if (proplist != null)
                            {
                                foreach (ProjectProperty prop in proplist)
                                {
                                    // GetProjectPropertyValue already returns an empty string
                                    // instead of null; the check only guards against overrides.
                                    string strvalue = GetProjectPropertyValue(prop);
                                    if (strvalue == null)
                                        strvalue = string.Empty;
                                    KeyValuePair<string, string> entry = new KeyValuePair<string, string>(prop.Name, strvalue);
                                    strcoll.Add(entry);
                                }
                            }
                            break;
                        }
                    case Autodesk.ProcessPower.ProjectManager.CategoryType.eDrawing:
                        {
                            List<DrawingProperty> proplist = GetDrawingPropertyMetadata(sCategoryName);
                            if (proplist != null)
                            {
                                foreach (DrawingProperty prop in proplist)
                                {
                                    // For drawing categories the pair holds the property's
                                    // description, not a value, because no drawing is given here.
                                    KeyValuePair<string, string> entry = new KeyValuePair<string, string>(prop.Name, prop.Description);
                                    strcoll.Add(entry);
                                }
                            }
                            break;
                        }
                    case Autodesk.ProcessPower.ProjectManager.CategoryType.ePickList:
                        {
                            if (Picklists.Contains(sCategoryName))
                            {
                                PnPPicklist pl = Picklists[sCategoryName];
                                foreach (PnPPicklistItem item in pl)
                                {
                                    // For pick lists the key is the item value and the value is
                                    // the item description.
                                    KeyValuePair<string, string> entry = new KeyValuePair<string, string>(item.Value, item.Description);
                                    strcoll.Add(entry);
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }
            return strcoll;
        }

        /// <summary>
        /// Title	  : AddCategory
        /// Purpose   : Add a custom category
        /// Arguments : type             -   Category type
        ///             sCategoryName    -   Category name
        ///             bReplaceExisting -   whether overwriting the existing category with the same name
        /// Return    : true if successfully added, false otherwise
        /// </summary>
        public bool AddCategory(Autodesk.ProcessPower.ProjectManager.CategoryType type,
                                        string sCategoryName, bool bReplaceExisting)
        {
            try
            {
                // When replacing, the old category is removed first. For project and drawing
                // categories this also removes their properties, so existing values are lost.
                if (IsCategoryExists(type, sCategoryName))
                {
                    // Cannot add this category - either we are allowed to replace existing, or we have to fail this operation
                    if (bReplaceExisting == false) return false;

                    // A failed removal aborts before anything is added, so the old category stays
                    // in place.
                    if (RemoveCategory(type, sCategoryName) == false) return false;
                }

                switch (type)
                {
                    case Autodesk.ProcessPower.ProjectManager.CategoryType.eProject:
                        {
                            ProjectCategory cat = new ProjectCategory(sCategoryName, string.Empty);
                            return AddProjectCategory(cat);
                        }
                    case Autodesk.ProcessPower.ProjectManager.CategoryType.eDrawing:
                        {
                            DrawingCategory cat = new DrawingCategory(sCategoryName, string.Empty);
                            return AddDrawingCategory(cat);
                        }
                    case Autodesk.ProcessPower.ProjectManager.CategoryType.ePickList:
                        {
                            bool bRet = false;
                            try
                            {
                                Picklists.Add(sCategoryName, string.Empty);
                                bRet = true;
                            }
                            catch
                            {
                            }
                            return bRet;
                        }
                }
            }
            catch (Exception ex)
            {
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                FireErrorOccurred(args);
            }

            return false;
        }

        /// <summary>
        /// Title	  : RemoveCategory
        /// Purpose   : Remove the specified category
        /// Arguments : type            -   Category type to be removed
        ///             sName           -   Category name
        /// Return    : true if successfully removed, false otherwise
        /// </summary>
        public bool RemoveCategory(Autodesk.ProcessPower.ProjectManager.CategoryType type, string sName)
        {
            switch (type)
            {
                case Autodesk.ProcessPower.ProjectManager.CategoryType.eProject:
                    {
                        ProjectCategory cat = new ProjectCategory(sName, string.Empty);
                        return RemoveProjectCategory(cat);
                    }
                case Autodesk.ProcessPower.ProjectManager.CategoryType.eDrawing:
                    {
                        DrawingCategory cat = new DrawingCategory(sName, string.Empty);
                        return RemoveDrawingCategory(cat);
                    }
                case Autodesk.ProcessPower.ProjectManager.CategoryType.ePickList:
                    {
                        return Picklists.Remove(sName);
                    }
            }

            return false;
        }

        /// <summary>
        /// Title	  : AddProperty
        /// Purpose   : Add a property of specified category
        /// Arguments : type             -   Category type
        ///             sCategoryName    -   Category name which the property will be added to
        ///             sPropName        -   property name to be added
        ///             sValue           -   property value under the category
        ///             bReplaceExisting -   whether overwriting the existing with the same property name
        ///                                  in the same category
        /// Return    : true if the custom property is added successfully, false otherwise
        /// </summary>
        public bool AddProperty(Autodesk.ProcessPower.ProjectManager.CategoryType type, string sCategoryName,
                        string sPropName, string sValue, bool bReplaceExisting)
        {
            // Replacing removes the existing property along with its stored values before the new
            // one is created.
            if (IsPropertyExists(type, sCategoryName, sPropName))
            {
                if (bReplaceExisting == false) return false; // cannt add
                if (RemoveProperty(type, sCategoryName, sPropName) == false) return false;// cannot add
            }

            switch (type)
            {
                case Autodesk.ProcessPower.ProjectManager.CategoryType.eProject:
                    {
                        ProjectProperty prop = new ProjectProperty(sCategoryName, sPropName);
                        // The value is written only after the column has been added.
                        // Short-circuiting means a failed add leaves the value unset.
                        return (AddProjectProperty(prop) && SetProjectPropertyValue(prop, sValue));
                    }
                case Autodesk.ProcessPower.ProjectManager.CategoryType.eDrawing:
                    {
                        DrawingProperty prop = new DrawingProperty(sCategoryName, sPropName, string.Empty, sValue);
                        return AddDrawingProperty(prop);
                    }
                case Autodesk.ProcessPower.ProjectManager.CategoryType.ePickList:
                    {
                        bool bRet = false;
                        try
                        {
                            // This throws, and so returns false, when no pick list of that name
                            // exists or when the add is rejected.
                            Picklists[sCategoryName].Add(sPropName, sValue);
                            bRet = true;
                        }
                        catch
                        {
                        }
                        return bRet;
                    }
            }

            return false;
        }

        /// <summary>
        /// Title	  : RemoveProperty
        /// Purpose   : Remove the specified property which has already existed under the specified category
        /// Arguments : type                    -   Category type
        ///             sCategoryName           -   Category name
        ///             sPropName               -   property name to be removed
        /// </summary>
        public bool RemoveProperty(Autodesk.ProcessPower.ProjectManager.CategoryType type, string sCategoryName, string sPropName)
        {
            switch (type)
            {
                case Autodesk.ProcessPower.ProjectManager.CategoryType.eProject:
                    {
                        ProjectProperty prop = new ProjectProperty(sCategoryName, sPropName);
                        return RemoveProjectProperty(prop);
                    }
                case Autodesk.ProcessPower.ProjectManager.CategoryType.eDrawing:
                    {
                        DrawingProperty prop = new DrawingProperty(sCategoryName, sPropName);
                        return RemoveDrawingProperty(prop);
                    }
                case Autodesk.ProcessPower.ProjectManager.CategoryType.ePickList:
                    {
                        bool bRet = false;
                        // A missing pick list returns false instead of throwing.
                        if (Picklists.Contains(sCategoryName))
                        {
                            bRet = Picklists[sCategoryName].Remove(sPropName);
                        }
                        return bRet;
                    }
            }

            return false;
        }

        #region Report...

        /// <summary>
        /// A virtual method allowing derived project class to check if XmlDocument contains a report section
        /// </summary>
        public virtual bool ContainsReportSection()
        {
            return false;
        }

        /// <summary>
        /// Title	  : GetReportNames
        /// Purpose   : retrieve report query list
        /// Arguments : a list of ProjectReport objects
        /// Return    : a StringCollection containing names
        /// </summary>
        public StringCollection GetReportNames()
        {
            //re-validate the xml state first
            assertLatestXmlState();

            //return the value
            StringCollection names = new StringCollection();
            if (Isloaded())
            {
                XmlNode root = SelectSingleNode("/Project/ReportQueryFiles"); //NOXLATE
                if ((root != null) && (root.HasChildNodes))
                {
                    XmlNodeList children = root.ChildNodes;
                    foreach (XmlNode child in children)
                    {
                        XmlAttributeCollection collection = child.Attributes;
                        // Every child of ReportQueryFiles is expected to carry a "name" attribute.
                        // A child without one causes a null access here.
                        names.Add(collection.GetNamedItem("name").Value); //NOXLATE
                    }
                }
            }
            return names;
        }
        /// <summary>
        /// Title	  : GetReportFileName
        /// Purpose   : get report file name
        /// Arguments : name -  name of report query
        /// Return    : file name of report query file or NULL if the specified report can't be found
        /// </summary>
        public string GetReportFileName(string name)
        {
            XmlNode reportNode = FindReport(name);
            if (reportNode != null)
            {
                XmlAttributeCollection collection = reportNode.Attributes;
                // Only the file part of the stored path is returned; any directory is dropped.
                return Path.GetFileName(collection.GetNamedItem("fileName").Value); //NOXLATE
            }
            return null;
        }
        /// <summary>
        /// Title	  : GetReportResolvedPathName
        /// Purpose   : get report path-name
        /// Arguments : name -  name of report query
        /// Return    : full path and file name of report query file or NULL if the specified report can't be found
        /// </summary>
        public string GetReportResolvedPathName(string name)
        {
            XmlNode reportNode = FindReport(name);
            if (reportNode != null)
            {
                // The report path is first resolved against the project file's directory. When
                // that file does not exist, it is resolved again against the AutoCAD install
                // directory, and that second result is returned even if it does not exist either.
                string prjdir = Path.GetDirectoryName(m_strProjectXML);
                string fileName = FileHelper.ResolveFileName(prjdir, reportNode);

                // PathName must be valid, else fallback 
                if (!File.Exists(fileName))
                {
                    var app = (Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                    string serverDir = app.Path;
                    fileName = FileHelper.ResolveFileName(serverDir, reportNode);
                }
                return fileName;
            }
            return null;
        }
        /// <summary>
        /// Title	  : GetReportRelativePathName
        /// Purpose   : get report relative path-name
        /// Arguments : name - name of the report query
        /// Return    : a string containing relative path and file name of report query file
        ///           : or NULL if the specified report is not found
        /// </summary>
        public string GetReportRelativePathName(string name)
        {
            XmlNode reportNode = FindReport(name);
            if (reportNode != null)
            {
                XmlAttributeCollection collection = reportNode.Attributes;
                XmlAttribute attr = (XmlAttribute)collection.GetNamedItem("relativeFileName"); //NOXLATE
                if (attr != null)
                {
                    return attr.Value.Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// Title	  : IsReportSystem
        /// Purpose   : check if the specified report is a system report which can not be deleted
        /// Arguments : name -  name of report query
        /// Return    :  true - if the report is a system report
        ///           :  false- can be deleted or the report is not found
        /// </summary>
        public bool IsReportSystem(string name)
        {
            //assumed to be non-system report
            bool bsys = false;
            XmlNode reportNode = FindReport(name);
            if (reportNode != null)
            {
                XmlAttributeCollection collection = reportNode.Attributes;
                // A report counts as a system report only when isSystem is "true", compared
                // case-insensitively.
                if (String.Compare("true", collection.GetNamedItem("isSystem").Value, true) == 0) //NOXLATE
                {
                    bsys = true;
                }
            }
            return bsys;
        }

        /// <summary>
        /// Title	  : AddReport
        /// Purpose   : add a report to the project metadata file
        /// Arguments : name - name of the report
        ///             pathName      - full path name of the report XML file which will be stored somewhere in
        ///                   the host machine and then read by the user machine.
        ///             bSystem       - flag indicating whether it is a system report (a predefined report
        ///                                     and will be supplied by the project manager).
        /// Return    : true - success; false - report with the same name exist or other failure
        /// </summary>
        public bool AddReport(string name, string pathName, bool bSystem)
        {
            if (!Isloaded())
            {
                return false;
            }

            XmlNode reportNode = FindReport(name);
            // Report names are unique, compared case-insensitively through FindReport, so a
            // duplicate name is refused.
            if (reportNode != null)
            {
                // reportnode already exists
                return false;
            }

            XmlNode root = SelectSingleNode("/Project/ReportQueryFiles"); //NOXLATE
            // The ReportQueryFiles section must already exist; it is not created here.
            if (root == null)
            {
                return false;
            }

            reportNode = CreateElement("ReportFile"); //NOXLATE
            XmlAttribute attr = CreateAttribute("name"); //NOXLATE
            attr.Value = name;
            reportNode.Attributes.Append(attr);

            //set absolute or relative path
            string prjdir = Path.GetDirectoryName(m_strProjectXML);
            // SetPathInXmlnode writes the file path attribute or attributes relative to the
            // project file directory before isSystem is appended.
            FileHelper.SetPathInXmlnode(this, prjdir, ref reportNode, pathName);

            attr = CreateAttribute("isSystem"); //NOXLATE
            attr.Value = bSystem ? "true" : "false"; //NOXLATE
            reportNode.Attributes.Append(attr);

            root.AppendChild(reportNode);
            return true;
        }

        /// <summary>
        /// Title	  : EraseReport
        /// Purpose   : Remove a report from the project metadata file. It only removes the report from the project
        ///           : metadata table. The corresponding report can be still on the hard drive
        /// Arguments : name -  name of the report
        /// Return    : true - success; false - report with the name can't be found
        /// </summary>
        public bool EraseReport(string name)
        {
            XmlNode reportNode = FindReport(name);
            if (reportNode != null)
            {
                // Only the XML entry is removed; the report file stays on disk.
                reportNode.ParentNode.RemoveChild(reportNode);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Title	  : FindReport
        /// Purpose   : find a report from the project metadata
        /// Arguments : name - name of the report to find
        /// Return    : XmlNode  - if the report with the name can be found
        ///                        otherwise, NULL is returned
        /// </summary>
        public XmlNode FindReport(string name)
        {
            //re-validate the xml state first
            assertLatestXmlState();

            //return the value
            if (Isloaded())
            {
                XmlNode root = SelectSingleNode("/Project/ReportQueryFiles"); //NOXLATE
                if ((root != null) && (root.HasChildNodes))
                {
                    XmlNodeList children = root.ChildNodes;
                    foreach (XmlNode child in children)
                    {
                        XmlAttributeCollection collection = child.Attributes;
                        if (String.Compare(name, collection.GetNamedItem("name").Value, true) == 0) //NOXLATE
                        {
                            return child;
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region Data Views
        public List<ProjectDataView> Views
        {
            get
            {
                if (this.m_dataviews == null)
                {
                    this.m_dataviews = new List<ProjectDataView>();
                }
                return this.m_dataviews;
            }
            set
            {
                // Assigning null clears the existing list in place instead of storing null, so the
                // getter never returns null.
                if (value == null)
                {
                    if (this.m_dataviews == null)
                    {
                        this.m_dataviews = new List<ProjectDataView>();
                    }
                    this.m_dataviews.Clear();
                }
                else
                {
                    this.m_dataviews = value;
                }
            }
        }

        private void LoadDataViews()
        {
            try
            {
                // Views are cleared first, so a project without a data-view section, or one that
                // fails to parse, ends up with an empty list and not stale entries.
                this.Views.Clear();

                // The pattern match both checks that the node exists and that it is an element;
                // any other node type leaves the list empty.
                if (!(DocumentElement.SelectSingleNode(PROJECTDATAVIEWS) is XmlElement e))
                {
                    return;
                }

                this.Views = PnPProjectUtils.XmlNodeToEnumerableObject<List<ProjectDataView>>(e);
            }
            catch (System.Exception) {}
        }
        #endregion
    }
}
