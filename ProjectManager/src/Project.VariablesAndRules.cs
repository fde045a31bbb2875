using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.PnPDataLinks;
using Autodesk.ProcessPower.DataConnectStandard;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PnPDataObjects;
using Autodesk.ProcessPower.ProjectManager.Migration;
using System.Collections.Specialized;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.ProjectManager.Acquisition;
using System.ComponentModel;

namespace Autodesk.ProcessPower.ProjectManager
{	
	/// <summary>
	/// Base class for projects
	/// </summary>
	public abstract partial class Project : XmlDocument
	{
		/// <summary>
		/// Writes the list of data views to the project file
		/// </summary>
		private void SaveDataViews()
		{
			try
			{
				var xmlNode = PnPProjectUtils.EnumerableObjectToXmlElement(Views, PROJECTDATAVIEWS);
				var listNode = DocumentElement.SelectSingleNode(PROJECTDATAVIEWS);
				if (listNode != null)
				{
					// When the view list serializes to nothing, the existing node is emptied of
					// children and attributes but kept in place. Failures are swallowed.
					if (xmlNode != null)
						listNode.ParentNode.ReplaceChild(ImportNode(xmlNode, true), listNode);
					else
						listNode.RemoveAll();
				}
				else if (xmlNode != null)
					DocumentElement.AppendChild(ImportNode(xmlNode, true));
			}
			catch (Exception)
			{
			}
		}

		#region TagRegistry


		/// <summary>
		/// Checks if project is initialized
		/// </summary>
		protected virtual void CheckInitialized()
		{
			if (DataLinksManager == null)
			{
				throw new Exception(LocalResources.IDS_ERR_PROJECT_NOT_INITALIZED);
			}
		}

		/// <summary>
		/// Checks if table exists.
		/// </summary>
		/// <param name="db">The database</param>
		/// <param name="tabname">The table name</param>
		protected void CheckProjectTable(PnPDatabase db, string tabname)
		{
			if (!db.Tables.Contains(tabname))
			{
				throw new Exception(LocalResources.IDS_ERR_INCOMPATIBLE_PROJECT_FORMAT);
			}
		}

		/// <summary>
		/// Creates the new tagregistry. Does nothing if it already exists.
		/// </summary>
		/// <param name="tagregistry">The tagregistry name</param>
		public void CreateTagRegistry(string tagregistry)
		{
			CheckInitialized();
			DataLinksManager manager = DataLinksManager;
			manager.CreateTagRegistry(tagregistry);
			// Commits the registry right away instead of leaving the change pending.
			manager.AcceptChanges();
		}

		/// <summary>
		/// Enlist column to tag registry
		/// </summary>
		/// <param name="tagregistry">The tag registry</param>
		/// <param name="tabname">Table name</param>
		/// <param name="colname">Column name</param>
		public void EnlistColumnInTagRegistry(string tagregistry, string tabname, string colname)
		{
			CheckInitialized();
			DataLinksManager manager = DataLinksManager;
			manager.EnlistColumnInTagRegistry(tagregistry, tabname, colname);
			// Commits the enlistment right away instead of leaving the change pending.
			manager.AcceptChanges();
		}

		/// <summary>
		/// Initialize the tag registry
		/// </summary>
		private void InitializeTagRegistry()
		{
			if (m_dataLinkManager != null)
			{
				m_dataLinkManager.TagRegistryEventOccurred += new TagRegistryEventHandler(dataLinkManager_TagRegistryEventOccurred);
			}
		}

		/// <summary>
		/// Terminate the tagregistry
		/// </summary>
		private void TerminateTagRegistry()
		{
			if (m_dataLinkManager != null)
			{
				// A new delegate instance removes the subscription because delegates compare equal
				// by target and method.
				m_dataLinkManager.TagRegistryEventOccurred -= new TagRegistryEventHandler(dataLinkManager_TagRegistryEventOccurred);
			}
		}

		/// <summary>
		/// Handle the event that is fired by DataLinkManager when tag registry changes
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="e">The TagRegistryEventArgs that contains the event data</param>
		private void dataLinkManager_TagRegistryEventOccurred(object sender, TagRegistryEventArgs e)
		{
			TagRegistryEventHandler(sender, e);
		}
		#endregion

		/// <summary>
		/// This is to test whether have the correct project elements
		/// </summary>
		/// <param name="doc">the project xml file</param>
		/// <returns>Return whether have all the project elements</returns>
		public virtual bool HasAllProjectElements(XmlDocument doc)
		{
			// Starts false, so an empty ProjectElements list reports the file as incomplete; the
			// loop stops at the first element not found anywhere in the document.
			bool bHasProjElements = false;

			foreach (string element in ProjectElements)
			{
				bHasProjElements = (doc.DocumentElement.SelectSingleNode("//" + element) != null);
				if (!bHasProjElements)
					break;
			}
			return bHasProjElements;
		}

		public bool IsValidProjectFile()
		{
			string strProjectFilename = ProjectXmlFile;
			bool bIsValidProj = false;
			XmlDocument doc = new XmlDocument();
			// Loading throws when the file is missing or is not well-formed XML; those cases are
			// not reported as false.
			doc.Load(strProjectFilename);

			string projectVersion;
			XmlNode projVersionNode = doc.DocumentElement.SelectSingleNode("ProjectVersion");
			if (projVersionNode == null)
				projectVersion = PnPProjectMigrationHelper.VERSION_0;
			else
				projectVersion = projVersionNode.InnerText;

			// An unsupported version throws instead of returning false, and it is checked before
			// the root element name, so an old project with a bad root still throws.
			if (!PnPProjectMigrationHelper.IsSupportedVersion(projectVersion))
				throw new Exception(LocalResources.IDS_ERR_UNSUPPORTED_PROJECT_VERSION);

			//so we just check the root element
			bIsValidProj = (doc.DocumentElement.Name == "Project");

			if (bIsValidProj)
				bIsValidProj = HasAllProjectElements(doc);
			return bIsValidProj;
		}

		#region Migration

		/// <summary>
		/// Migrates rules to triggers.
		/// </summary>
		/// <remarks>This method is public only for supporting migration tests.</remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public void MigrateRulesToTriggers()
		{
			//this migration is needed only when we upgrade an old project
			if (Version != PnPProjectMigrationHelper.VERSION_1) return;
			foreach (PnPRule ar in Rules)
			{
				// Exact type comparison, so rules whose type derives from PnPClassRule get no self
				// trigger.
				if (ar.GetType() == typeof(PnPClassRule) &&
					ar.GetType() != typeof(PnPPropertyAcquisitionRule))
				{
					PnPClassRule cr = (PnPClassRule)ar;
					RuleManager.AddSelfTrigger(cr);
				}
			}
		}
		#endregion

		#region ProjectVars methods

		private void RefreshProjectVariables()
		{
			if (m_dataLinkManager == null)
				return;
			PnPDatabase db = m_dataLinkManager.GetPnPDatabase();
			// With a persistent local cache the table is not re-read. The in-memory variable cache
			// is dropped either way, so the next GetProjectVariable queries the table.
			if (!db.UsingPersistentLocalCache && db.Tables.Contains(PROJECTVARIABLESTABLE))
			{
				db.Tables[PROJECTVARIABLESTABLE].RefreshCachedRows();
				db.Tables[PROJECTVARIABLESTABLE].Select();
			}
			m_projvars = null;
		}

		/// <summary>
		/// Checks if project variable exists
		/// </summary>
		/// <param name="strName">Variable name</param>
		/// <param name="strValue">Variable value output - pass string.Empty if variable does not exist</param>
		/// <returns></returns>
		public bool GetProjectVariable(string strName, out string strValue)
		{
			// The cache is built on first use and compares names ignoring case, so Unit and UNIT
			// share one entry.
			if (m_projvars == null)
			{
				m_projvars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			}

			// Names with no row are cached as null, so a repeated lookup of an absent variable
			// answers from the cache without a query. The cache is dropped by SetProjectVariable
			// and RefreshProjectVariables.
			if (m_projvars.TryGetValue(strName, out strValue))
			{
				if (strValue == null)
				{
					strValue = string.Empty;
					return false;
				}
				else
				{
					return true;
				}
			}

			PnPRow row = GetProjectVariableRow(strName);
			if (row != null)
			{
				strValue = row[PROJECTVARIABLESVALUECOLUMN].ToString();
				m_projvars[strName] = strValue;
				return true;
			}

			m_projvars[strName] = null;
			strValue = string.Empty;
			return false;
		}

		/// <summary>
		/// Sets the project variable
		/// </summary>
		/// <remarks>
		/// If the variable exists,the value of the variable will be overwritten with the new value.
		/// Otherwise, a new variable is created with the specified value.
		/// </remarks>
		/// <param name="strName">Variable name</param>
		/// <param name="strValue">Variable value</param>
		/// <returns></returns>
		public bool SetProjectVariable(string strName, string strValue)
		{
			PnPDatabase db = m_dataLinkManager.GetPnPDatabase();
			PnPRow row = GetProjectVariableRow(strName);
			PnPRowIdArray ids = new PnPRowIdArray();
			if (row != null)
			{
				row[PROJECTVARIABLESVALUECOLUMN] = strValue;
				ids.AddLast(row.RowId);
			}
			else
			{
				PnPTable table = db.Tables[PROJECTVARIABLESTABLE];
				PnPRow newrow = table.NewRow();
				newrow[PROJECTVARIABLESNAMECOLUMN] = strName;
				newrow[PROJECTVARIABLESVALUECOLUMN] = strValue;
				table.Rows.Add(newrow);
				ids.AddLast(newrow.RowId);
			}
			if (ids.Count > 0)
			{
				db.AcceptChanges(ids);
			}
			// Dropping the cache makes the next GetProjectVariable read the new value from the
			// table.
			m_projvars = null;
			return true;
		}

		/// <summary>
		/// This function will brings back a hash string:object which contains entries 
		/// matching the filter.  If no project variables match the wildcard filter, the 
		/// returned hashtable will be empty.  The format for the wildcard is the same as for the SQL LIKE
		/// pattern matching operator - '%' match zero or more characters, '_' matches
		/// any character, [] is a character class
		/// </summary>
		/// <param name="pvarwcard">Wildcard for restricting project variables.  Interpreted as per SQL LIKE pattern rules</param>
		/// <returns></returns>
		public Dictionary<string, string> GetProjectVariables(string pvarwcard)
		{
			// The column goes in as an identifier and the pattern as a literal, so the pattern
			// acts through LIKE. Example: Proj% returns every variable whose name starts with
			// Proj.
			string filter = string.Format("{0} like {1}", 
				PnPDatabase.ToSQLIdentifier(PROJECTVARIABLESNAMECOLUMN), 
				PnPDatabase.ToSQLLiteral(pvarwcard));
			return GetProjectVariablesByFilter(filter);
		}

		/// <summary>
		/// Set project variables from hash table
		/// </summary>
		/// <param name="vals"></param>
		public void SetProjectVariables(Dictionary<string, string> vals)
		{
			// Returning before CheckInitialized means a null or empty dictionary never throws,
			// even on an uninitialized project, and an empty in () list is never built.
			if (vals == null || vals.Count == 0)
			{
				return;
			}
			CheckInitialized();
			PnPDatabase db = m_dataLinkManager.GetPnPDatabase();
			CheckProjectTable(db, PROJECTVARIABLESTABLE);
			PnPTable table = db.Tables[PROJECTVARIABLESTABLE];

			StringBuilder filter = new StringBuilder(1024);
			filter.Append(string.Format("{0} in (", PROJECTVARIABLESNAMECOLUMN));
			// A comma goes before every name except the first. Keys A and B give the name column,
			// then in (, the literal for A, a comma, the literal for B, and ).
			bool bNotFirst = false;
			foreach (string name in vals.Keys)
			{
				if (bNotFirst)
					filter.Append(",");
				filter.Append(PnPDatabase.ToSQLLiteral(name));
				bNotFirst = true;
			}
			filter.Append(")");

			PnPRowIdArray ids = new PnPRowIdArray();
			PnPRow[] rows = GetProjectVariablesRows(filter.ToString());
			foreach (PnPRow row in rows)
			{
				string name = row[PROJECTVARIABLESNAMECOLUMN] as string;
				string value = null;
				if (vals.TryGetValue(name, out value))
				{
					row[PROJECTVARIABLESVALUECOLUMN] = value;
					ids.AddLast(row.RowId);
					// Matched names are removed from the caller's dictionary, so afterwards it
					// holds only names that had no row, and the loop below inserts those. If two
					// rows carry the same name, only the first returned gets the value.
					vals.Remove(name);
				}
			}
			foreach (KeyValuePair<string, string> s in vals)
			{
				PnPRow row = table.NewRow();
				row[PROJECTVARIABLESNAMECOLUMN] = s.Key;
				row[PROJECTVARIABLESVALUECOLUMN] = s.Value;
				table.Rows.Add(row);
				ids.AddLast(row.RowId);
			}
			if (ids.Count > 0)
				db.AcceptChanges(ids);
			m_projvars = null;
		}

		/// <summary>
		/// Gets the filtered project variables. 
		/// </summary>
		/// <remarks>This method is intended for internal use only. There 
		/// is/will be seperate APIs for accessing the project variables</remarks>
		/// <param name="filter">A SQL filter that references only the columns 
		/// in "projvars" table.</param>
		/// <returns>The project variables table rows. </returns>
		internal PnPRow[] GetProjectVariablesRows(string filter)
		{
			CheckInitialized();
			PnPDatabase db = m_dataLinkManager.GetPnPDatabase();
			CheckProjectTable(db, PROJECTVARIABLESTABLE);
			PnPTable table = db.Tables[PROJECTVARIABLESTABLE];
			return table.Select(filter);
		}

		internal Dictionary<string, string> GetProjectVariablesByFilter(string filter)
		{
			PnPRow[] rows = GetProjectVariablesRows(filter);
			return GetProjectVariablesFromRows(rows);
		}

		/// <summary>
		/// This function will brings back a hash string:object from a dictionary of PnPRows
		/// Any missing project vars will not be appear in the hash
		/// </summary>
		/// <param name="rows"></param>
		/// <returns></returns>
		internal Dictionary<string, string> GetProjectVariablesFromRows(PnPRow[] rows)
		{
			// Unlike the read cache this dictionary is case-sensitive. A value that is not a
			// string becomes null, a later row with the same name overwrites an earlier one, and
			// rows that cannot be read are skipped.
			Dictionary<string, string> vars = new Dictionary<string, string>();
			if (rows != null)
			{
				foreach (PnPRow row in rows)
				{
					try
					{
						string name = row[PROJECTVARIABLESNAMECOLUMN] as string;
						string value = row[PROJECTVARIABLESVALUECOLUMN] as string;
						vars[name] = value;
					}
					catch
					{
					}
				}
			}
			return vars;
		}

		internal PnPRow GetProjectVariableRow(string strName)
		{
			CheckInitialized();
			PnPDatabase db = m_dataLinkManager.GetPnPDatabase();
			CheckProjectTable(db, PROJECTVARIABLESTABLE);
			PnPTable table = db.Tables[PROJECTVARIABLESTABLE];
			PnPRow[] rows = table.Select(String.Format("{0}={1}", PnPDatabase.ToSQLIdentifier(PROJECTVARIABLESNAMECOLUMN), PnPDatabase.ToSQLLiteral(strName)));
			if (rows != null && rows.Length > 0)
			{
				// When several rows share the name, the first one returned wins.
				return rows[0];
			}
			return null;
		}
		#endregion

		/// <summary>
		/// Gets the list of classnames in the inheritance hierarchy for the specified classname.
		/// </summary>
		/// <param name="strClassName">Name of class</param>
		/// <returns></returns>
		public StringCollection GetNamesInClassHierarchy(string strClassName)
		{
			StringCollection strs = new StringCollection();
			// An empty name returns before CheckInitialized, so it does not throw on an
			// uninitialized project.
			if (String.IsNullOrEmpty(strClassName))
			{
				return strs;
			}
			CheckInitialized();
			PnPDatabase db = m_dataLinkManager.GetPnPDatabase();

			if (db.Tables.Contains(strClassName))
			{
				PnPTable table = db.Tables[strClassName];
				// Walks up through BaseTable and stops before pnpbase, compared ignoring case,
				// which is never included. Example: class C with base B whose base is pnpbase
				// gives C then B. A name with no table gives an empty collection.
				while (table != null)
				{
					if (String.Compare(table.Name, "pnpbase", true) == 0)
					{
						break;
					}
					else
					{
						strs.Add(table.Name);
						table = table.BaseTable;
					}
				}
			}
			return strs;
		}

		/// <summary>
		/// Snapshot of drawings already out of sync. Only the keys matter; the bool is a
		/// placeholder so the dictionary acts as a set.
		/// </summary>
		private Dictionary<int, bool> GetOutOfSyncDwgSet()
		{
			Dictionary<int, bool> dwgBeforeSet = new Dictionary<int, bool>();
			PnPRowIdArray idlistbefore = DataLinksManager.GetDrawingIdsOutOfSync();
			foreach (int dwgId in idlistbefore)
				dwgBeforeSet[dwgId] = false;
			return dwgBeforeSet;
		}

		/// <summary>
		/// Reports drawings out of sync now that were not in the snapshot. Example: before {3, 5}
		/// and after {3, 5, 8} give {8}. A drawing that came back in sync is not reported.
		/// </summary>
		private PnPRowIdArray GetOutOfSyncDiff(Dictionary<int, bool> dwgBeforeSet)
		{
			PnPRowIdArray idlistafter = DataLinksManager.GetDrawingIdsOutOfSync();
			PnPRowIdArray diffList = new PnPRowIdArray();
			foreach (int dwgId in idlistafter)
			{
				if (!dwgBeforeSet.ContainsKey(dwgId))
					diffList.AddLast(dwgId);
			}
			return diffList;
		}

		#region Drawing Hint
		/// <summary>
		/// All project types need to set the project type info
		/// </summary>		
		/// <param name="filename">dwg full path</param>
		/// <param name="sProjectPartType">dwg is a data manager part in process plant project </param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public virtual bool WriteHintToDictionary(Transaction ta, Database db, string dwgguid, string filename, string sProjectPartType)
		{
			bool bCommitTransaction = false;
			// Holds the negation of the current recording state, which is the argument
			// DisableUndoRecording needs to restore that state in finally. Example: recording on
			// gives false, so finally turns recording back on.
			bool bOldUndo = !db.UndoRecording;
			try
			{
				// The dictionary and hint writes below are not recorded for undo.
				db.DisableUndoRecording(true);
				DBDictionary namedDict = (DBDictionary)ta.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
				DBDictionary pnpDict;
				// did we have to add the Autodesk PNP dictionary?
				if (!namedDict.Contains("Autodesk_PNP"))
				{
					pnpDict = new DBDictionary();
					namedDict.SetAt("Autodesk_PNP", pnpDict);
					ta.AddNewlyCreatedDBObject(pnpDict, true);
					bCommitTransaction = true;
				}
				else
				{
					pnpDict = (DBDictionary)ta.GetObject(namedDict.GetAt("Autodesk_PNP"), OpenMode.ForWrite);
				}
				// make sure we have the PROJECTMGR dictionary
				string[] dictNames = new string[] { "PNP_PROJECTMGR",
												    "PNP_STYLES",
													"PNP_TAGFORMAT"};
				foreach (string s in dictNames)
				{
					if (!pnpDict.Contains(s))
					{
						DBDictionary proDict = new DBDictionary();
						pnpDict.SetAt(s, proDict);
						ta.AddNewlyCreatedDBObject(proDict, true);
						bCommitTransaction = true;
					}
				}
				//Write out dwg information
				PnPDrawingHintInfo dwgInfo = new PnPDrawingHintInfo(ta, db);
				dwgInfo.FileGuid = dwgguid;
				dwgInfo.FilePath = filename;
				dwgInfo.ProjectXML = m_strProjectXML;
				dwgInfo.PlantProjectXML = m_OwnerPlantProject.FileName;
				dwgInfo.FileType = sProjectPartType;
				dwgInfo.Version = PnPProjectUtils.DWG_VERSION_CURRENT;
				bCommitTransaction = true;
			}
			catch (Autodesk.AutoCAD.Runtime.Exception ex)
			{
				// Only AutoCAD runtime exceptions land here; any other exception leaves the method
				// after finally restores undo recording. The message is written only when a
				// document is open to show it.
				if (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.Count > 0)
					Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(ex.ToString());
				bCommitTransaction = false;
			}
			finally
			{
				db.DisableUndoRecording(bOldUndo);
			}
			// True tells the caller to commit ta; the transaction is never committed here.
			return bCommitTransaction;
		}
		#endregion
		/// <summary>
		/// Registers to the DataLinksManager events
		/// </summary>
		private void AddDLMEventHandler()
		{
			if (m_dataLinkManager != null)
			{
                m_dataLinkManager.ErrorOccurred += new ErrorOccurredEventHandler(m_dataLinkManager_ErrorOccurred);
			}
		}
		/// <summary>
		/// Unregisters from DataLinksManager events
		/// </summary>
		private void RemoveDLMEventHandler()
		{
			if (m_dataLinkManager != null)
			{
                m_dataLinkManager.ErrorOccurred -= new ErrorOccurredEventHandler(m_dataLinkManager_ErrorOccurred);
			}
		}
		/// <summary>
		/// Converts the DataLinksManager's error event into a project erros event
		/// and makes sure the project's FireErrorOccurred is called.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        void m_dataLinkManager_ErrorOccurred(object sender, ErrorOccurredEventArgs e)
		{
            ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e);
			FireErrorOccurred(args);
		}
		/// <summary>
		/// Fires an error occured event for this project. If the project is a child of a PnPProject, the
		/// error will appear on the pnpproject.
		/// </summary>
		/// <param name="args">The event args/</param>
		protected void FireErrorOccurred(ProjectErrorOccurredEventArgs args)
		{
			// Errors reach listeners only through the owner plant project; a project without one
			// drops them.
			if (OwnerPlantProject != null)
			{
				OwnerPlantProject.FireErrorOccurred(args);
			}
		}

		internal void FireDrawingBeginAdd(string dwgname)
		{
			if (OwnerPlantProject != null)
				OwnerPlantProject.FireDrawingBeginAdd(this, dwgname);
		}

		internal void FireDrawingEndAdd(string dwgname, bool bSuccess)
		{
			if (OwnerPlantProject != null)
			{
				OwnerPlantProject.FireDrawingEndAdd(this, dwgname, bSuccess);
			}
		}

		#region File Locks

		/// <summary>
		/// Creates a lock file in read-only mode
		/// </summary>
		/// <returns></returns>
		internal bool CreateLock()
		{
			string strProjFilename = LockFileName;
			if (string.IsNullOrEmpty(strProjFilename))
			{
				return false;
			}
			m_prjLock = new Autodesk.ProcessPower.Common.FileLock(strProjFilename, LockType.Read);
			if (!m_prjLock.Locked)
			{
				// A lock that was not obtained is disposed and cleared, so LockType reports None
				// rather than a failed lock.
				m_prjLock.Dispose();
				m_prjLock = null;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Destroys the lock file 
		/// </summary>
		internal void DestroyLock()
		{
			if (m_prjLock != null)
			{
				m_prjLock.DropFile();
				m_prjLock.Dispose();
				m_prjLock = null;
			}
		}
		/// <summary>
		/// Upgrades a read-only lock into a read-write lock
		/// </summary>
		/// <returns></returns>
		internal bool UpgradeLock()
		{
			// With no lock held there is nothing to change, so the call reports success.
			if (m_prjLock == null)
				return true;
			else
				return m_prjLock.UpgradeLock();
		}
		/// <summary>
		/// Downgrades a read-write lock into a read-only lock
		/// </summary>
		/// <returns></returns>
		internal bool DowngradeLock()
		{
			if (m_prjLock == null)
				return true;
			else
				return m_prjLock.DowngradeLock();
		}
		/// <summary>
		/// Gets the existing lock type for this project
		/// </summary>
		internal LockType LockType
		{
			get
			{
				if (m_prjLock == null)
				{
					return LockType.None;
				}
				else
				{
					return m_prjLock.LockType;
				}
			}
		}

		private string LockFileName
		{
			get
			{
				if (String.IsNullOrEmpty(m_strProjectXML))
				{
					return string.Empty;
				}
				else
				{
					// Example: Project.xml gives Project.xml.plck beside it. An empty project path
					// gives an empty name, and CreateLock then returns false.
					return string.Format("{0}.{1}", m_strProjectXML, "plck");
				}
			}
		}



		#endregion

		#region Spec-Driven Methods

		/// <summary>
		/// Defaults for projects that are not spec driven: no group ids, spec checking disabled,
		/// nothing cached. Subclasses override them.
		/// </summary>
		public virtual PnPRowIdArray GetGroupIds(Database dwg, bool hasItems)
		{
			return new PnPRowIdArray();
		}

		public virtual OffSpecCheckingStatus IsOnSpec(ObjectId id, DataLinksManager dlMgr)
		{
			return OffSpecCheckingStatus.Disabled;
		}

		// Returns true if this a spec driven project
		public virtual bool IsSpecDrivenProject()
		{
			return false;
		}
		public virtual void ClearCache()
		{
			// do nothing.
		}

		/// <summary>
		/// Occurs when the spec-driven/non-spec-driven designation for a Project is 
		/// changed.
		/// </summary>
		public event SpecDrivenPnIdProjectTypeChangedEventHandler SpecDrivenPnIdProjectTypeChanged;

		/// <summary>
		/// Occurs when pipe specifications for this project are modified.
		/// </summary>
		public event PipeSpecsModifiedEventHandler PipeSpecsModified;

		/// <summary>
		/// Invoked when pipe specs for this project have been modified.
		/// </summary>
		/// <param name="args">Project and modified pipe spec names.</param>
		protected virtual void RaisePipeSpecsModifiedEvent(PipeSpecsEventArgs args)
		{
			if (this.PipeSpecsModified != null)
			{
				this.PipeSpecsModified(this, args);
			}
		}

		/// <summary>
		/// Invoked when the spec-driven/non-spec-driven designation for a Project is 
		/// changed.
		/// </summary>
		/// <param name="args">Project and new value for the spec-driven toggle.</param>
		protected virtual void RaiseSpecDrivenPnIdProjectTypeChangedEvent(SpecDrivenPnIdProjectTypeEventArgs args)
		{
			if (this.SpecDrivenPnIdProjectTypeChanged != null)
			{
				this.SpecDrivenPnIdProjectTypeChanged(this, args);
			}
		}
		#endregion

		#region Triggers, Rule management
		/// <summary>
		/// Provides access to project's rule manager for Rule Manager's internal use.
		/// </summary>
		internal RuleManager RuleManager
		{
			get
			{
				// Created on first use, so even IsProcessingRules or EnableRules creates the rule
				// manager.
				if (m_ruleManager == null)
				{
					m_ruleManager = new RuleManager(this);
				}
				return m_ruleManager;
			}
		}

		public void EnableRules()
		{
			RuleManager.RuleEngine.ResumeHandlingEvents();
		}

		public void DisableRules()
		{
			RuleManager.RuleEngine.StopHandlingEvents();
		}
		/// <summary>
		/// Provides access to the acquisition manager - to be used internally 
		/// by all acquisition related operations in the project object.
		/// </summary>
		internal AcquisitionManager AcquisitionManager
		{
			get
			{
				if (this.m_acquisitionManager == null)
				{
					m_acquisitionManager = new AcquisitionManager(this);
				}
				return m_acquisitionManager;
			}
		}

		/// <summary>
		/// Event to signal property changes that may result in a recalculation of 
		/// derived properties.
		/// </summary>
		/// <remarks>All handlers of this event should be present in this project 
		/// and not in any of its subordinate projects or tools etc.</remarks>
		public static event PnPObjectPropertyEventHandler ObjectPropertyEvent
		{
			add
			{
				// The event is static: a handler added once receives the event fired by every
				// project, with that project as sender.
				s_objectPropertyEvent += value;
			}
			remove
			{
				s_objectPropertyEvent -= value;
			}
		}

		/// <summary>
		/// Latches the ObjectProperty event for the list of handlers that process this event.
		/// </summary>
		/// <param name="args"></param>
		internal void FireObjectPropertyEvent(PnPObjectPropertyEventArgs args)
		{
			s_objectPropertyEvent(this, args);
		}

		/// <summary>
		/// Gets the collection of triggers in this project.
		/// </summary>
		public PnPTriggersCollection Triggers
		{
			get { return m_triggers; }
		}
		/// <summary>
		/// Gets the collection of rules in this project.
		/// </summary>
		public PnPRulesCollection Rules
		{
			get { return m_rules; }
		}
		/// <summary>
		/// Gets whether this project is currently processing rules at this time.
		/// </summary>
		public bool IsProcessingRules
		{
			get { return RuleManager.RuleEngine.IsProcessing; }
		}

		private void RegisterCustomRule(Type ruletype)
		{
			PnPRulesCollection.EnlistRuleForSerialization(typeof(PnPPropertyAcquisitionRule));
		}

		/// <summary>
		/// Saves the rules to the project's xml data.
		/// </summary>
		private void SaveRules()
		{
			//Serializes the rules back to XML and replaces the rules node

			MemoryStream m = new MemoryStream();
			// Failures are swallowed. The rules node is replaced only as the last step, so a
			// failure while serializing leaves it untouched.
			try
			{
				RuleManager.Purge();
				m = new MemoryStream();
				Rules.ToXmlStream(m);
				m.Position = 0;
				XmlDocument xd = new XmlDocument();
				xd.Load(m);
				m.Close();
				XmlNode xn = xd.DocumentElement;

				// Unlike triggers, rules are wrapped in a fresh PROJECTRULES element that replaces
				// the old one whole.
				XmlNode rulesnode = CreateElement(PROJECTRULES);
				rulesnode.AppendChild(ImportNode(xn, true));
				XmlNode replacethis = DocumentElement.SelectSingleNode(PROJECTRULES);
				if (replacethis != null)
				{
					replacethis.ParentNode.ReplaceChild(rulesnode, replacethis);
				}
				else
				{
					DocumentElement.AppendChild(rulesnode);
				}
			}
			catch (Exception)
			{
				
			}
			finally
			{
				m.Dispose();
			}
		}

		/// <summary>
		/// Loads the rules from the project's xml data.
		/// </summary>
		private void LoadRules()
		{
			try
			{
				// If no serialized rules are found, the current rule collection is kept.
				XmlNode n = DocumentElement.SelectSingleNode("ProjectRules//ArrayOfPnPRule");
				if (n != null)
				{
					MemoryStream m = new MemoryStream();

					// The node is written in the encoding this document declares, UTF-8 by
					// default.
					XmlTextWriter xw = new XmlTextWriter(m, Encoding);
					n.WriteTo(xw);
					xw.Flush();
					m.Position = 0;
					PnPRulesCollection prc = PnPRulesCollection.FromXmlStream(m);
					xw.Close();
					m_rules = prc;
				}

				// Runs even when no rules node was found, so both managers are set up against
				// whatever collection is current.
				RuleManager.Initialize();
                AcquisitionManager.Initialize();
			}
			catch (Exception)
			{
		
			}
		}

		private void SaveTriggers()
		{
			MemoryStream m = null;
			try
			{
				m = new MemoryStream();
				Triggers.ToXmlStream(m);
				m.Position = 0;
				XmlDocument xd = new XmlDocument();
				xd.Load(m);
				m.Close();
				XmlElement xmlele = xd.DocumentElement;
				XmlNode importedNode = ImportNode(xmlele, true);

				// Check imported node type to call helper method. This is required for .NET 3.5 because XmlNodes created technically throughout the solution,
				// from a different document should not be added to this DOM because the handling of automatic mapping of namespaces is different than .NET 2.0.
				// So the best approach is to explicitly make a call to remove the special attributes added by .NET for child elements.
				if (importedNode is XmlElement)
				{
					((XmlElement)importedNode).RemoveAllAttributes();
				}

				// Insert the imported node using the standard method.
				XmlNode replaceThisNode = DocumentElement.SelectSingleNode(PROJECTTRIGGERS);
				if (replaceThisNode != null)
				{
					// The serialized root replaces the PROJECTTRIGGERS node whole, and
					// LoadTriggers finds it by that name, so the collection's root element must
					// carry that name for a save and load to round-trip.
					replaceThisNode.ParentNode.ReplaceChild(importedNode, replaceThisNode);
				}
				else
				{
					DocumentElement.AppendChild(importedNode);
				}
			}
			catch (Exception)
			{
		
			}
			finally
			{
				m.Dispose();
			}
		}

		private void LoadTriggers()
		{
			try
			{
				XmlNode n = DocumentElement.SelectSingleNode(PROJECTTRIGGERS);
				if (n != null)
				{
					MemoryStream m = new MemoryStream();
				
					XmlTextWriter xw = new XmlTextWriter(m, Encoding);
					n.WriteTo(xw);
					xw.Flush();
					m.Position = 0;
					PnPTriggersCollection prc = PnPTriggersCollection.FromXmlStream(m);
					xw.Close();
					m_triggers = prc;
					// Triggers are sorted after every load; a missing node leaves the current
					// collection and its order unchanged.
					RuleManager.SortTriggers();

				}
			}
			catch (Exception)
			{
	
			}
		}

		private System.Text.Encoding Encoding
		{
			get
			{
				// UTF-8 is used when there is no declaration or its encoding name is not
				// recognized.
				System.Text.Encoding enc = System.Text.Encoding.UTF8;
				XmlDeclaration xmld = this.FirstChild as XmlDeclaration;
				if (xmld != null)
				{
					try
					{
						enc = System.Text.Encoding.GetEncoding(xmld.Encoding);
					}
					catch
					{
					}
				}
				return enc;
			}
		}

		#endregion

		#region Acquisition Management

		public bool SetAcquisitionSource(PnPObjectProperty property, PnPProperty sourceProperty, bool? initializeOnly, PnPAcquisitionRelationship relConstraint)
		{
			return AcquisitionManager.SetAcquisitionSource(property, sourceProperty, initializeOnly, relConstraint);
		}

		public bool IsAcquisitionProperty(PnPObjectProperty property)
		{
			return AcquisitionManager.IsAcquisitionProperty(property);
		}

		public bool IsAcquisitionProperty(string className, string propertyName)
		{
			return AcquisitionManager.IsAcquisitionProperty(className, propertyName);
		}

		public bool SetAcquisitionStatus(int rowid, string propertyName, AcquisitionStatus status)
		{
			return AcquisitionManager.SetAcquisitionStatus(rowid, propertyName, status);
		}

		public AcquisitionStatus? GetAcquisitionStatus(int rowid, string propertyName)
		{
			return AcquisitionManager.GetAcquisitionStatus(rowid, propertyName);
		}

		/// <summary>
		/// For multiple properties for a single row.
		/// </summary>
		/// <param name="rowid"></param>
		/// <param name="propertyNames"></param>
		/// <returns></returns>
		public Dictionary<string, AcquisitionStatus?> GetAcquisitionStatus(int rowid, StringCollection propertyNames)
		{
			return AcquisitionManager.GetAcquisitionStatus(rowid, propertyNames);
		}

		/// <summary>
		/// Gets acquisition status directly from a data row (provided that the property from the class it came from.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public AcquisitionStatus? GetAcquisitionStatusRow(PnPRow row, string propertyName)
		{
			return AcquisitionManager.GetAcquisitionStatus(row, propertyName);
		}

		public bool SetAcquisitionIsInitializeOnly(PnPObjectProperty property, bool initializeOnly)
		{
			return AcquisitionManager.SetAcquisitionIsInitializeOnly(property, initializeOnly);
		}

		public bool? GetAcquisitionIsInitializeOnly(PnPObjectProperty property)
		{
			return AcquisitionManager.GetAcquisitionIsInitializeOnly(property);
		}

		public bool AddAcquisitionDefinition(PnPAcquisitionDefinition definition)
		{
			return AcquisitionManager.AddAcquisitionDefinition(definition);
		}

		public bool RemoveAcquisitionDefinition(PnPObjectProperty property)
		{
			return AcquisitionManager.RemoveAcquisitionDefinition(property);
		}


		public List<PnPAcquisitionDefinition> GetAcquisitionDefinitions()
		{
			return AcquisitionManager.GetAcquisitionDefinitions();
		}

		public PnPAcquisitionDefinition GetAcquisitionDefinition(PnPObjectProperty property)
		{
			return AcquisitionManager.GetAcquisitionDefinition(property);
		}

		public PnPAcquisitionDefinition GetAcquisitionDefinitionDerived(PnPObjectProperty property)
		{
			return AcquisitionManager.GetAcquisitionDefinitionDerived(property);
		}

		public bool RefreshAcquisitionValue(int rowid, string propertyName)
		{
			return AcquisitionManager.RefreshAcquisitionValue(rowid, propertyName);
		}

        public virtual bool UpdateExternalAcquisitionValues(int dwgId, StringCollection tblNames)
        {
            return AcquisitionManager.UpdateExternalAcquisitionValues(dwgId, tblNames);
        }

		#endregion
	}
}
