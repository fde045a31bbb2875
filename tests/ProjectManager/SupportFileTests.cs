/*
 * Tests for the Misc part of a plant project: cached support-file paths, import/export maps, lock
 * files and database modes, compress and audit, and the .dcfx cache package. Most tests create a
 * project in a new folder from ProjectFixture, close it and load it again with Reload, so that
 * they check what a later session reads back. They close every project they open in a finally
 * block, because closing is what removes the part's lock file. The xUnit collection attribute
 * keeps these tests from running in parallel with the other tests in the PlantApplication
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.ProjectManager
{
    /// <summary>
    /// Support files and directories, import/export maps, compress and audit, the project lock and the
    /// cache package, through the Misc part of a project.
    /// </summary>
    [Collection("PlantApplication")]
    public class SupportFileTests
    {
        /// <summary>
        /// Opens the project in dir again through its Project.xml, as a new session would.
        /// </summary>
        private static PlantProject Reload(string dir)
        {
            return PlantProject.LoadProject(Path.Combine(dir, "Project.xml"), true, "", "");
        }

        /// <summary>
        /// Writes a path node straight into the part's XML and skips the part's properties, so any
        /// value the part has already cached goes stale. For example, with the Misc XML in dir, the
        /// section "ProjectFiles/SubstitutionPalettesFile" and "OtherPalettes.xml" set
        /// relativeFileName to that name and fileName to dir/OtherPalettes.xml. If the node is
        /// missing, the cast gives null and SetAttribute throws.
        /// </summary>
        private static void SetPath(Project part, string section, string relative)
        {
            XmlElement node = (XmlElement)part.SelectSingleNode("/Project/" + section);
            node.SetAttribute("relativeFileName", relative);
            node.SetAttribute("fileName", Path.Combine(Path.GetDirectoryName(part.ProjectXmlFile), relative));
        }

        [Fact]
        public void SupportFilePaths_AreReadAgainAfterTheCacheIsCleared()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject plant = ProjectFixture.Create(dir);
            try
            {
                Project part = plant.ProjectParts["Misc"];
                // Setting the paths through the properties fills the part's cache.
                part.SymbolAndStyleCacheFile = Path.Combine(dir, "Styles", "Styles.dwg");
                part.SubstitutionPalettesFile = Path.Combine(dir, "Palettes.xml");
                Assert.Equal(Path.Combine(dir, "Palettes.xml"), part.SubstitutionPalettesFile);

                // Another writer changed the XML: the cached paths are read again after the clear.
                SetPath(part, "ProjectFiles/SymbolAndStyleCacheFile", "Other.dwg");
                SetPath(part, "ProjectFiles/SubstitutionPalettesFile", "OtherPalettes.xml");
                // The XML now names OtherPalettes.xml, but the property still returns the cached
                // value.
                Assert.Equal(Path.Combine(dir, "Palettes.xml"), part.SubstitutionPalettesFile);
                // Only after the clear are both paths read again from the edited XML.
                part.ClearProjectSupportFilesCache();
                Assert.Equal(Path.Combine(dir, "Other.dwg"), part.SymbolAndStyleCacheFile);
                Assert.Equal(Path.Combine(dir, "OtherPalettes.xml"), part.SubstitutionPalettesFile);
            }
            finally { plant.Close(); }
        }

        [Fact]
        public void ImportExportMaps_AreListedInTheXmlSavedAsFilesAndReadBackOnLoad()
        {
            string dir = ProjectFixture.NewFolder();
            // Closing and reloading gives a part loaded from disk rather than one that has just
            // been created.
            ProjectFixture.Create(dir).Close();
            PlantProject plant = Reload(dir);
            Project part = plant.ProjectParts["Misc"];
            PnPMap pumps = new PnPMap("Pumps");
            pumps.Entries.Add(new PnPMapEntry { ClassName = "Pump", PropertyName = "Tag", ExternalName = "TAG" });
            part.ImportExportMaps.Add(pumps);
            part.ImportExportMaps.Add(new PnPMap("Valves"));
            // Map names are compared without regard to case, so "PUMPS" matches "Pumps" and the
            // count stays at two.
            part.ImportExportMaps.Add(new PnPMap("PUMPS"));   // already listed: ignored
            Assert.Equal(2, part.ImportExportMaps.Count);
            // Each map that is added is written as Name.xml in ImportExportSettingsDirectory, and
            // one entry for it is added to the XML list.
            Assert.True(File.Exists(Path.Combine(part.ImportExportSettingsDirectory, "Valves.xml")));
            Assert.Equal(2, part.SelectNodes("/Project/ImportExportSettingsFiles/ImportExportSettingFile").Count);

            // Remove also ignores case and returns true when it finds the map.
            Assert.True(part.ImportExportMaps.Remove("valves"));
            // After Refresh the collection holds only Pumps, so the removal stays in effect.
            part.ImportExportMaps.Refresh();
            Assert.Equal(new[] { "Pumps" }, Names(part.ImportExportMaps));
            plant.Save(plant.FileName);
            plant.Close();

            // On load the maps are read back from the files listed in the XML, together with their
            // entries, and lookup by name still ignores case.
            plant = Reload(dir);
            try
            {
                PnPMap read = plant.ProjectParts["Misc"].ImportExportMaps["pumps"];
                Assert.Equal("TAG", read.Entries[0].ExternalName);
                Assert.Equal(1, plant.ProjectParts["Misc"].ImportExportMaps.Count);
            }
            finally { plant.Close(); }
        }

        /// <summary>
        /// Collects the map names in enumeration order, so they can be compared with an expected
        /// array in order.
        /// </summary>
        private static List<string> Names(PnPImportExportMapCollection maps)
        {
            List<string> names = new List<string>();
            foreach (PnPMap map in maps)
                names.Add(map.Name);
            return names;
        }

        [Fact]
        public void ImportExportMapCollection_IsReadBackFromItsXmlFile()
        {
            PnPImportExportMapCollection maps = new PnPImportExportMapCollection();
            PnPMap pumps = new PnPMap("Pumps");
            pumps.Entries.Add(new PnPMapEntry { ClassName = "Pump", PropertyName = "Tag", ExternalName = "TAG" });
            maps.Add(pumps);
            maps.Add(new PnPMap("Valves"));

            string file = Path.Combine(ProjectFixture.NewFolder(), "Maps.xml");
            // A round trip through one XML file keeps the maps in their order and keeps their
            // entries.
            maps.ToXmlFile(file);
            PnPImportExportMapCollection fromFile = PnPImportExportMapCollection.FromXmlFile(file);
            Assert.Equal(new[] { "Pumps", "Valves" }, Names(fromFile));
            Assert.Equal("TAG", fromFile["Pumps"].Entries[0].ExternalName);
        }

        [Fact]
        public void Lock_LoadTakesAReadLockTheModeUpgradesItAndCloseDropsTheFile()
        {
            string dir = ProjectFixture.NewFolder();
            ProjectFixture.Create(dir).Close();
            PlantProject plant = Reload(dir);
            Project part = plant.ProjectParts["Misc"];
            // The lock file is the part's XML path with ".plck" appended, and it exists as soon as
            // the project is loaded.
            string lockFile = part.ProjectXmlFile + ".plck";
            Assert.True(File.Exists(lockFile));
            Assert.Equal(PnPDatabaseMode.ReadOnlyMode, part.Mode);
            // Setting WriteMode and then ReadOnlyMode moves the part's lock up and back down.
            part.Mode = PnPDatabaseMode.WriteMode;
            Assert.Equal(PnPDatabaseMode.WriteMode, part.Mode);
            part.Mode = PnPDatabaseMode.ReadOnlyMode;
            Assert.Equal(PnPDatabaseMode.ReadOnlyMode, part.Mode);
            plant.Close();
            // Closing the project removes the lock file.
            Assert.False(File.Exists(lockFile));
        }

        [Fact]
        public void Compress_RunsInExclusiveModeAndIsRefusedWhileAnotherSessionWrites()
        {
            string dir = ProjectFixture.NewFolder();
            ProjectFixture.Create(dir).Close();
            PlantProject writer = Reload(dir);
            PlantProject other = null;
            try
            {
                Project part = writer.ProjectParts["Misc"];
                // Compress succeeds while no other session writes, and it leaves the part in
                // read-only mode afterwards.
                Assert.Equal(Project.CompressAuditError.eOk, part.Compress());
                Assert.Equal(PnPDatabaseMode.ReadOnlyMode, part.Mode);

                // The first session takes write mode before the second session loads the project.
                part.Mode = PnPDatabaseMode.WriteMode;
                other = Reload(dir);
                Project second = other.ProjectParts["Misc"];
                // The second session can neither compress nor take write mode, and after the
                // DLException its mode is still read-only.
                Assert.Equal(Project.CompressAuditError.eCannotOpenInExclusiveMode, second.Compress());
                Assert.Throws<DLException>(() => second.Mode = PnPDatabaseMode.WriteMode);
                Assert.Equal(PnPDatabaseMode.ReadOnlyMode, second.Mode);
            }
            finally
            {
                // other is still null if Reload fails, so it is only closed when it was opened.
                if (other != null)
                    other.Close();
                writer.Close();
            }
        }

        [Fact]
        public void Lock_AWriteLockInAnotherProcessKeepsASecondWriterOutAndItsFileUntilItIsLetGo()
        {
            string file = Path.Combine(ProjectFixture.NewFolder(), "Misc.xml.plck");
            // This process holds a read lock on the file.
            FileLock reader = new FileLock(file, LockType.Read);
            // Starts a child process with the "csharp" tool, referencing the FileLock assembly.
            // The child takes a write lock on the same file, prints Locked and then waits for a
            // line on its input.
            ProcessStartInfo info = new ProcessStartInfo("csharp", string.Format("-r:'{0}' -e 'var l = new " +
                "Autodesk.ProcessPower.Common.FileLock(\"{1}\", Autodesk.ProcessPower.Common.LockType.Write); " +
                "Console.WriteLine(l.Locked); Console.ReadLine();'", typeof(FileLock).Assembly.Location, file));
            info.UseShellExecute = false;
            info.RedirectStandardInput = info.RedirectStandardOutput = true;
            using (Process other = Process.Start(info))
            {
                // The child reports that its write lock is held, even though this process holds a
                // read lock.
                Assert.Equal("True", other.StandardOutput.ReadLine());
                // A second writer in this process is refused while the child holds its lock.
                Assert.False(new FileLock(file, LockType.Write).Locked);
                // Dropping the reader's file leaves it on disk, because the child still holds a
                // lock on it.
                reader.DropFile();
                Assert.True(File.Exists(file));
                // An empty line ends the child's ReadLine, so the child exits and lets its lock
                // go.
                other.StandardInput.WriteLine();
                other.WaitForExit();
            }
            // With the child gone, a new write lock succeeds.
            using (FileLock writer = new FileLock(file, LockType.Write))
                Assert.True(writer.Locked);
        }

        [Fact]
        public void Audit_AuditsTheDrawingsAndFixesDrawingRowsWithoutGuidOrParent()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject plant = ProjectFixture.Create(dir);
            string dwg = Path.Combine(dir, "Area1.dwg");
            // Saves an empty drawing database so there is a real file to add to the project.
            using (Database db = new Database(true, true))
                db.SaveAs(dwg, DwgVersion.Current);
            bool exists = false, illegalXrefs = false;
            plant.ProjectParts["Misc"].AddPnPDrawingFile(dwg, null, "Area 1", ref exists, ref illegalXrefs);
            plant.Save(plant.FileName);
            plant.Close();

            plant = Reload(dir);
            try
            {
                Project part = plant.ProjectParts["Misc"];
                List<PnPProjectAuditionEventArgs> events = new List<PnPProjectAuditionEventArgs>();
                part.AuditEvents += (s, e) => events.Add(e);
                // On a clean project the audit raises no events and leaves a Misc.dcf.bak backup.
                Assert.Equal(Project.CompressAuditError.eOk, part.Audit());
                Assert.Empty(events);
                Assert.True(File.Exists(Path.Combine(dir, "Misc.dcf.bak")));

                PnPDatabase db = part.DataLinksManager.GetPnPDatabase();
                PnPTable drawings = db.Tables["PnPDrawings"];
                // One row has no PnPDrawingGuid, and the other names a parent guid that no row
                // has.
                PnPRow lost = drawings.NewRow();
                lost["Dwg Name"] = "Lost.dwg";
                lost["PnPType"] = "DWG";
                drawings.Rows.Add(lost);
                PnPRow child = drawings.NewRow();
                child["Dwg Name"] = "Child.dwg";
                child["PnPType"] = "DWG";
                child["PnPDrawingGuid"] = "{C}";
                child["PnPParentGuid"] = "{GONE}";
                drawings.Rows.Add(child);
                // Audit refuses to run while rows are still unaccepted.
                Assert.Equal(Project.CompressAuditError.eOutstandingChanges, part.Audit());
                // Accepting the changes lets the next audit go ahead.
                db.AcceptChanges();

                Assert.Equal(Project.CompressAuditError.eOk, part.Audit());
                // The test expects event names such as "Lost.dwg ()" and "DWG Child.dwg ({C})",
                // where the drawing guid, empty for the lost row, is shown in parentheses.
                Assert.Contains(events, e => e.DrawingStatus == DrawingAuditStatus.eDrawingNotFoundInProjectXml && e.Name == "Lost.dwg ()");
                Assert.Contains(events, e => e.DrawingStatus == DrawingAuditStatus.eDrawingInvalidParent && e.Name == "DWG Child.dwg ({C})");
                // The invalid parent guid is cleared to an empty string, both rows stay in the
                // table, and the mode falls back to read-only.
                Assert.Equal("", drawings.Select(null, Ids(child.RowId))[0]["PnPParentGuid"]);
                Assert.Equal(2, drawings.Select().Length);
                Assert.Equal(PnPDatabaseMode.ReadOnlyMode, part.Mode);
            }
            finally { plant.Close(); }
        }

        /// <summary>
        /// Wraps a single row id in the array type that Select takes.
        /// </summary>
        private static PnPRowIdArray Ids(int id)
        {
            PnPRowIdArray ids = new PnPRowIdArray();
            ids.AddLast(id);
            return ids;
        }

        [Fact]
        public void CachePackage_SavedOnRequestServesAsThePartsDataCacheWithoutALock()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject plant = ProjectFixture.Create(dir, "Packaged");
            // The variable is set only for this Save, and the finally block resets it so that
            // later saves do not write the package.
            Environment.SetEnvironmentVariable("PnPWriteMetadataDcfx", "1");
            try { plant.Save(plant.FileName); }
            finally { Environment.SetEnvironmentVariable("PnPWriteMetadataDcfx", null); }
            plant.Close();
            string dcfx = Path.Combine(dir, "Misc.dcfx");
            Assert.True(File.Exists(dcfx));

            // The part now takes its data from the package instead of the cache database.
            XmlDocument xml = new XmlDocument();
            // Points the data cache entry in the XML at the package, then deletes Misc.dcf so that
            // the only data left to read is in the package.
            xml.Load(Path.Combine(dir, "Misc.xml"));
            XmlElement cache = (XmlElement)xml.SelectSingleNode("/Project/ProjectFiles/DataCacheFile");
            cache.SetAttribute("relativeFileName", "Misc.dcfx");
            cache.SetAttribute("fileName", dcfx);
            xml.Save(Path.Combine(dir, "Misc.xml"));
            File.Delete(Path.Combine(dir, "Misc.dcf"));

            plant = Reload(dir);
            try
            {
                Project part = plant.ProjectParts["Misc"];
                Assert.Equal(dcfx, part.DataCacheFile);
                // The project name "Packaged" can only come from the package.
                Assert.Equal("Packaged", part.DataLinksManager.GetPnPDatabase().Tables["PnPProject"].Select()[0]["Project_Name"]);
                // A part that reads its data from the package gets no lock file and stays
                // read-only.
                Assert.False(File.Exists(part.ProjectXmlFile + ".plck"));
                Assert.Equal(PnPDatabaseMode.ReadOnlyMode, part.Mode);
            }
            finally { plant.Close(); }
        }
    }
}
