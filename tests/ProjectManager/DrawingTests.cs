using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.ProjectManager
{
    [Collection("PlantApplication")]
    public class DrawingTests : IDisposable
    {
        readonly string m_dir = ProjectFixture.NewFolder();
        readonly PlantProject m_plant;
        readonly Project m_part;
        readonly List<string> m_events = new List<string>();

        public DrawingTests()
        {
            PlantApplication.OnQuit();
            m_plant = ProjectFixture.Create(m_dir);
            m_part = m_plant.ProjectParts["Misc"];
            m_plant.DrawingBeginAdd += (s, e) => m_events.Add("begin " + Path.GetFileName(e.DrawingName));
            m_plant.DrawingEndAdd += (s, e) => m_events.Add("end " + Path.GetFileName(e.DrawingName) + " " + e.Success);
            m_plant.ErrorOccurred += (s, e) => m_events.Add("error " + e.Message);
        }

        public void Dispose()
        {
            foreach (Document doc in Application.DocumentManager.Cast<Document>().ToList())
                ((AcadDocument)doc.GetAcadDocument()).Close(false, null);
            PlantApplication.OnQuit();
            m_plant.Close();
        }

        static string NewDrawing(string file, Action<Database> fill = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (Database db = new Database(true, true))
            {
                if (fill != null)
                    fill(db);
                db.SaveAs(file, DwgVersion.Current);
            }
            return file;
        }

        static Database Read(string file)
        {
            Database db = new Database(false, true);
            db.ReadDwgFile(file, FileShare.Read, true, null);
            return db;
        }

        string Add(Project part, string file, string parent = null)
        {
            bool exists = false, illegal = false;
            return part.AddPnPDrawingFile(file, parent, null, ref exists, ref illegal);
        }

        [Fact]
        public void AddedDrawing_IsFoundRenamedMovedIntoAFolderAndRemoved()
        {
            string file = NewDrawing(Path.Combine(m_dir, "Area1.dwg"));
            string guid = Add(m_part, file);

            Assert.Equal(new[] { "begin Area1.dwg", "end Area1.dwg True" }, m_events);
            using (Database db = Read(file))
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Assert.Equal(guid, db.FingerprintGuid);
                var hint = new PnPDrawingHintInfo(tr, db);
                Assert.Equal("Misc", hint.FileType);
                Assert.Equal(m_part.ProjectXmlFile, hint.ProjectXML);
                Assert.Equal(m_plant.FileName, hint.PlantProjectXML);
                Assert.Equal(guid, hint.FileGuid);
                Assert.Equal(PnPProjectUtils.DWG_VERSION_CURRENT, hint.Version);
                Assert.False(hint.LastWriteNonProject);
            }

            PnPProjectDrawing dwg = m_part.GetDwgFile(guid);
            Assert.Equal("Area1.dwg", dwg.Name);
            Assert.Equal("Area1", dwg.Title);
            Assert.Equal(file, dwg.ResolvedFilePath);
            Assert.Equal(dwg.Id, m_part.FindProjectItem(guid).Id);
            Assert.Equal(dwg.Id, m_part.FindProjectItem(dwg.Id).Id);
            Assert.Equal(dwg.Id, m_part.GetProjectItem(guid).Id);
            Assert.Equal(dwg.Id, m_part.GetProjectItem(new Guid(guid)).Id);
            Assert.Equal(dwg.Id, m_part.GetDwgFile(dwg.Id).Id);
            Assert.Equal(dwg.Id, m_part.GetDwgFileByName(file).Id);
            Assert.Equal(dwg.Id, m_part.GetDwgByName("AREA1").Id);
            Assert.Equal(dwg.Id, m_part.FindProjectFileByPath(file).Id);
            Assert.Equal(dwg.Id, m_part.FindProjectFileByPath(dwg.RelativeFileName).Id);
            Assert.Equal(dwg.Id, m_part.ProjectFiles.Single().Id);
            Assert.Equal(dwg.Id, m_part.ProjectItems.Single().Id);

            string renamed = Path.Combine(m_dir, "Area2.dwg");
            Assert.True(m_part.RenameFile(guid, renamed));
            Assert.True(File.Exists(renamed));
            Assert.False(File.Exists(file));
            Assert.Equal("Area2.dwg", m_part.GetDwgFile(guid).Name);
            Assert.Equal(dwg.Id, m_part.GetDwgByName("Area2").Id);

            var folder = new PnPProjectFolder(m_part, null) { Name = "Sub", AbsoluteFolderPath = Path.Combine(m_dir, "Sub"), RelativeFolderPath = "Sub" };
            Directory.CreateDirectory(folder.AbsoluteFolderPath);
            string folderGuid = m_part.CreateFolder(null, folder);
            Assert.True(m_part.MoveProjectItem(dwg.Id, folder.Id, null, true, true));
            string moved = Path.Combine(m_dir, "Sub", "Area2.dwg");
            Assert.True(File.Exists(moved));
            Assert.Equal(folderGuid, m_part.GetDwgFile(guid).Folder);
            Assert.Equal(dwg.Id, m_part.GetChildFileByName(folderGuid, "area2.dwg").Id);
            Assert.Equal(dwg.Id, m_part.GetFolder(folderGuid).Children.Single().Id);
            Assert.Equal(folder.Id, m_part.ProjectItems.Single().Id);

            Assert.True(m_part.RemovePnPDrawingFile(guid));
            Assert.Null(m_part.GetDwgFile(guid));
            Assert.Empty(m_part.ProjectFiles);
            using (Database db = Read(moved))
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var hint = new PnPDrawingHintInfo(tr, db);
                Assert.Null(hint.ProjectXML);
                Assert.Null(hint.FileType);
            }
        }

        [Fact]
        public void Folders_AreCreatedFoundUpdatedRenamedAndRemoved()
        {
            var folder = new PnPProjectFolder(m_part, null) { Name = "A", AbsoluteFolderPath = Path.Combine(m_dir, "A"), RelativeFolderPath = "A" };
            string guid = m_part.CreateFolder(null, folder);
            var inner = new PnPProjectFolder(m_part, null) { Name = "B", RelativeFolderPath = Path.Combine("A", "B") };
            string innerGuid = m_part.CreateFolder(guid, inner);

            Assert.Equal(folder.Id, m_part.FindProjectFolderByPath("A").Id);
            Assert.Equal(inner.Id, m_part.GetChildFolder(guid, "b").Id);
            Assert.Equal(folder.Id, m_part.GetChildFolder((PnPProjectFolder)null, "A").Id);

            folder.RelativeFolderPath = "A2";
            m_part.UpdateFolder(guid, folder);
            Assert.Equal(folder.Id, m_part.FindProjectFolderByPath("A2").Id);
            m_part.RenameFolder(guid, "Renamed");
            Assert.Equal("Renamed", m_part.GetFolder(guid).Name);

            m_part.RemoveFolder(guid);
            Assert.Null(m_part.GetFolder(guid));
            Assert.Empty(m_part.ProjectItems);
        }

        [Fact]
        public void MissingDrawingFile_IsReportedAndNotAdded()
        {
            string guid = Add(m_part, Path.Combine(m_dir, "none.dwg"));

            Assert.Equal("", guid);
            Assert.Equal(3, m_events.Count);
            Assert.Equal("begin none.dwg", m_events[0]);
            Assert.Contains("none.dwg", m_events[1]);
            Assert.StartsWith("error", m_events[1]);
            Assert.Equal("end none.dwg False", m_events[2]);
            Assert.Empty(m_part.ProjectFiles);
        }

        [Fact]
        public void DrawingOfAnotherProject_IsReportedAndItsPartFound()
        {
            string file = NewDrawing(Path.Combine(m_dir, "Other.dwg"));
            string otherDir = ProjectFixture.NewFolder();
            PlantProject other = ProjectFixture.Create(otherDir, "P2");
            try
            {
                Add(other.ProjectParts["Misc"], file);
                string owner;
                Assert.True(PnPProjectUtils.DoesDrawingBelongToOtherProject(m_part, file, out owner));
                Assert.Equal(other.FileName, owner);
                Assert.False(PnPProjectUtils.DoesDrawingBelongToOtherProject(other.ProjectParts["Misc"], file, out owner));
                Assert.Equal(DwgProject.eDwgNoMatch, PnPProjectUtils.DoesProjectContainDrawing(m_part, file, Read(file).FingerprintGuid));
                Assert.Equal("Misc", PnPProjectUtils.GetProjectPartTypeFromDrawingFile(file));
            }
            finally { other.Close(); }
        }

        [Fact]
        public void Drawing_IsOutOfSyncAfterItChanged()
        {
            string file = NewDrawing(Path.Combine(m_dir, "Sync.dwg"));
            string guid = Add(m_part, file);
            PnPSyncConflicts conflicts = null;
            using (Database db = Read(file))
            {
                m_part.UpdatePnPDrawing(db, file, ref conflicts);
                db.SaveAs(file, DwgVersion.Current);
            }
            Assert.NotEqual("", m_part.GetDwgLastWriteTime(guid));
            Assert.False(m_part.IsDrawingOutOfSync(file, null));

            using (Database db = Read(file))
                m_part.UpdatePnPDrawing(db, file, ref conflicts);
            Assert.True(m_part.IsDrawingOutOfSync(file, null));
        }
    }
}
