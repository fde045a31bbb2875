/*
 * Part of the abstract Project XmlDocument. It declares the table, column and name constants for
 * the project database, and it edits picklists. Picklist rows go into the PnPPicklists table, and
 * their value rows go into PnPPicklistValues, linked by the picklist's RowId in the PicklistId
 * column. Display names and value texts are also stored in the owner project's string table. The
 * picklist methods catch their own exceptions and report failure as -1 or false.
 * AddSymbolSelectPicklist builds on AddPicklist and also registers a class rule with a self
 * trigger.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Interop;
using ACET = Autodesk.AutoCAD.EditorInput;
using ACRX = Autodesk.AutoCAD.Runtime;
using acgi = Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;

using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager.Base;
using Autodesk.ProcessPower.ProjectManager.Errors;
using Autodesk.ProcessPower.ProjectManager.SymbolPicklists;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PnP3dConnectors;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PnPWebServicesManager;
using Autodesk.ProcessPower.PnPUserObjects;
using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.ProjectManager
{
   /// <summary>
   /// This is the virtual class that implements the functionality of the PnP project.
   /// </summary>
   public abstract partial class Project : XmlDocument
   {
      internal static string PROJECTTABLE = "PnPProject";
      private static string PROJECTNAMECOLUMN = "Project_Name";
      private static string PROJECTDESCRIPTIONCOLUMN = "Project_Description";
      private static string PROJECTNUMBERCOLUMN = "Project_Number";
      private static string PROJECTVERSIONCOLUMN = "Version";
      protected static string PROJECTSTANDARDCOLUMN = "Project_Standard";

      private static string PROJECTDATAVIEWS = "ProjectDataViews";
      private static string PROJECTTRIGGERS = "ProjectTriggers";
      private static string PROJECTRULES = "ProjectRules";

      private static string PROJECTCATEGORIESTABLE = "PnPProjectCategories";
      private static string DRAWINGCATEGORIESTABLE = "PnPDrawingCategories";

      internal static string DRAWINGSTABLE = "PnPDrawings";
      internal static string DWGGUIDPROP = "PnPDrawingGuid";
      internal static string DWGPARENTGUIDPROP = "PnPParentGuid";
      internal static string DWGENTRYTYPE = "PnPType";

      internal static string CONNECTORSTABLE = "Connectors";

      private static string XMLDWGTITLE = "DWG_Title";
      internal static string TITLECOLUMN = "Title";
      internal static string PATHCOLUMN = "Path";
      internal static string RELATIVEPATHCOLUMN = "PnPRelativePath";
      internal static string UNCCOLUMN = "PnPUnc";
      internal static string DWGNAMECOLUMN = "Dwg Name";
      internal static string ACQUISITIONCOLUMN = "AcquisitionProperties";

      private static string CATEGORYNAME = "CategoryName";
      private static string DISPLAYNAME = "DisplayName";

      protected static string GENERALCATEGORY = "General";

      protected static string PROJECTTOOLPALETTEGROUPNAME = "ToolPaletteGroupName";
      protected static string PROJECTTOOLPALETTEGROUPNAMEFORPIPING = "ToolPaletteGroupNameForPiping";

      private static string PROJECTVARIABLESTABLE = "PnPProjectVariables";
      private static string PROJECTVARIABLESNAMECOLUMN = "Name";
      private static string PROJECTVARIABLESVALUECOLUMN = "Value";

      private static string TAGFORMATSTABLE = "PnPTagFormat";
      private static string TAGFORMATSNAMECOLUMN = "Name";
      private static string TAGFORMATSVALUECOLUMN = "Value";
      private static string TAGFORMATSCLASSNAMECOLUMN = "ClassName";

      private static string TAGREGISTRYTABLE = "PnPTagRegistry";

      // project variable columns
      private static string VarVersionMajor = "VersionMajor";
      private static string VarVersionMinor = "VersionMinor";
      private static string VarVersionMajorPrevious = "VersionMajorPrevious";
      private static string VarVersionMinorPrevious = "VersionMinorPrevious";

      /// <summary>
      /// Public and static, so one value is shared by every project.
      /// </summary>
      public static int MaxCategoryNameLength = 255;

      //Smart Drawings constants -- i.e. legacy, not documented:
      protected static string sRegUserFixedProfile = "HKEY_CURRENT_USER\\" + HostApplicationServices.Current.UserRegistryProductRootKey + "\\FixedProfile\\General";

      static StringCollection s_legacyAcadObjectRESNames = new StringCollection { "allEntities", "annotation", "block", "circle", "line", "polyline" };
      static StringCollection s_legacyPnPObjectRESNames = new StringCollection { "apparentConnection", "flowDirectionConflict", "nonTerminatingLine", "orphanedAnnotation", "sizeMismatch", "specMismatch", "unresolvedOffPageArrow", "flippedReducer", "nonReducingReducer" };

      private static Dictionary<string, bool> s_systemTables = null;
      private static Dictionary<string, bool> s_GenaralDwgProperties = null;
      private static Dictionary<string, bool> s_SystemDwgColumns = null;

      /// <summary>
      /// Relative XPath tests: a ProjectName whose text isn't blank after normalize-space, a
      /// ProjectFiles element, and a DataCacheFile element under it.
      /// </summary>
      private static string[] ProjectElements = new String[] {
            "ProjectName[normalize-space(.) != \"\"]"
            , "ProjectFiles"
            , "ProjectFiles/DataCacheFile"
      };

      /* Command Constants */
      public static string DataCacheRelationshipID = "DataCacheFile";
      public static string DataCacheRelationshipType = "http://schemas.autodesk.com/opc/2006/Project/DataCache";

      private static string TAGREGISTRIES = "PnPTagRegistries";
      private static string TAGENLISTEDCOLUMNS = "PnPTagEnlistedColumns";

      private static string[] s_Synctabs = { "PnPDrawingCustomProperties", "PnPAutoGenProperties" };
      /// <summary>
      /// The picklist table names here come from PlantProject's constants, not from the
      /// PICKLISTTABLE fields declared in this class.
      /// </summary>
      private static string[] s_MetadataTables = { DRAWINGCATEGORIESTABLE, PROJECTCATEGORIESTABLE, PROJECTVARIABLESTABLE, TAGFORMATSTABLE, "FileNameFormat", PlantProject.PICKLISTTABLE, PlantProject.PICKLISTVALUESTABLE, PROJECTTABLE, "PnPAutoGenProperties", "PnPDrawingCustomProperties" };

      private static string WORKHISTORYTABLE = "PnPWorkHistory";
      private static string WH_COL_HISTORY_GUID = "HistoryGuid";
      private static string WH_COL_DWGGUID = "DwgGuid";
      private static string WH_COL_AUTHOR = "Author";
      private static string WH_COL_STARTDATE = "Startdate";
      private static string WH_COL_ENDDATE = "Enddate";
      private static string WH_COL_STATUS = "Status";
      private static string WH_COL_NOTES = "Notes";

      // picklist tables and columns
      internal static string PICKLISTTABLE = "PnPPicklists";
      internal static string PICKLISTNAMECOLUMN = "PicklistName";
      internal static string PICKLISTDISPLAYNAMECOLUMN = "DisplayName";
      internal static string PICKLISTTYPECOLUMN = "PicklistType";
      internal static string PICKLIST_ISREADONLY_COLUMN = "IsReadOnly";
      internal static string PICKLISTVALUESTABLE = "PnPPicklistValues";
      internal static string PICKLISTIDCOLUMN = "PicklistId";
      internal static string PICKLISTVALUECOLUMN = "PicklistValue";
      internal static string PICKLISTVALUEDESCRIPTIONCOLUMN = "PicklistValueDescription";

      // picklist types
      public static string PicklistRegular = "Regular";
      public static string PicklistSymbol = "SymbolSelect";
      public static string PicklistEndConnection = "EndConnections";

      /// <summary>
      /// Pairs a tag format with a base class name; both are set only through the constructor and
      /// are read-only afterwards.
      /// </summary>
      internal class CachedTagFormat
      {
         protected string m_TagFormat;
         protected string m_BaseClass;

         public CachedTagFormat(string tagFormat, string baseClass)
         {
            m_TagFormat = tagFormat;
            m_BaseClass = baseClass;
         }

         public string TagFormat
         {
            get
            {
               return m_TagFormat;
            }
         }

         public string BaseClass
         {
            get
            {
               return m_BaseClass;
            }
         }
      }

      public enum CompressAuditError
      {
         eOk = 0,
         eCannotOpenInExclusiveMode = 1,
         eCompressionFailed = 2,
         eOutstandingChanges = 3,
         eAuditFailed = 4,
      }

      #region Actions

      // lookups and style libraries
      internal int AddPicklist(string strName, string strDisplayName, string strType)
      {
         // Returns the new row's id, or -1 when the picklist already exists or the database step
         // fails.
         int nRowId = -1;

         // This lookup runs outside the try block, so an exception thrown here reaches the caller.
         PnPPicklistCollection picklists = Picklists;
         if (picklists.Contains(strName))
         {
            return nRowId;
         }

         try
         {
            CheckInitialized();

            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            CheckProjectTable(db, PICKLISTTABLE);

            PnPTable table = db.Tables[PICKLISTTABLE];

            PnPRow row = table.NewRow();
            row[PICKLISTNAMECOLUMN] = strName;
            row[PICKLISTTYPECOLUMN] = strType;
            row[PICKLISTDISPLAYNAMECOLUMN] = strDisplayName;
            // New picklists always start as editable.
            row[PICKLIST_ISREADONLY_COLUMN] = false;
            table.Rows.Add(row);

            // The id is captured before localization, so if the string-table step then throws, the
            // caller still gets the id of the row already added.
            nRowId = row.RowId;

            AppStringTableReader.StringTableType stringTableType = GetStringTableTypeForPickListName();

            // The display name is stored under the picklist name, with a null second key.
            m_OwnerPlantProject.GetStringTableReader().SetLocalizedString(stringTableType, strName, null, strDisplayName);
         } catch (Exception)
         {
         }

         return nRowId;
      }

      /// <summary>
      /// Returns false when the name is unknown, its row can't be found, or any step throws. Only
      /// database rows are deleted here; string-table entries stay.
      /// </summary>
      internal bool RemovePickList(string picklistname)
      {
         try
         {
            PnPPicklistCollection picklists = Picklists;
            if (!picklists.Contains(picklistname))
            {
               return false;
            }

            CheckInitialized();

            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            CheckProjectTable(db, PICKLISTTABLE);
            CheckProjectTable(db, PICKLISTVALUESTABLE);

            PnPTable picklistTable = db.Tables[PICKLISTTABLE];
            PnPTable picklistValuesTable = db.Tables[PICKLISTVALUESTABLE];

            PnPPicklist picklist = picklists[picklistname];
            PnPRow picklistrow = picklistTable.Rows.Find(picklist.RowId);
            if (picklistrow == null)
            {
               return false;
            }
            // The picklist row is deleted before its values. If deleting a value then throws, the
            // call returns false even though the picklist row is already marked deleted.
            picklistrow.Delete();

            // The filter is built as text, for example "PicklistId=12" for a picklist whose RowId
            // is 12.
            PnPRow[] picklistvalueRows = picklistValuesTable.Select(PICKLISTIDCOLUMN + "=" + picklist.RowId);
            foreach (PnPRow row in picklistvalueRows)
            {
               row.Delete();
            }
         } catch (Exception)
         {
            return false;
         }
         return true;
      }
      /// <summary>
      /// Returns -1 when the picklist is unknown or any step throws. The value row is linked to its
      /// picklist through that picklist's RowId.
      /// </summary>
      internal int AddPickListValue(string picklistname, string val, string desc)
      {
         int nRowId = -1;

         try
         {
            PnPPicklistCollection picklists = Picklists;
            if (!picklists.Contains(picklistname))
            {
               return nRowId;
            }
            PnPPicklist picklist = picklists[picklistname];

            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            CheckProjectTable(db, PICKLISTVALUESTABLE);
            PnPTable table = db.Tables[PICKLISTVALUESTABLE];

            PnPRow row = table.NewRow();
            row[PICKLISTVALUEDESCRIPTIONCOLUMN] = desc;
            row[PICKLISTVALUECOLUMN] = val;
            row[PICKLISTIDCOLUMN] = picklist.RowId;
            table.Rows.Add(row);
            nRowId = row.RowId;

            AppStringTableReader.StringTableType picklistValueTableType = GetStringTableTypeForPickLisValue();
            AppStringTableReader.StringTableType picklistDescTableType = GetStringTableTypeForPickListDescription();

            AppStringTableReader stringTableReader = m_OwnerPlantProject.GetStringTableReader();
            // Both string-table entries are keyed by picklist name and value: the first maps the
            // value to itself, and the second maps it to the description.
            stringTableReader.SetLocalizedString(picklistValueTableType, picklistname, val, val);
            stringTableReader.SetLocalizedString(picklistDescTableType, picklistname, val, desc);
         } catch (Exception)
         {
         }

         return nRowId;
      }

      /// <summary>
      /// Negative ids, such as the -1 that a failed add returns, are rejected before the database
      /// is touched.
      /// </summary>
      internal bool RemovePickListValue(int nRowId)
      {
         if (nRowId < 0)
         {
            return false;
         }
         try
         {
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            CheckProjectTable(db, PICKLISTVALUESTABLE);
            PnPTable table = db.Tables[PICKLISTVALUESTABLE];

            PnPRow row = table.Rows.Find(nRowId);
            if (row != null)
            {
               // Only the value row is deleted; its string-table entries are left in place.
               row.Delete();
               return true;
            }

         } catch (Exception)
         {
         }
         return false;
      }
      internal int AddSymbolSelectPicklist(string classname, string colname, string defaultStyle)
      {
         // The picklist name is derived from the class and column names and is also used as the
         // rule name.
         string strPicklist = PnPSymbolPicklistHelper.GetPicklistName(classname, colname);
         // A SymbolSelect picklist with an empty display name. If it already exists, AddPicklist
         // returns -1 and no rule is created.
         int nRowId = AddPicklist(strPicklist, String.Empty, PicklistSymbol);
         if (nRowId > -1)
         {
            // replace any existing rule of this name
            if (Rules.Contains(strPicklist))
            {
               Rules.Remove(strPicklist);
            }

            // now add our rule
            PnPClassRule rule = new PnPClassRule(strPicklist, classname);

            PnPOperator assignment = null;
            // With no default style, the switch gets a null assignment, so no graphical style is
            // assigned.
            if (!string.IsNullOrEmpty(defaultStyle))
            {
               // Assigns the default style literal to the object's Styles/GraphicalStyle property.
               assignment = new PnPAssignment(new PnPObjectProperty(PnPObjectProperty.Styles, PnPObjectProperty.GraphicalStyle), new PnPLiteral(defaultStyle));
            }

            PnPSwitch op = new PnPSwitch(new PnPTableColumn(colname), assignment);

            rule.Operator = op;

            // Exceptions from the rule or trigger steps aren't caught here, unlike in the picklist
            // methods.
            Rules.Add(rule);

            // add the trigger
            RuleManager.AddSelfTrigger(rule);
         }
         return nRowId;
      }

      #endregion
   }
}
