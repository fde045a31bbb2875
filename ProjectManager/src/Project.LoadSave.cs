using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Xml;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PlottingServices;

using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.ProjectManager.Migration;
using Autodesk.ProcessPower.ProjectManager.Objects;

#if ACET_22_0_ONLY
using Autodesk.AutoCAD.GraphicsSystem;
#else
using Autodesk.AutoCAD.GraphicsInterface;
#endif

namespace Autodesk.ProcessPower.ProjectManager
{
	/// <summary>
	/// This is the Project class.
	/// </summary>
	public abstract partial class Project : XmlDocument
	{
        #region Symbol and Style Caching related
        /// <summary>
        /// Enables caching for dwg files properties
        /// Caching is disbaled by default
        /// </summary>
        public void enableDWGPropertyCache()
        {
			m_dwgPropertyMapping = new Dictionary<string, string>();
		}

        /// <summary>
        /// Disables caching for dwg files properties
        ///  Caching is disbaled by default
        /// </summary>
        public void disableDWGPropertyCache()
        {
            if (m_dwgPropertyMapping != null)
            {
                m_dwgPropertyMapping.Clear();
            }
			m_dwgPropertyMapping = null;
        }

        #endregion
        #region Xml Tag Behavior

        public string Version
        {
			get
			{
				XmlNode verNode = DocumentElement.SelectSingleNode("ProjectVersion");

				if (verNode == null)
				{
					verNode = CreateElement("ProjectVersion");
					verNode.InnerText = PnPProjectMigrationHelper.VERSION_0;
					DocumentElement.AppendChild(verNode);
				}

				return verNode.InnerText;
			}
        }

        /// <summary>
        /// Sets the project's version
        /// </summary>
        /// <param name="ver">The verion to which to set the project.</param>
        public void SetVersion(string ver)
        {
			XmlNode verNode = DocumentElement.SelectSingleNode("ProjectVersion");

			if (verNode == null)
			{
				verNode = CreateElement("ProjectVersion");
				DocumentElement.AppendChild(verNode);
			}

			verNode.InnerText = ver;

			try
			{
				// Mirror the project data model's version value in an
				// extension column in the cached metadata's project row.
				var prop = new ProjectProperty(GENERALCATEGORY, PROJECTVERSIONCOLUMN);
				SetProjectPropertyValue(prop, ver);
			}
			catch
			{
            }
        }

        public string VersionMinor
        {
			get
			{
				XmlNode verNode = DocumentElement.SelectSingleNode("ProjectVersionMinor");

				if (verNode == null)
				{
					verNode = CreateElement("ProjectVersionMinor");
					verNode.InnerText = PnPProjectMigrationHelper.MINOR_VERSION_CURRENT;
					DocumentElement.AppendChild(verNode);
				}

				return verNode.InnerText;
			}
        }

        public void SetVersionMinor(string ver)
        {
			XmlNode verNode = DocumentElement.SelectSingleNode("ProjectVersionMinor");

			if (verNode == null)
			{
				verNode = CreateElement("ProjectVersionMinor");
				DocumentElement.AppendChild(verNode);
			}

			verNode.InnerText = ver;
        }

        public virtual string ProjectStandardAsString
        {
            get
            {
                return string.Empty;
            }
        }

        #endregion

        public bool ReadOnly
        {
            get
            {
				return m_bReadOnly;
			}
        }

        public bool SchemaOrPssReadOnly
        {
            get
            {
				return m_bSchemaOrPssReadOnly;
			}
        }

        #region Database Access

        internal bool VerifyPersistentCacheVersion(string filename, string version, string username, string password)
        {
			if (m_dataLinkManager != null)
				return true;

			m_strProjectXML = filename;
			base.Load(m_strProjectXML);

			string dcf = DataCacheFile;
			if (string.IsNullOrEmpty(dcf))
				return true;

			string ext = Path.GetExtension(dcf);
			if (string.Compare(ext, ".dcfx", true) == 0)
				return true;

			return VerifyPersistentCacheVersionDcf(dcf, username, password, version);
		}

		private void InitializeDataLinksManager()
		{
			if (m_dataLinkManager == null)
			{
				string dcf = DataCacheFile;
				if (string.IsNullOrEmpty(dcf))
					return;

				DataLinksManager dlm = null;
				string username = null;
				string password = null;
                if (OwnerPlantProject != null)
                {
                    dlm = OwnerPlantProject.DataLinksManagers[dcf];
                    username = OwnerPlantProject.Username;
                    password = OwnerPlantProject.Password;
                }

				if (dlm == null)
				{
					string ext = Path.GetExtension(dcf);
					if (string.Compare(ext, ".dcfx", true) == 0)
					{
						dlm = GetDataLinksManagerFromDcfx(dcf);
					}
					else
					{
						// The lock needs to be there before we to the actual implementation as we
						// are opening a DLM which may cause a repair which would trigger the OnRepair
						// event that the datamodel migrator is handling if the lock was not there.
						bool lockResult = CreateLock();
						if (!lockResult)
						{
							throw new DLException(DLStatus.DL_NON_EXCLUSIVE_ACCESS);
						}
						try
                        {
						    dlm = DataLinksManager.GetManager(dcf, username, password);
						    CacheProjectVariables(dlm);
						}
						catch
						{
							DestroyLock();
							throw;
						}
					}
				}

                if (OwnerPlantProject != null)
                {
                    OwnerPlantProject.DataLinksManagers.Add(dcf, dlm);
                }

				m_dataLinkManager = dlm;

				// Refresh Project Tables
				RefreshProjectTables();
				InitializeTagRegistry();

				AddDLMEventHandler();
			}
		}

		private bool VerifyPersistentCacheVersionDcf(string dcf, string userId, string password, string version)
		{
			return true;
		}

		private void CacheProjectVariables(DataLinksManager dlm)
		{
			if (dlm == null)
				return;

			PnPDatabase cacheDb = dlm.GetPnPDatabase();

			if (cacheDb.DBEngine.IsLocalDatabase == false)
			{
				if (cacheDb.Tables.Contains(PROJECTVARIABLESTABLE))
					cacheDb.Tables[PROJECTVARIABLESTABLE].Select();
			}
		}

		private void RefreshProjectTables()
		{
			if (m_dataLinkManager == null)
				return;

            PnPDatabase cacheDb = m_dataLinkManager.GetPnPDatabase();

			if (cacheDb.Tables.Contains(PROJECTCATEGORIESTABLE))
			{
				cacheDb.Tables[PROJECTCATEGORIESTABLE].RefreshCachedRows();
				cacheDb.Tables[PROJECTCATEGORIESTABLE].Select();
			}
			if (cacheDb.Tables.Contains(DRAWINGCATEGORIESTABLE))
			{
				cacheDb.Tables[DRAWINGCATEGORIESTABLE].RefreshCachedRows();
				cacheDb.Tables[DRAWINGCATEGORIESTABLE].Select();
			}

			
			if (cacheDb.Tables.Contains(PROJECTTABLE))
			{
				cacheDb.Tables[PROJECTTABLE].RefreshCachedRows();
				cacheDb.Tables[PROJECTTABLE].Select();
			}
			if (cacheDb.Tables.Contains(DRAWINGSTABLE))
			{
				cacheDb.Tables[DRAWINGSTABLE].RefreshCachedRows();
				cacheDb.Tables[DRAWINGSTABLE].Select();
			}
			

			if (cacheDb.Tables.Contains(PICKLISTTABLE))
			{
				cacheDb.Tables[PICKLISTTABLE].RefreshCachedRows();
				cacheDb.Tables[PICKLISTTABLE].Select();
			}

			if (cacheDb.Tables.Contains(PICKLISTVALUESTABLE))
			{
				cacheDb.Tables[PICKLISTVALUESTABLE].RefreshCachedRows();
				cacheDb.Tables[PICKLISTVALUESTABLE].Select();
			}

			RefreshProjectVariables();

			if (cacheDb.Tables.Contains(TAGFORMATSTABLE))
			{
				cacheDb.Tables[TAGFORMATSTABLE].RefreshCachedRows();
				cacheDb.Tables[TAGFORMATSTABLE].Select();
			}

			
			ClearTagFormatCache();

			LoadProjectNameFromCache(); 
			LoadProjectDescriptionFromCache();
		}

		//--
		// Public Access
		//

		public DataLinksManager DataLinksManager
		{
			get
			{
				InitializeDataLinksManager();
				return m_dataLinkManager;
			}
		}

		private void CloseDataLinksManager()
		{
			if (m_dataLinkManager != null)
			{
				RemoveDLMEventHandler();

				bool found = false;
                if (OwnerPlantProject != null)
                {
                    found = OwnerPlantProject.DataLinksManagers.Remove(DataCacheFile);
                }
				if (found == false)
				{
					m_dataLinkManager.Close();
					m_dataLinkManager.Dispose();
				}

				m_dataLinkManager = null;
			}
			DestroyLock();
		}

		private PnPDatabase CacheDatabase
		{
			get
			{
				if (DataLinksManager == null)
					return null;

				return DataLinksManager.GetPnPDatabase();
			}
		}

		internal int ProjectRowId
		{
			get
			{
				if (m_prjId > 0)
					return m_prjId;

				try
				{
					DataLinksManager dlm = DataLinksManager;
					if (dlm == null)
						return -1;

					PnPDatabase cacheDb = dlm.GetPnPDatabase();

					m_prjId = -1;
					if (cacheDb.Tables.Contains(PROJECTTABLE))
					{
						PnPTable pTable = cacheDb.Tables[PROJECTTABLE];
						PnPRow[] rows = pTable.Select();
						if (rows.Length > 0)
						{
							m_prjId = rows[0].RowId;
						}
					}
				}
				catch (Exception)
				{
				}

				return m_prjId;
			}
		}

		internal PnPRow ProjectRow
		{
			get
			{
				if (ProjectRowId <= 0)
					return null;

				PnPDatabase cacheDb = CacheDatabase;
				if (cacheDb == null)
					return null;

				if (cacheDb.Tables.Contains(PROJECTTABLE))
				{
					PnPTable pTable = cacheDb.Tables[PROJECTTABLE];

					return pTable.Rows.Find(m_prjId);
				}

				return null;
			}
		}

		#endregion

		#region Drawing Symbols

		public Database SymbolAndStyleDwg
		{
			get
			{
				LoadSymbolAndStyleDwg();
				return m_SymbolAndStyleDwg;
			}
			set
			{
				if (m_SymbolAndStyleDwg != null)
				{
					m_SymbolAndStyleDwg.Dispose();
				}
				m_SymbolAndStyleDwg = value;
				try
				{
					if (m_SymbolAndStyleDwg != null)
					{
						m_CurrentDwgTime = PnPProjectUtils.GetFileLastWriteTimeUtc(m_SymbolAndStyleDwg.Filename);
					}
					else
					{
						m_CurrentDwgTime = DateTime.MinValue;
					}
				}
				catch (Exception)
				{
					m_CurrentDwgTime = DateTime.MinValue;
				}	
			}
		}

        private void LoadSymbolAndStyleDwg()
        {
            try
            {
				string symbolAndStyleCacheFile = m_SymbolAndStyleDwg != null ? m_SymbolAndStyleDwg.Filename : SymbolAndStyleCacheFile;

				if (string.IsNullOrEmpty(symbolAndStyleCacheFile))
					return;


				DateTime dwgTime = m_bSuppressTimestampChecks && m_CurrentDwgTime != DateTime.MinValue ? m_CurrentDwgTime : PnPProjectUtils.GetFileLastWriteTimeUtc(symbolAndStyleCacheFile);

				if (m_SymbolAndStyleDwg != null && m_CurrentDwgTime != dwgTime)
				{
					SymbolAndStyleDwg = null;
				}

				if (m_SymbolAndStyleDwg == null)
				{
					m_SymbolAndStyleDwg = new Database(false/*buildDefaultDrawing*/, true/*noDocument*/);

					string ext;
					try
					{
						ext = Path.GetExtension(symbolAndStyleCacheFile);
					}
					catch
					{
						ext = string.Empty;
					}

					if (string.Equals(ext, ".dxf", StringComparison.InvariantCultureIgnoreCase))
					{
						m_SymbolAndStyleDwg.DxfIn(symbolAndStyleCacheFile, null);
					}
					else
					{
						m_SymbolAndStyleDwg.ReadDwgFile(symbolAndStyleCacheFile, FileShare.ReadWrite, false, null);
					}

					m_SymbolAndStyleDwg.CloseInput(true);

					//Now store the last write time that we saw for this
					//file so that we will reload it if it changes.

					//File.GetLastWriteTimeUtc returns a DateTime set to the value of the last write/save
					//that was made to this file "expressed as Coordinated Universal Time (UTC)".
					//We want to work with UTC because we want to get a consistent behaviour
					//independent of the Daylight Saving times.
					//We are not using DateTime.Now because another user may have modified the file
					//from a different timezone.
					m_CurrentDwgTime = dwgTime;
				}
            }
            catch (Exception)
            {
                // A drawing that could not be read is not kept.
                SymbolAndStyleDwg = null;
            }
        }	
		#endregion

        #region Manage Project Xml File

        // Public Access
        //

        /// <summary>
        /// Get a reference to the xml document for the project.
        /// </summary>
	    public XmlDocument ProjectXmlDocument
		{
			get
			{
				assertLatestXmlState();
				return this;
			}
		}

        //--
        // Method Access
        //

        /// <summary>
        /// Gets or sets the Project Path(File) on Disk?
        /// </summary>
		public string ProjectXmlFile
		{
			get
			{
				return m_strProjectXML;
			}
			set
			{
				m_strProjectXML = value;
			}
		}

        public DateTime PrjXmlLoadTimeStamp
        {
            get
			{
				return m_timeStamp;
			}
        }
        #endregion

		#region ErrorStatus Methods

        /// <summary>
        /// Sets Default values to project
        /// </summary>
        /// <returns>True if any default value was applied</returns>
		private bool setDefaultValues()
		{
			bool bMigrated = false;
			string fullSpecPath = RegUtils.GetLocalMachineVerticalEnvPath();
			string myDocPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (string.IsNullOrEmpty(ProjectDwgDirectory))
			{
				ProjectDwgDirectory = myDocPath;
				bMigrated = true;
			}
			if (string.IsNullOrEmpty(ReportQueriesDirectory))
			{
				ReportQueriesDirectory = fullSpecPath;
				bMigrated = true;
			}
            if (String.IsNullOrEmpty(SymbolsDirectory))
            {
				SymbolsDirectory = fullSpecPath;
				bMigrated = true;
			}
            return bMigrated;
		}

		#endregion

		#region XML Persistency

		public bool Load(string name, bool bFullLoad)
		{
			m_strProjectXML = name;
			return LoadContent(bFullLoad);
		}

        public bool Load(string name)
		{
			return Load(name, true);
		}

        /// <summary>
        /// Reload project from disk IF it has been updated since last load
        /// </summary>
        /// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public bool Reload()
		{
			bool bRet = true;
			DateTime t = PnPProjectUtils.GetFileLastWriteTimeUtc(m_strProjectXML);
			if (t != m_timeStamp)
			{
				try
				{
					bRet = LoadContent(true);
				}
				catch
				{
					bRet = false;
				}
			}

			return bRet;
		}

        public bool InitializeNewContent(string name)
		{
			m_strProjectXML = name;
			return LoadContent(false);
		}

        /// <summary>
        /// Initialize project from previously created one
        /// </summary>
        /// <param name="dlm"></param>
        virtual public void InitializeWithDataLinksManager(DataLinksManager dlm)
        {
			if (m_dataLinkManager != null)
				throw new Exception("DLM must be not initialized");

			m_dataLinkManager = dlm;

			RefreshProjectTables();
			InitializeTagRegistry();

			AddDLMEventHandler();
		}

        protected virtual bool LoadContent(bool bFullload)
        {
			int tm0 = 0, tm1 = 0, tm2 = 0, tm3 = 0, tm4 = 0, tm5 = 0;

			tm0 = Environment.TickCount;
            ClearProjectSupportFilesCache();	// Ensure new project opened gets a clean slate (ie. no cached ifsascii files)

			m_bLoaded = false;

			if (string.IsNullOrEmpty(m_strProjectXML))
			{
				// Load has been called without setting the project file name
				return false;
			}

            CommonFileArea.Area.CurrentFile = m_strProjectXML;

            try
			{
				// Load doc and validate
				if (!File.Exists(m_strProjectXML))
				{
					throw new FileNotFoundException(System.String.Format(LocalResources.IDS_ERR_PROJECT_NOT_EXISTS, m_strProjectXML));
				}
			}
			catch (Exception)
			{
				m_strProjectXML = null;
				return false;
			}

			bool suppressTimestampChecks = m_bSuppressTimestampChecks;

			try
			{
				m_bSuppressTimestampChecks = true; //Set this to true to prevent the dwg time check because the file has not been loaded yet
				base.Load(m_strProjectXML);
				m_timeStamp = PnPProjectUtils.GetFileLastWriteTimeUtc(m_strProjectXML);

				#region read project version
				if (!PnPProjectMigrationHelper.IsSupportedVersion(Version))
				{
					throw new Exception(LocalResources.IDS_ERR_UNSUPPORTED_PROJECT_VERSION);
				}
				#endregion

				m_ctx = new CustomContext((NameTable)NameTable);
				m_ctx.AddNamespace("s", "Autodesk.ProcessPower");

				tm1 = Environment.TickCount;

				setDefaultValues();

				tm2 = Environment.TickCount;
        
				if (bFullload)
				{
					ReloadPicklists();
					InitializeDataLinksManager();
				}

				tm3 = Environment.TickCount;

				m_bLoaded = true;
				
				if(ImportExportMaps == null)
					ImportExportMaps = new PnPImportExportMapCollection(this);

				if (bFullload)
				{
                    MigrateAutogenProperties();
                    LoadRules();
					LoadTriggers();
					LoadDataViews();
                    ImportExportMaps.Refresh();
				}

				tm4 = Environment.TickCount;
			
					
				m_bReadOnly = true;
				m_bSchemaOrPssReadOnly = true;

				// if the file is not there or is readonly, we are data-read-only
				bool sspReadOnly = true;
				try
				{
					using(FileStream fs = new FileStream(m_strProjectXML, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
					{
						m_bReadOnly = false;
					}
				}
				catch
				{
				}

				if (string.IsNullOrEmpty(SymbolAndStyleCacheFile) == false && File.Exists(SymbolAndStyleCacheFile))
				{
					try
					{
						using(FileStream fs = new FileStream(SymbolAndStyleCacheFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
						{
							sspReadOnly = false;
						}
					}
					catch
					{
					}

					bool bOpenInTheEditor = false;

					// also check if the file is open in the editor
					FileInfo fi = new FileInfo(SymbolAndStyleCacheFile);
					foreach (Document doc in Application.DocumentManager)
					{
						if (string.Equals(doc.Name, SymbolAndStyleCacheFile, StringComparison.OrdinalIgnoreCase))
						{
							bOpenInTheEditor = true;
							break;
						}
					}

					if (bOpenInTheEditor && fi.IsReadOnly == false)
						sspReadOnly = false;
				}

				m_bSchemaOrPssReadOnly = sspReadOnly;

				LoadDefaultColumnOrder();
		
				tm5 = Environment.TickCount;

				string dcf = DataCacheFile != null ? DataCacheFile : GetType().FullName;
				Trace.WriteLine(string.Format("API.Load {0} of part <{1}>: total = {2} ms, load xml = {3} ms, set default values = {4} ms, DLM = {5} ms, load xml parts = {6} ms, column order = {7} ms.", bFullload ? "Full" : "Partial", dcf, tm5-tm0, tm1-tm0, tm2-tm1, tm3-tm2, tm4-tm3, tm5-tm4));                  
			}
			catch (DLException dlException)
			{
				m_strProjectXML = null;
				throw dlException;
			}
			catch (Exception)
			{
				m_strProjectXML = null;
				return false;
			}
			finally
			{
				m_bSuppressTimestampChecks = suppressTimestampChecks;
			}

			return true;
		}

		public virtual void Close()
		{
			if (m_acquisitionManager != null)
			{
				m_acquisitionManager.Terminate();
			}
			if (m_ruleManager != null)
			{
				m_ruleManager.Terminate();
			}

			CloseDataLinksManager();
            m_prjId = -1;
            SymbolAndStyleDwg = null;

            #region Cache initialization
            if (m_dwgPropertyMapping != null)
            {
                m_dwgPropertyMapping.Clear();
            }
            #endregion
        }
        
        protected void CollectMetadataRowIds(string tablename, PnPRowIdArray rowids)
        {
            PnPDatabase cacheDb = CacheDatabase;
            if (cacheDb == null)
                return;

			if (cacheDb.Tables.Contains(tablename))
			{
				foreach (PnPRow row in cacheDb.Tables[tablename].Rows)
				{
					rowids.AddLast(row.RowId);
				}
				
				PnPRowIdArray deleted = cacheDb.Tables[tablename].SelectDeletedRowIds();
                foreach (int id in deleted)
				{
					rowids.AddLast(id);
				}
			}
		}

		private PnPRowIdArray CollectMetadataRowIds(bool bForAccept)
		{
			PnPRowIdArray rowids = new PnPRowIdArray(); 

            PnPDatabase cacheDb = CacheDatabase;
				
			if (cacheDb == null)
				return rowids;

			if (m_prjId > 0)
			{
				rowids.AddLast(m_prjId);
			}

			CollectMetadataRowIds(DRAWINGCATEGORIESTABLE, rowids);
			CollectMetadataRowIds(PROJECTCATEGORIESTABLE, rowids);

			if (bForAccept)
				CollectMetadataRowIds(DRAWINGSTABLE, rowids);

			CollectMetadataRowIds(PICKLISTTABLE, rowids);
			CollectMetadataRowIds(PICKLISTVALUESTABLE, rowids);
			CollectMetadataRowIds(TAGFORMATSTABLE, rowids);

			CollectCustomMetadataRowIds(rowids);
			return rowids;
		}

        /// <summary>
        /// CollectCustomMetadataRowIds to be overridden when needed
        /// </summary>
        /// <param name="rowid"></param>
		protected virtual void CollectCustomMetadataRowIds(PnPRowIdArray rowid)
		{
		}

		#endregion

		#region Back & Restore before Save

        private bool MakeBackUpFile(string sSourceFile, string sDestDirectory, ref string sDestFile)
        {
            bool bResult = true;
            string sFileName = Path.GetFileNameWithoutExtension(sSourceFile);
            string sExtenstion = Path.GetExtension(sSourceFile);
            sDestFile = Path.Combine(sDestDirectory, sFileName + m_BACKUPSTRING + sExtenstion);
            try
            {
                File.Copy(sSourceFile, sDestFile, true);
            }
            catch
            {
                return false;
            }
            return bResult;
        }

        private bool CreateBackupFileBeforeSave(string strSourceFile, ref string strDestFile) 
        {
            bool bResult = true;
            string sDestDir = Path.GetDirectoryName(strSourceFile);
            bResult = MakeBackUpFile(strSourceFile, sDestDir, ref strDestFile);
            if (!bResult)
            {
                sDestDir = Path.GetTempPath();
                bResult = MakeBackUpFile(strSourceFile, sDestDir, ref strDestFile);
            }
            return bResult;
        }

        private bool RestoreBackUpFilesAfterSave(string strBackupFile, string strOriginalFile)
        {
            try
            {
                File.Copy (strBackupFile, strOriginalFile, true);
            }
            catch
            {
                return false;   
            }  
            return true;
        }

        private bool DeleteBackUpFiles(string strBackUpFile)
        {
            try
            {
                File.Delete(strBackUpFile);
            }
            catch
            {
                return false;
            }
            return true;
        }

		#endregion

		#region Save Methods

        private void BackUp(ref Dictionary<string, string> _sourceDestPair)
        {
            if (_sourceDestPair == null)
                return;

            _sourceDestPair.Clear();
            string sDestFile = string.Empty;
            
            if (!string.IsNullOrEmpty(m_strProjectXML))   
            {
                CreateBackupFileBeforeSave(m_strProjectXML, ref sDestFile);
                _sourceDestPair.Add (m_strProjectXML, sDestFile);
            }
        }

        private void RestoreAndCleanBackUp(Dictionary<string, string> sourceDestPair)
        {
            if (sourceDestPair == null)
                return;

            string sDestFile = string.Empty;
            sourceDestPair.TryGetValue (m_strProjectXML, out sDestFile);
            if (!string.IsNullOrEmpty(sDestFile)) 
            {
                RestoreBackUpFilesAfterSave (sDestFile, m_strProjectXML);
                DeleteBackUpFiles (sDestFile);
            }
         }

        private void CleanBackupFiles(Dictionary<string, string> sourceDestPair)
        {
            if (sourceDestPair == null)
                return;

            string sDestFile = string.Empty;
            sourceDestPair.TryGetValue (m_strProjectXML, out sDestFile);
            if (!string.IsNullOrEmpty(sDestFile))
            {
                DeleteBackUpFiles (sDestFile);
            }
        }

        public override void Save(string filename)
		{
			m_strProjectXML = filename;
			Save();
		}

        virtual public bool Save()
		{
			if (!m_bLoaded)
				return false;

			Dictionary<string, string> srcDestPair = new Dictionary< string, string >();

			// V0 : backup before save
			BackUp(ref srcDestPair);

			try
			{
				if (m_bLoaded)
				{
					SaveProjectNameDescriptionV0();
					//Update the rules
					SaveRules();
					//Update the triggers
					SaveTriggers();
					//Update the DataViews
					SaveDataViews();

					PnPDatabase cacheDb = CacheDatabase;
					if (cacheDb != null)
					{
						if (m_prjId > 0)
						{
							PnPRow row = ProjectRow;
							if (row != null)
							{
								object stored = row[PROJECTNAMECOLUMN];
								if (m_projName != null)
								{
									if (Convert.IsDBNull(stored) || (string)stored != m_projName)
											row[PROJECTNAMECOLUMN] = m_projName;
								}

								stored = row[PROJECTDESCRIPTIONCOLUMN];
								if (m_projDescription != null)
								{
									if (Convert.IsDBNull(stored) || (string)stored != m_projDescription)
										row[PROJECTDESCRIPTIONCOLUMN] = m_projDescription;
								}
							}
						}

						PnPRowIdArray rowids = CollectMetadataRowIds(true);
						cacheDb.AcceptChanges(rowids);
					}

					// if file is readonly, then first clear readonly bit
					FileAttributes fa = File.GetAttributes(m_strProjectXML);
					bool resetRO = (fa & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
					if (resetRO)
						File.SetAttributes(m_strProjectXML, fa & ~FileAttributes.ReadOnly);


					base.Save(m_strProjectXML);
					m_timeStamp = PnPProjectUtils.GetFileLastWriteTimeUtc(m_strProjectXML);

					// Dump dcfx if for some reason environment var is set
					string dcfx = Environment.GetEnvironmentVariable("PnPWriteMetadataDcfx");
					if (string.IsNullOrEmpty(dcfx) == false)
					{
						string pdcfx = Path.ChangeExtension(m_strProjectXML, "dcfx");
						CreateDcfx(pdcfx, CacheDatabase, true);
					}
				}
			}
			catch (Exception e)
			{
				RestoreAndCleanBackUp(srcDestPair);
                ProjectErrorOccurredEventArgs args = new ProjectErrorOccurredEventArgs(this, e.Message, e);
                FireErrorOccurred(args);
				return false;
			}
			CleanBackupFiles(srcDestPair);
			return true;
		}

		private void SaveProjectNameDescriptionV0()
		{
			XmlNode node = null;

			node = DocumentElement.SelectSingleNode("ProjectName");
			if (node == null)
			{
				node = CreateElement("ProjectName");
				DocumentElement.AppendChild(node);
			}
			node.InnerText = m_projName;

			node = DocumentElement.SelectSingleNode("ProjectDescription");
			if (node == null)
			{
				node = CreateElement("ProjectDescription");
				DocumentElement.AppendChild(node);
			}
			node.InnerText = m_projDescription;
		}

		/// <summary>
		/// Discards all changes made since the last save/load.
		/// </summary>
		virtual public void DiscardChanges()
		{
			PnPDatabase cacheDb = CacheDatabase;

			if (cacheDb != null)
			{
				PnPRowIdArray rowids = CollectMetadataRowIds(false);
				cacheDb.RejectChanges(rowids);
			}

            this.AcquisitionManager.Terminate();
            this.RuleManager.Terminate();

			Load(m_strProjectXML);
		}

		private void LoadProjectNameFromCache()
		{
			PnPRow row = ProjectRow;
			if (row != null)
			{
				m_projName = row.IsNull(PROJECTNAMECOLUMN) ? string.Empty : (string)row[PROJECTNAMECOLUMN];
			}
		}

		protected void LoadProjectNameDescriptionV0()
		{
			XmlNode node = null;

			node = DocumentElement.SelectSingleNode("ProjectName");
			if (node != null)
			{
				m_projName = node.InnerText;
			}

			node = DocumentElement.SelectSingleNode("ProjectDescription");
			if (node != null)
			{
				m_projDescription = node.InnerText;
			}
		}

        public PlantProject OwnerPlantProject
        {
			get
			{
				return m_OwnerPlantProject;
			}
			set
			{
				m_OwnerPlantProject = value;
			}
        }

        public string ProjectName
        {
            get
            {
				if (m_projName == null)
				{
					LoadProjectNameFromCache();
				}

				return m_projName;
			}
            set
            {
				try
				{
					var prop = new ProjectProperty(GENERALCATEGORY, PROJECTNAMECOLUMN);
					SetProjectPropertyValue(prop, value);
				}
				catch
				{
					m_projName = value;
				}
			}

        }
		private void LoadProjectDescriptionFromCache()
		{
			PnPRow row = ProjectRow;
			if (row != null)
			{
				m_projDescription = row.IsNull(PROJECTDESCRIPTIONCOLUMN) ? string.Empty : (string)row[PROJECTDESCRIPTIONCOLUMN];
			}
		}

		public string ProjectDescription
        {
            get
            {
				if (m_projDescription == null)
				{
					LoadProjectDescriptionFromCache();
				}

				return m_projDescription;
			}
            set
            {
				try
				{
					var prop = new ProjectProperty(GENERALCATEGORY, PROJECTDESCRIPTIONCOLUMN);
					SetProjectPropertyValue(prop, value);
				}
				catch
				{
					m_projDescription = value;
				}			}
        }

        public string PartName
        {
            get
            {
                if(OwnerPlantProject == null)
                    return string.Empty;

                return OwnerPlantProject.ProjectPartName(this);
            }
        }

        /// <summary>
        /// Load Default Column Order
        /// </summary>
		virtual protected void LoadDefaultColumnOrder()
		{
			ProjectClassPropertyOrder = null;
		}
		#endregion


		/// <summary>
		/// Sets one of the report error states.
		///
		/// </summary>
		/// <param name="enumReportError">
		/// The report error to update, if eAllEntities is passed into the
		/// method, all enums are updated to the bvalue passed in.
		/// </param>
		/// <param name="bValue">
		/// The value to set the report error.
		/// </param>
		/// <returns>
		/// The status of the operation
		/// </returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("Use SetReportErrorStateString.")]
		public bool SetReportErrorState(ReportErrorState enumReportError, bool bValue)
		{
			if (enumReportError != ReportErrorState.eAllEntities &&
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
                enumReportError != ReportErrorState.eNonReducingReducer)
			{
				return false;
			}
			else
			{
				return SetReportErrorStateString(char.ToLowerInvariant(enumReportError.ToString()[1]) + enumReportError.ToString().Substring(2), bValue);
			}
		}
	}
}
