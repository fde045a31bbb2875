using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.ProjectManager
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another. These tests share the
    /// application's current project and open documents.
    /// </summary>
    [Collection("PlantApplication")]
    public class DrawingTests : IDisposable
    {
        readonly string m_dir = ProjectFixture.NewFolder();
        readonly PlantProject m_plant;
        readonly Project m_part;
        readonly List<string> m_events = new List<string>();

        public DrawingTests()
        {
            // OnQuit runs here and again in Dispose, so no test starts or ends with another test's
            // application state.
            PlantApplication.OnQuit();
            m_plant = ProjectFixture.Create(m_dir);
            m_part = m_plant.ProjectParts["Misc"];
            // The handlers are attached after Create, so m_events holds only what the test itself
            // triggers, in the order it was raised.
            m_plant.DrawingBeginAdd += (s, e) => m_events.Add("begin " + Path.GetFileName(e.DrawingName));
            m_plant.DrawingEndAdd += (s, e) => m_events.Add("end " + Path.GetFileName(e.DrawingName) + " " + e.Success);
            m_plant.ErrorOccurred += (s, e) => m_events.Add("error " + e.Message);
        }

        public void Dispose()
        {
            // ToList takes a snapshot because closing a document changes the collection.
            // Close(false, null) discards changes. Documents are closed before the project they
            // belong to.
            foreach (Document doc in Application.DocumentManager.Cast<Document>().ToList())
                ((AcadDocument)doc.GetAcadDocument()).Close(false, null);
            PlantApplication.OnQuit();
            m_plant.Close();
        }

        /// <summary>
        /// fill runs before the save, so the file on disk already carries its xrefs or hint. The
        /// path is returned so calls can be nested.
        /// </summary>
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
            // The caller owns the returned database and disposes it.
            Database db = new Database(false, true);
            db.ReadDwgFile(file, FileShare.Read, true, null);
            return db;
        }

        /// <summary>
        /// The exists and illegal flags are discarded. An empty string comes back when nothing was
        /// added.
        /// </summary>
        string Add(Project part, string file, string parent = null, string title = null)
        {
            bool exists = false, illegal = false;
            return part.AddPnPDrawingFile(file, parent, title, ref exists, ref illegal);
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
            // Name lookups ignore case, and GetDwgByName takes the name without its extension.
            Assert.Equal(dwg.Id, m_part.GetDwgByName("AREA1").Id);
            Assert.Equal(dwg.Id, m_part.FindProjectFileByPath(file).Id);
            Assert.Equal(dwg.Id, m_part.FindProjectFileByPath(dwg.RelativeFileName).Id);
            Assert.Equal(dwg.Id, m_part.ProjectFiles.Single().Id);
            Assert.Equal(dwg.Id, m_part.ProjectItems.Single().Id);
            bool exists = false, illegal = false;
            // Adding the same file again returns its existing guid, sets exists and makes no
            // second record.
            Assert.Equal(guid, m_part.AddPnPDrawingFile(file, null, null, ref exists, ref illegal));
            Assert.True(exists);
            Assert.Single(m_part.GetPnPDrawingFiles());

            // A copy carries the same fingerprint, so it gets a new GUID of the project's own (lower case).
            string copy = Path.Combine(m_dir, "Copy.dwg");
            File.Copy(file, copy);
            string copyGuid = Add(m_part, copy, null, "Pump house layout");
            Assert.NotEqual(guid, copyGuid);
            Assert.Equal("Pump house layout", m_part.GetDwgFile(copyGuid).Title);
            Assert.Equal("Copy.dwg", m_part.GetProjectItem(new Guid(copyGuid)).Name);
            // The copy is removed so that ProjectFiles and ProjectItems below hold only the
            // original and its folder.
            Assert.True(m_part.RemovePnPDrawingFile(copyGuid));

            string renamed = Path.Combine(m_dir, "Area2.dwg");
            // RenameFile moves the file on disk as well as renaming the record.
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
            // After the move the drawing is a child of the folder, so the top level holds only the
            // folder.
            Assert.Equal(folder.Id, m_part.ProjectItems.Single().Id);

            Assert.True(m_part.RemovePnPDrawingFile(guid));
            Assert.Null(m_part.GetDwgFile(guid));
            Assert.Empty(m_part.ProjectFiles);
            using (Database db = Read(moved))
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var hint = new PnPDrawingHintInfo(tr, db);
                // Removing a drawing clears the project references from its hint in the file.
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
            // NewDrawing creates the A\B directory that the inner folder's relative path names.
            Add(m_part, NewDrawing(Path.Combine(m_dir, "A", "B", "PumpHouse.dwg")), innerGuid);

            Assert.Equal(folder.Id, m_part.FindProjectFolderByPath("A").Id);
            Assert.Equal(inner.Id, m_part.GetChildFolder(guid, "b").Id);
            // A null parent means the top level. The cast picks the folder overload.
            Assert.Equal(folder.Id, m_part.GetChildFolder((PnPProjectFolder)null, "A").Id);

            folder.RelativeFolderPath = "A2";
            m_part.UpdateFolder(guid, folder);
            Assert.Equal(folder.Id, m_part.FindProjectFolderByPath("A2").Id);
            m_part.RenameFolder(guid, "Renamed");
            Assert.Equal("Renamed", m_part.GetFolder(guid).Name);

            // Removing a folder also removes its subfolders and the drawings in them.
            m_part.RemoveFolder(guid);
            Assert.Null(m_part.GetFolder(guid));
            Assert.Null(m_part.GetFolder(innerGuid));
            Assert.Empty(m_part.GetPnPDrawingFiles());
            Assert.Empty(m_part.ProjectItems);
        }

        [Fact]
        public void MissingDrawingFile_IsReportedAndNotAdded()
        {
            // For a missing file, the add yields begin, an error naming the file and a failed end,
            // in that order.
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
            // The second project lives in its own folder. It is closed in finally so a failed
            // assertion does not leave it open.
            PlantProject other = ProjectFixture.Create(otherDir, "P2");
            try
            {
                Add(other.ProjectParts["Misc"], file);
                string owner;
                Assert.True(PnPProjectUtils.DoesDrawingBelongToOtherProject(m_part, file, out owner));
                Assert.Equal(other.FileName, owner);
                // The part of the owning project does not count its own drawing as foreign.
                Assert.False(PnPProjectUtils.DoesDrawingBelongToOtherProject(other.ProjectParts["Misc"], file, out owner));
                Assert.Equal(DwgProject.eDwgNoMatch, PnPProjectUtils.DoesProjectContainDrawing(m_part, file, Read(file).FingerprintGuid));
                Assert.Equal("Misc", PnPProjectUtils.GetProjectPartTypeFromDrawingFile(file));

                // The current-drawing check reads the current project and the active document, so
                // both are set first.
                PlantApplication.SetCurrentProject(m_plant, true);
                Application.DocumentManager.Open(file, false);
                string part;
                Assert.Equal(DwgProject.eDwgInOtherProject, PnPProjectUtils.DoesCurrentDwgBelongtoCurrentProject(out part, out owner));
                Assert.Equal(other.FileName, owner);
            }
            finally { other.Close(); }
        }

        [Fact]
        public void Drawing_IsOutOfSyncAfterItChanged()
        {
            string file = NewDrawing(Path.Combine(m_dir, "Sync.dwg"));
            string guid = Add(m_part, file);
            Assert.NotEqual("", m_part.GetDwgLastWriteTime(guid));
            Assert.False(m_part.IsDrawingOutOfSync(file, null));

            // The project's copy of the drawing's data changes; its file stays as it was.
            PnPSyncConflicts conflicts = null;
            using (Database db = Read(file))
                m_part.UpdatePnPDrawing(db, file, ref conflicts);
            Assert.True(m_part.IsDrawingOutOfSync(file, null));
            using (Database db = Read(file))
                Assert.True(m_part.IsDrawingOutOfSync(file, db));

            // An enlisted drawing that the host gave a new fingerprint is still updated; no project drawing carries it.
            using (Database db = Read(file))
            {
                m_part.DataLinksManager.EnlistDrawing(db);
                // The "B" format gives the 38-character braced form, here in upper case.
                db.FingerprintGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
                m_part.UpdatePnPDrawing(db, file, ref conflicts);
                Assert.Null(m_part.GetDwgFile(db.FingerprintGuid));
            }
        }

        static void Xref(Database db, string path)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
                ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(
                    new BlockTableRecord { Name = Path.GetFileNameWithoutExtension(path), IsFromExternalReference = true, PathName = path });
        }

        static void Hint(Database db, string partType)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
                new PnPDrawingHintInfo(tr, db) { FileType = partType, Version = PnPProjectUtils.DWG_VERSION_CURRENT };
        }

        [Fact]
        public void Xrefs_OfOtherPartsOrProjectsAreIllegalAndRelatedFilesAreListed()
        {
            string plain = NewDrawing(Path.Combine(m_dir, "Plain.dwg"));
            string pid = NewDrawing(Path.Combine(m_dir, "Pid.dwg"), db => Hint(db, "PnId"));
            string foreign = NewDrawing(Path.Combine(m_dir, "Foreign.dwg"), db => Hint(db, "Misc"));
            // The xrefs are given by file name only, yet they are listed below as full paths.
            string sheet = NewDrawing(Path.Combine(m_dir, "Sheet.dwg"), db => { Xref(db, "Plain.dwg"); Xref(db, "Foreign.dwg"); });

            // A true second argument accepts xrefs hinted with this part's type that are not in
            // the project, as Foreign.dwg is with Misc. An xref of another part, like the PnId
            // drawing, stays illegal either way.
            Assert.True(m_part.AllXrefsAreLegal(NewDrawing(Path.Combine(m_dir, "P.dwg"), db => Xref(db, "Plain.dwg")), false));
            Assert.False(m_part.AllXrefsAreLegal(NewDrawing(Path.Combine(m_dir, "X.dwg"), db => Xref(db, pid)), true));
            Assert.False(m_part.AllXrefsAreLegal(sheet, false));
            // A missing xref before it does not end the check.
            Assert.False(m_part.AllXrefsAreLegal(NewDrawing(Path.Combine(m_dir, "M.dwg"), db => { Xref(db, "Missing.dwg"); Xref(db, "Foreign.dwg"); }), false));
            Assert.True(m_part.AllXrefsAreLegal(sheet, true));
            bool exists = false, illegal = false;
            // With the check on, an illegal xref sets illegal, returns "" and adds nothing. Below,
            // the same call with the check off adds the drawing anyway.
            Assert.Equal("", m_part.AddPnPDrawingFile(sheet, null, null, true, ref exists, ref illegal));
            Assert.True(illegal);
            Assert.Empty(m_part.ProjectFiles);

            string guid = m_part.AddPnPDrawingFile(sheet, null, "Sheet", false, ref exists, ref illegal);
            PnPProjectDrawing dwg = m_part.GetDwgFile(guid);
            Assert.Equal(new[] { plain, foreign }, m_part.SelectExternalReferencedFiles(dwg).Select(t => t.Item1));

            // The Misc part relates the misc items among the drawing's xrefs.
            int id = m_part.DataLinksManager.CreateItem("MISC", "Plain.dwg");
            var item = (PnPProjectMiscItem)m_part.GetProjectItem(id);
            item.AbsoluteFileName = plain;
            Assert.True(m_part.UpdateProjectItem(item, true));
            Assert.Equal(new[] { Tuple.Create(id, "XREF") }, m_part.SelectRelatedProjectFiles(dwg).Select(t => Tuple.Create(t.Item1.Id, t.Item2)));
            // Once Plain.dwg is a misc item of this part, it is listed as related and no longer as
            // an external reference.
            Assert.Equal(new[] { foreign }, m_part.SelectExternalReferencedFiles(dwg).Select(t => t.Item1));
            Assert.Equal(DwgProject.eOk, PnPProjectUtils.DoesMiscProjectContainDrawing(m_part, plain));
        }

        [Fact]
        public void OpenDocument_BelongsToTheCurrentProjectAndItsPart()
        {
            string file = NewDrawing(Path.Combine(m_dir, "Open.dwg"));
            string guid = Add(m_part, file);
            PlantApplication.SetCurrentProject(m_plant, true);
            Document doc = Application.DocumentManager.Open(file, false);

            Assert.Same(m_part, PnPProjectUtils.GetProjectPartForCurrentDocument());
            string part, other;
            Assert.Equal(DwgProject.eOk, PnPProjectUtils.DoesCurrentDwgBelongtoCurrentProject(out part, out other));
            Assert.Equal("Misc", part);
            Assert.Equal(DwgProject.eOk, PnPProjectUtils.DoesProjectContainDrawing(m_part, file, guid));
            bool isOpen;
            Assert.Same(doc.Database, PnPProjectUtils.GetDatabase(file, out isOpen));
            Assert.True(isOpen);
            Assert.Equal(PnPProjectUtils.DWG_VERSION_CURRENT, PnPProjectUtils.GetDwgVersion(file));
            Assert.True(PnPProjectUtils.DoesDrawingHaveVersion(file));
            // A drawing that was never added carries no version.
            Assert.False(PnPProjectUtils.DoesDrawingHaveVersion(NewDrawing(Path.Combine(m_dir, "New.dwg"))));
            Document found;
            Assert.False(PnPProjectUtils.IsDrawingReadOnly(file, out found));
            Assert.Same(doc, found);

            // Renaming leaves the old path in the drawing's hint until UpdatePPHint writes it through the open document.
            string renamed = Path.Combine(m_dir, "Renamed.dwg");
            PnPProjectDrawing dwg = m_part.GetDwgFile(guid);
            dwg.AbsoluteFileName = renamed;
            Assert.True(PnPProjectUtils.UpdatePPHint(m_part, dwg));
            // The hint change is saved by a queued "_.qsave" on the open document, not written to
            // the file directly. Single also proves nothing else was queued.
            Assert.Equal("_.qsave\n", doc.QueuedCommands.Single());
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                Assert.Equal(renamed, new PnPDrawingHintInfo(tr, doc.Database).FilePath);

            // Removing the open, changed drawing clears its hint and saves it.
            Assert.True(m_part.RemovePnPDrawingFile(guid));
            using (Database db = Read(file))
            using (Transaction tr = db.TransactionManager.StartTransaction())
                Assert.Null(new PnPDrawingHintInfo(tr, db).ProjectXML);
        }

        [Fact]
        public void NewProjectDrawingCommand_PromptsMakesAndAddsTheDrawing_AndRemoveDrawingTakesItOut()
        {
            PlantApplication.SetCurrentProject(m_plant, true);
            Document active = Application.DocumentManager.Open(NewDrawing(Path.Combine(m_dir, "Active.dwg")), false);
            // The command reads its prompt answer from Console.In. The original reader is restored
            // in finally so later tests do not read the scripted input.
            TextReader input = Console.In;
            Console.SetIn(new StringReader("Sheet2.dwg\n"));
            try
            {
                Assert.True(PnPProjectUtils.cchNewProjectDwgRun("Misc"));
            }
            finally { Console.SetIn(input); }

            string file = Path.Combine(m_part.ProjectDwgDirectory, "Sheet2.dwg");
            PnPProjectDrawing dwg = m_part.GetDwgByName("Sheet2");
            Assert.Equal(file, dwg.AbsoluteFileName);
            Assert.Equal("Misc", PnPProjectUtils.GetProjectPartTypeFromDrawingFile(file));
            // The new drawing does not take focus. A refresh is queued on the document that was
            // active.
            Assert.Same(active, Application.DocumentManager.MdiActiveDocument);
            Assert.Equal("_.REFRESHPMESW\n", active.QueuedCommands.Single());

            Assert.True(PnPProjectUtils.RemoveDrawing(file));
            Assert.Null(m_part.GetDwgByName("Sheet2"));
            // A second removal finds nothing and returns false.
            Assert.False(PnPProjectUtils.RemoveDrawing(file));
        }

        [Fact]
        public void SymbolAndStyleDrawing_IsReadAndReloadedWhenItsFileChanges()
        {
            string file = NewDrawing(Path.Combine(m_dir, "Styles.dwg"));
            m_part.SymbolAndStyleCacheFile = file;
            Database first = m_part.SymbolAndStyleDwg;
            Assert.Equal(file, first.Filename);
            Assert.Same(first, m_part.SymbolAndStyleDwg);

            // Moving the write time a minute ahead stands for a changed file. The cached database
            // is only replaced when that time changes, as the same-instance check above shows.
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
            Assert.NotSame(first, m_part.SymbolAndStyleDwg);

            // A file that does not read as a drawing gives no drawing.
            File.WriteAllText(file, "not a drawing");
            Assert.Null(m_part.SymbolAndStyleDwg);
        }
        [Fact]
        public void RowsWithBlankTags_AreTaggedAndOwnTagsKeptWhenTheDrawingIsAddedAgain()
        {
            DataLinksManager dlm = m_part.DataLinksManager;
            PnPDatabase pdb = dlm.GetPnPDatabase();
            // Pump derives from the base table. Its Tag column is enlisted in the tag registry,
            // and its Number column feeds the tag format.
            PnPTable pump = new PnPTable("Pump", pdb.Tables[PnPDatabase.PnPBase], false);
            pump.Columns.Add(new PnPColumn("Tag", typeof(string), 255));
            pump.Columns.Add(new PnPColumn("Number", typeof(string), 255));
            pdb.Tables.Add(pump);
            pump.SetTableAttribute("TagFormatName", "PumpTag", null);
            pdb.AcceptSchemaChanges();
            dlm.CreateTagRegistry("PnPTagRegistry");
            dlm.EnlistColumnInTagRegistry("PnPTagRegistry", "Pump", "Tag");
            Assert.True(m_part.SetTagFormat("PumpTag", "P-[Number]", "Pump", true));

            string file = NewDrawing(Path.Combine(m_dir, "Pumps.dwg"));
            string guid = Add(m_part, file);
            using (Database db = Read(file))
            {
                ObjectId oid, own;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                    oid = nod.SetAt("pump", new Xrecord());
                    own = nod.SetAt("own", new Xrecord());
                }
                dlm.CreateLinkSetProperties(oid, "Pump", new StringCollection { "Number" }, new StringCollection { "7" });
                dlm.CreateLinkSetProperties(own, "Pump", new StringCollection { "Tag" }, new StringCollection { "MY-OWN" });
                PnPSyncConflicts conflicts = null;
                m_part.UpdatePnPDrawing(db, file, ref conflicts);
                // The link data is saved back into the file, so UpdateDrawing below reads the
                // drawing with its rows.
                db.SaveAs(file, DwgVersion.Current);
            }

            // Updating reads the drawing in again under a new GUID; its rows come in from its data copy, the old
            // record's rows go with it.
            PnPProjectFile updated = m_part.UpdateDrawing(m_part.GetDwgFile(guid));
            Assert.NotEqual(guid, updated.Guid);
            Assert.Null(m_part.GetDwgFile(guid));
            IEnumerable<string> tags = dlm.SelectAcPpRowIds(updated.Id, "Pump").Cast<int>().Select(row => dlm.GetProperties(row, new StringCollection { "Tag" }, true)[0]);
            // The tag format "P-[Number]" turns the blank-tag row with Number 7 into "P-7", while
            // the row that set its own Tag keeps "MY-OWN". The tags are sorted because the row
            // order is not fixed.
            Assert.Equal(new[] { "MY-OWN", "P-7" }, tags.OrderBy(t => t));
        }
    }
}
