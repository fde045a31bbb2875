/*
 * Covers PlantProject on disk: creating writes Project.xml with the Misc part's XML and its cache
 * file, loading reads them back fully or partially, a missing Project.xml raises an error naming
 * the path, and saving, closing, reloading and ReloadProject keep or pick up changes.
 */
using System;
using System.IO;
using System.Xml;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.ProjectManager
{
    [Collection("PlantApplication")]
    public class PlantProjectTests
    {
        [Fact]
        public void CreateProject_WritesProjectXmlThePartAndItsCache()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = ProjectFixture.Create(dir);
            try
            {
                // Create writes three files into the folder: Project.xml, Misc.xml and Misc.dcf.
                Assert.True(File.Exists(Path.Combine(dir, "Project.xml")));
                Assert.True(File.Exists(Path.Combine(dir, "Misc.xml")));
                Assert.True(File.Exists(Path.Combine(dir, "Misc.dcf")));
                var xml = new XmlDocument();
                xml.Load(Path.Combine(dir, "Project.xml"));
                // The part is listed by its name attribute under ProjectParts, and ProjectVersion
                // holds the current version constant; the part lookup ignores case and yields a
                // MiscProject.
                Assert.Equal("Misc", xml.SelectSingleNode("/Project/ProjectParts/ProjectPart/@name").Value);
                Assert.Equal(PnPProjectUtils.PRJ_VERSION_CURRENT, xml.SelectSingleNode("/Project/ProjectVersion").InnerText);
                Assert.IsType<MiscProject>(p.ProjectParts["misc"]);
            }
            finally { p.Close(); }
        }

        [Fact]
        public void LoadProject_FullAndPartial_ReadTheHeaderAndParts()
        {
            string dir = ProjectFixture.NewFolder();
            ProjectFixture.Create(dir, "Plant", "desc").Close();
            string file = Path.Combine(dir, "Project.xml");

            PlantProject full = PlantProject.LoadProject(file, true, "", "");
            Assert.Equal("Plant", full.Name);
            Assert.Equal("desc", full.Description);
            Assert.Equal(1, full.ProjectParts.Count);
            Assert.Equal("Plant", full.ProjectParts["Misc"].ProjectName);
            Assert.Equal("Default", full.DocumentService.Name);
            full.Close();

            // A partial load reads the header and knows the part names, but the Misc entry stays
            // null because the part itself is not loaded.
            PlantProject partial = PlantProject.LoadProjectPartial(file);
            Assert.Equal("Plant", partial.Name);
            Assert.True(partial.ProjectParts.Contains("Misc"));
            Assert.Null(partial.ProjectParts["Misc"]);

            Assert.True(PlantProject.IsValidProjectFile(file));
            // GetProjectVersion reads the major and minor versions straight from the file, without
            // loading the project.
            Assert.Equal(Tuple.Create(PnPProjectUtils.PRJ_VERSION_CURRENT, PnPProjectUtils.PRJ_MINOR_VERSION_CURRENT),
                         PlantProject.GetProjectVersion(file));

            // A project made without a name keeps none in its cache, and still loads.
            string unnamed = ProjectFixture.NewFolder();
            ProjectFixture.Create(unnamed, null).Close();
            PlantProject noName = PlantProject.LoadProject(Path.Combine(unnamed, "Project.xml"), true, "", "");
            // The part reports an empty string, not null, as its project name.
            Assert.Equal("", noName.ProjectParts["Misc"].ProjectName);
            noName.Close();
        }

        [Fact]
        public void LoadProject_FolderWithoutProjectXml_ReportsProjectNotExists()
        {
            string file = Path.Combine(ProjectFixture.NewFolder(), "Project.xml");
            // The error message must carry the full path and the words does not exist;
            // GetProjectVersion on the same missing file gives two empty strings instead of
            // throwing.
            Exception e = Assert.ThrowsAny<Exception>(() => PlantProject.LoadProject(file, true, "", ""));
            Assert.Contains(file, e.Message);
            Assert.Contains("does not exist", e.Message);
            Assert.Equal(Tuple.Create("", ""), PlantProject.GetProjectVersion(file));
        }

        [Fact]
        public void SaveCloseReload_KeepsChangesAndDiscardReadsTheFileAgain()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = ProjectFixture.Create(dir);
            p.Name = "Renamed";
            p.Description = "changed";
            // Saved under its own file name and closed, so the load below reads the new name and
            // description from disk.
            p.Save(p.FileName);
            p.Close();

            PlantProject q = PlantProject.LoadProject(Path.Combine(dir, "Project.xml"), true, "", "");
            Assert.Equal("Renamed", q.Name);
            Assert.Equal("changed", q.Description);

            Project part = q.ProjectParts["Misc"];
            string partFile = part.ProjectXmlFile;
            var edited = new XmlDocument();
            edited.Load(partFile);
            // The part XML is edited outside the project and its write time set a minute ahead;
            // ReloadProject then shows the edited minor version on the same Project object taken
            // before the reload.
            edited.DocumentElement.SelectSingleNode("ProjectVersionMinor").InnerText = "7";
            edited.Save(partFile);
            File.SetLastWriteTimeUtc(partFile, DateTime.UtcNow.AddMinutes(1));
            q.ReloadProject();
            Assert.Equal("7", part.VersionMinor);
            q.Close();
        }
    }
}
