/*
 * These tests run a Plant project through its document-management calls in two setups. In the
 * first there is no server, so the project keeps its default service. In the second the server is
 * FolderServer, an in-process DocumentServer that mirrors project files into a folder on disk.
 * EnabledProject builds a project on disk, adds empty drawings and a string table, enables
 * document management against the server and uploads the content. Each test then loads, downloads,
 * syncs settings or collects check-in and check-out sets. The tests share the current project held
 * by PlantApplication: each sets it with SetCurrentProject and clears it with OnQuit in a finally
 * block. FolderServer keeps check-outs and associations only in memory and compares file versions
 * by a SHA-1 hash of their bytes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.ProjectManager
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel, which matters because every test swaps
    /// the single current project held by PlantApplication.
    /// </summary>
    [Collection("PlantApplication")]
    public class DocumentServerTests
    {
        /// <summary>
        /// Saves a new empty drawing into the part's drawing folder, registers it with the part and
        /// looks the new item up by the guid the registration returns.
        /// </summary>
        static PnPProjectFile AddDrawing(Project part, string name)
        {
            string dwg = Path.Combine(part.ProjectDwgDirectory, name);
            // The Database is disposed before the file is registered, so the saved drawing is no
            // longer held open by this instance.
            using (Database db = new Database(true, true))
                db.SaveAs(dwg, DwgVersion.Current);
            // Both flags are passed by ref to AddPnPDrawingFile and are not read afterwards.
            bool exists = false, illegalXrefs = false;
            string guid = part.AddPnPDrawingFile(dwg, null, name, ref exists, ref illegalXrefs);
            // The item comes back as a general project item, and the cast assumes a drawing
            // registration yields a PnPProjectFile.
            return (PnPProjectFile)part.GetProjectItem(guid);
        }

        /// <summary>A project whose Misc part holds the drawings named, enabled on a new folder server.</summary>
        static PlantProject EnabledProject(FolderServer srv, params string[] drawings)
        {
            string dir = ProjectFixture.NewFolder();
            // The Misc part keeps its drawings in <dir>/Dwg, so a drawing uploaded to the server
            // lands under Root/Dwg, which the second test checks.
            var dwgDirs = new Dictionary<string, string> { { "Misc", Directory.CreateDirectory(Path.Combine(dir, "Dwg")).FullName } };
            // The instance CreateProject returns is closed at once, and the test goes on with the
            // one LoadProject reads back from Project.xml.
            PlantProject.CreateProject("P1", "first", dir, false, dwgDirs, new Dictionary<string, PnPDatabaseLink>(), ProjectFixture.MiscTemplate()).Close();
            PlantProject plant = PlantProject.LoadProject(Path.Combine(dir, "Project.xml"), true, "", "");
            // The project is made current before drawings are added to its part.
            PlantApplication.SetCurrentProject(plant, true);
            foreach (string d in drawings)
                AddDrawing(plant.ProjectParts["Misc"], d);
            plant.ProjectParts["Misc"].Save();
            // File.WriteAllText creates no directories, so this line relies on the StringTables
            // folder that project creation leaves behind; the file gives the settings sync at
            // least one file to carry.
            File.WriteAllText(Path.Combine(plant.ProjectFolderPath, "StringTables", "en.xml"), "<Strings/>");
            // Only the server is given here, and the other arguments are null.
            plant.EnableDocumentManagement(srv, null, null, null, null);
            // After this call the test expects Root to hold Dwg/<drawing> and StringTables/en.xml,
            // the same relative paths as in the project folder.
            plant.UploadFilesContentToDocumentServer(srv);
            return plant;
        }

        /// <summary>
        /// With no server enabled, the project's service is the default one, workspace paths equal
        /// local paths, and every sync or association call is a no-op that returns empty results.
        /// </summary>
        [Fact]
        public void LocalProject_AnswersAsAProjectWithNoDocumentManagement()
        {
            PlantProject plant = ProjectFixture.Create(ProjectFixture.NewFolder());
            PlantApplication.SetCurrentProject(plant, true);
            try
            {
                Project part = plant.ProjectParts["Misc"];
                PnPProjectFile dwg = AddDrawing(part, "Local.dwg");
                DocumentServer srv = plant.DocumentService;

                Assert.IsType<DocumentServerDefault>(srv);
                // Without a server the local path, the workspace path and the item's resolved path
                // are all the same file.
                Assert.Equal(dwg.ResolvedFilePath, part.GetLocalResolvedFilePath(dwg));
                Assert.True(part.IsFileExistInWorkspace(dwg));
                Assert.Equal(dwg.ResolvedFilePath, part.GetResolvedWorkspaceFilePath(dwg, true));
                Assert.True(part.ResolvedWorkspaceFiles(new[] { dwg }));
                // No server means nothing to check out, so the collected set is empty.
                Assert.Empty(DocumentManagementUtils.CollectFilesForCheckOut(dwg));
                var assoc = new List<ProjectFileAssociation>();
                DocumentManagementUtils.SetProjectFileAssociations(dwg, assoc, "", true);
                Assert.Empty(assoc);

                // The handler fails the test if it is ever called, which shows that submitting
                // settings runs no sync when there is no server.
                plant.SubmitSettingsToDocumentServer("none", (t, r) => Assert.Fail("no server to sync with"));
                // A null handler is accepted on the download side.
                plant.GetSettingsFromDocumentServer(null);
                plant.DisableDocumentManagement();
                // Disabling a project that was never enabled leaves no DocumentServer element in
                // Project.xml.
                Assert.Null(LoadXml(plant.FileName).SelectSingleNode("/Project/DocumentServer"));
                // The default service answers an unsupported call with the same
                // ErrorCode.NotSupported that FolderServer's stubs use.
                var e = Assert.Throws<DocumentServiceException>(() => srv.CreateProjectFolder("P1"));
                Assert.Equal(ErrorCode.NotSupported, e.Error);
            }
            finally { PlantApplication.OnQuit(); }
        }

        /// <summary>
        /// Covers a full round trip: enable and upload from one workspace, download into a second
        /// workspace, reload there with the server rebuilt from Project.xml, restore a deleted
        /// drawing, then disable.
        /// </summary>
        [Fact]
        public void EnabledProject_IsUploadedAndDownloadedIntoASecondWorkspace()
        {
            var srv = new FolderServer(ProjectFixture.NewFolder());
            PlantProject plant = EnabledProject(srv, "Area1.dwg");
            string first = plant.ProjectFolderPath;
            // Ends the first session before its Project.xml is read from disk and a second
            // workspace is built.
            PlantApplication.OnQuit();

            var slnk = (XmlElement)LoadXml(Path.Combine(first, "Project.xml")).SelectSingleNode("/Project/DocumentServer");
            // The server is recorded by its Name, which is the key later used to find a factory in
            // the registry.
            Assert.Equal(FolderServer.ServerName, slnk.GetAttribute("Name"));
            Assert.True(File.Exists(Path.Combine(srv.Root, "Dwg", "Area1.dwg")));
            Assert.True(File.Exists(Path.Combine(srv.Root, "StringTables", "en.xml")));

            string second = ProjectFixture.NewFolder();
            // GetDocProject only carries Root as the Id, so the project on the server is
            // identified by its folder alone.
            PlantProject copy = PlantProject.LoadProjectFromServer(srv, srv.GetDocProject(plant), second);
            copy.Close();
            Assert.True(File.Exists(Path.Combine(second, "Dwg", "Area1.dwg")));
            Assert.True(File.Exists(Path.Combine(second, "StringTables", "en.xml")));

            // The factory is registered before LoadProject so that the DocumentServer element in
            // Project.xml, named "Folder", can be turned back into a FolderServer. Factory.Load
            // reads the Root attribute that Serialize writes.
            PnPDocumentServerFactoryRegistry.Enlist(FolderServer.ServerName, new FolderServer.Factory());
            PlantProject loaded = PlantProject.LoadProject(Path.Combine(second, "Project.xml"), true, "", "");
            PlantApplication.SetCurrentProject(loaded, true);
            try
            {
                // The rebuilt server must point at the same folder as the one used for the upload.
                Assert.Equal(srv.Root, ((FolderServer)loaded.DocumentService).Root);
                Project part = loaded.ProjectParts["Misc"];
                PnPProjectFile dwg = part.ProjectFiles.Single();
                Assert.Equal(Path.Combine(second, "Dwg", "Area1.dwg"), part.GetLocalResolvedFilePath(dwg));
                // The upload list holds the drawing first and then the part's own project XML, and
                // the assertion checks that order.
                Assert.Equal(new[] { dwg.ResolvedFilePath, part.ProjectXmlFile }, part.CollectProjectFilesForDocUpload());
                // A conflict in the local workspace keeps the server's values.
                Assert.False(part.LocalWorkspaceConflictResolver.TakeDrawingValues(
                    new PnPSyncConflict(PnPSyncConflict.SYNC_ROW_CHANGED_ON_BOTH_SIDES, null, null)));

                // With the local drawing deleted, the workspace check fails until the file is
                // fetched again.
                File.Delete(dwg.ResolvedFilePath);
                Assert.False(part.IsFileExistInWorkspace(dwg));
                // SignIn only sets a flag; the login and url are ignored.
                loaded.DocumentService.SignIn(null, "folder");
                // Passing true asks for the workspace file to be resolved. The file exists again
                // afterwards, and the only copy left is the one in Root/Dwg.
                Assert.Equal(dwg.ResolvedFilePath, part.GetResolvedWorkspaceFilePath(dwg, true));
                Assert.True(part.IsFileExistInWorkspace(dwg));

                // Disabling swaps the service back to the default one and removes the
                // DocumentServer element from the saved project file.
                loaded.DisableDocumentManagement();
                Assert.IsType<DocumentServerDefault>(loaded.DocumentService);
                Assert.Null(LoadXml(loaded.FileName).SelectSingleNode("/Project/DocumentServer"));
            }
            finally { PlantApplication.OnQuit(); }
        }

        /// <summary>
        /// Checks how settings files are sorted into updated, local-only and server-only sets, how
        /// a submit copies them up, and how the handler's Resolve and Cancel flags steer a
        /// download.
        /// </summary>
        [Fact]
        public void ChangedSettings_AreCollectedSubmittedAndAConflictIsResolvedOnDownload()
        {
            var srv = new FolderServer(ProjectFixture.NewFolder());
            PlantProject plant = EnabledProject(srv);
            try
            {
                string table = Path.Combine(plant.ProjectFolderPath, "StringTables", "en.xml");
                // en.xml now differs from the server copy, while de.xml exists only locally.
                File.WriteAllText(table, "<Strings changed='1'/>");
                File.WriteAllText(Path.Combine(plant.ProjectFolderPath, "StringTables", "de.xml"), "<Strings/>");

                var changes = new ChangedFiles();
                plant.CollectChangedSettingFiles(changes);
                // At this point no file exists only on the server, so NoLocalFiles is empty.
                Assert.Equal(new[] { "en.xml" }, changes.UpdatedFiles.Select(f => Path.GetFileName(f.LocalPath)));
                Assert.Equal(new[] { "de.xml" }, changes.NoServerFiles.Select(f => Path.GetFileName(f.LocalPath)));
                Assert.Empty(changes.NoLocalFiles);

                // seen starts at a value the submit should not report, so the next assertion
                // proves the handler ran with CheckInMetadata.
                SyncType seen = SyncType.CheckOut;
                plant.SubmitSettingsToDocumentServer("tables", (type, res) => seen = type);
                Assert.Equal(SyncType.CheckInMetadata, seen);
                // SyncMetadata's upload direction copies the resolved local-only and updated files
                // into Root, so the server now holds the changed en.xml and also de.xml.
                Assert.Equal("<Strings changed='1'/>", File.ReadAllText(Path.Combine(srv.Root, "StringTables", "en.xml")));

                // The server copy changes while the local copy changes too: the handler keeps the local one.
                File.WriteAllText(Path.Combine(srv.Root, "StringTables", "en.xml"), "<Strings server='2'/>");
                // Both copies of en.xml now differ from each other, and deleting de.xml locally
                // makes it a file that exists only on the server.
                File.WriteAllText(table, "<Strings local='3'/>");
                File.Delete(Path.Combine(plant.ProjectFolderPath, "StringTables", "de.xml"));
                plant.GetSettingsFromDocumentServer((type, res) =>
                {
                    Assert.Equal(SyncType.CheckOutMetadata, type);
                    // Marking the single updated file unresolved makes SyncMetadata skip it, so
                    // the local en.xml is not overwritten.
                    res.ChangedFiles.UpdatedFiles.Single().Resolve = false;
                });
                Assert.Equal("<Strings local='3'/>", File.ReadAllText(table));
                // de.xml is in NoLocalFiles and was not marked unresolved, so the download copies
                // it back from Root.
                Assert.True(File.Exists(Path.Combine(plant.ProjectFolderPath, "StringTables", "de.xml")));

                // Setting Cancel makes SyncMetadata throw SyncCanceled right after the handler
                // returns, before any file is copied.
                var e = Assert.Throws<DocumentServiceException>(() =>
                    plant.GetSettingsFromDocumentServer((type, res) => res.Cancel = true));
                Assert.Equal(ErrorCode.SyncCanceled, e.Error);
            }
            finally { PlantApplication.OnQuit(); }
        }

        /// <summary>
        /// Uses one drawing that references Xref.dwg to check which related files check-in and
        /// check-out collect, and how a local edit or a check-out changes that.
        /// </summary>
        [Fact]
        public void CheckInAndCheckOut_CollectTheReferencedDrawingsAndTheirAssociations()
        {
            var srv = new FolderServer(ProjectFixture.NewFolder());
            PlantProject plant = EnabledProject(srv, "Main.dwg");
            Project part = plant.ProjectParts["Misc"];
            PnPProjectFile main = part.ProjectFiles.Single();
            // The Misc part relates the misc items among a drawing's xrefs.
            string xrefFile = Path.Combine(part.ProjectDwgDirectory, "Xref.dwg");
            // Saves an empty drawing to act as the xref target on disk.
            using (Database db = new Database(true, true))
                db.SaveAs(xrefFile, DwgVersion.Current);
            // CreateItem returns the new item's guid. The item is then given both an absolute path
            // and a path relative to the project folder, and the relative one becomes its path on
            // the server.
            var xref = (PnPProjectMiscItem)part.GetProjectItem(part.DataLinksManager.CreateItem("MISC", "Xref.dwg"));
            xref.AbsoluteFileName = xrefFile;
            xref.RelativeFileName = Path.Combine("Dwg", "Xref.dwg");
            part.UpdateProjectItem(xref, true);
            // Opens Main.dwg in the editor so an xref block can be added to its block table.
            Document doc = Application.DocumentManager.Open(main.ResolvedFilePath, false);
            try
            {
                using (var tr = new OpenCloseTransaction())
                {
                    // Opening the block table for write inside the transaction lets a new
                    // external-reference block record be added that points at Xref.dwg.
                    var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForWrite);
                    blocks.Add(new BlockTableRecord { Name = "Xref", IsFromExternalReference = true, PathName = "Xref.dwg" });
                }
                // Xref.dwg is not on the server yet: it goes with Main.dwg at check-in.
                Assert.Equal(new[] { xref.Guid }, DocumentManagementUtils.CollectFilesForCheckIn(main).Select(f => f.Guid));

                PnPSyncConflicts conflicts;
                // AddProjectItem copies the xref to Root/Dwg/Xref.dwg. Once it is on the server,
                // check-in of Main.dwg no longer needs to bring it along.
                srv.AddProjectItem(xref, "", false, null, null, out conflicts);
                Assert.Empty(DocumentManagementUtils.CollectFilesForCheckIn(main));

                // Records one XREF association from Main.dwg to the xref.
                DocumentManagementUtils.SetProjectFileAssociations(main, new List<ProjectFileAssociation> { new ProjectFileAssociation(main, xref, "XREF") }, "", false);
                // The association comes back with its second document filled in, the part name and
                // the guid, so the test can read Doc2.Name.
                ProjectFileAssociation assoc = DocumentManagementUtils.CollectFilesForCheckOut(main).Single();
                Assert.Equal(xref.Guid, assoc.ItemGuid2);
                Assert.Equal("Misc", assoc.ProjectPartName2);
                Assert.Equal("Xref.dwg", assoc.Doc2.Name);
                // Looking up from the xref side also finds the one association, because
                // FolderServer matches a guid on either end.
                Assert.Single(DocumentManagementUtils.CollectFileAssociations(xref, true));

                var guids = new StringCollection();
                var assocs = new List<ProjectFileAssociation> { assoc };
                // Nothing needs downloading while the local xref has the same bytes, and so the
                // same hash, as the server copy.
                Assert.Empty(DocumentManagementUtils.CollectRelatedFilesNeedDownload(main, assocs, guids, false, false));
                // Changing the local bytes makes the hashes differ. The xref is then reported as
                // needing download, and its guid is added to the collection passed in.
                File.WriteAllText(xref.ResolvedFilePath, "changed locally");
                RelatedCheckOutFile related = DocumentManagementUtils.CollectRelatedFilesNeedDownload(main, assocs, guids, false, false).Single();
                Assert.Equal(xref.Guid, related.ProjectFile.Guid);
                Assert.Equal(new[] { xref.Guid }, guids.Cast<string>());
                var pfiles = new List<PnPProjectFile>();
                var versions = new List<DocVersion>();
                // The method returns the count of revisions it collects, here 1, and it fills
                // pfiles with the matching project file.
                Assert.Equal(1, DocumentManagementUtils.CollectRelatedRevisionsNeedDownload(main, assocs, pfiles, versions));
                Assert.Equal(xref.Guid, pfiles.Single().Guid);

                // Checked out by this user: the local copy is never overwritten.
                srv.CheckOut(xref, "", false, null, out conflicts);
                // CheckOut adds the guid to the server's in-memory set, and CheckedOutByMe answers
                // from that set.
                Assert.Empty(DocumentManagementUtils.CollectRelatedFilesNeedDownload(main, assocs, new StringCollection(), false, false));
            }
            finally
            {
                ((Autodesk.AutoCAD.Interop.AcadDocument)doc.GetAcadDocument()).Close(false, null);
                // Clears the current project after the drawing is closed without saving.
                PlantApplication.OnQuit();
            }
        }

        /// <summary>
        /// Reads a whole XML file so assertions can run XPath queries on it; XmlDocument.Load
        /// throws if the file is missing or not well-formed.
        /// </summary>
        static XmlDocument LoadXml(string file)
        {
            var xml = new XmlDocument();
            xml.Load(file);
            return xml;
        }
    }

    /// <summary>
    /// The document server a test hands in, as a provider would: a folder (Root) keeps the server's copy of every
    /// file under its path relative to the project folder; a file's version is the hash of its content. Members the
    /// project's code does not reach in these tests fail with ErrorCode.NotSupported.
    /// </summary>
    internal class FolderServer : DocumentServer
    {
        /// <summary>
        /// The name Serialize writes, the tests look for in Project.xml, and the factory is
        /// enlisted under.
        /// </summary>
        public const string ServerName = "Folder";
        /// <summary>
        /// Server paths are this prefix, a slash and the path relative to Root. For example
        /// "$/server/Dwg/Area1.dwg" stands for Root/Dwg/Area1.dwg.
        /// </summary>
        const string Prefix = "$/server";
        /// <summary>
        /// Guids of files checked out through this instance, compared without regard to case. The
        /// set is held in memory only, and no code shown here removes entries.
        /// </summary>
        readonly HashSet<string> m_checkedOut = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Associations as given to SetAssociations, held in memory only; each file's set is
        /// replaced as a whole whenever it is the first side of a call.
        /// </summary>
        readonly List<ProjectFileAssociation> m_assocs = new List<ProjectFileAssociation>();
        /// <summary>
        /// Set by SignIn and cleared by SignOut; only SignedIn reads it.
        /// </summary>
        bool m_signedIn;

        /// <summary>
        /// Root is not created here; EnableProject and Put create folders as they are needed.
        /// </summary>
        public FolderServer(string root) { Root = root; }

        public string Root { get; private set; }

        /// <summary>
        /// Builds servers for the project code: CreateInstance makes one on a new temp folder named
        /// with a 32-hex-digit guid, and Load makes one from the Root attribute of a file written
        /// by Serialize.
        /// </summary>
        public class Factory : PnPDocumentServerFactory
        {
            public DocumentServer CreateInstance() { return new FolderServer(Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"))); }
            public DocumentServer Load(string fname)
            {
                var xml = new XmlDocument();
                xml.Load(fname);
                return new FolderServer(xml.DocumentElement.GetAttribute("Root"));
            }
        }

        /// <summary>
        /// The only version kind this server makes, holding the content hash.
        /// IsLocalFileTheSameVersion casts every version it gets to this type.
        /// </summary>
        class StoredVersion : DocVersion { public string Hash; }
        /// <summary>
        /// RelPath is the forward-slash path under Root, which the download methods cast to and
        /// read.
        /// </summary>
        class StoredFile : DocFile { public string RelPath; }
        /// <summary>
        /// An empty subclass that SyncMetadata creates and hands to the handler.
        /// </summary>
        class Changes : SyncMetadataConflictsResolution { }

        /// <summary>
        /// Base64 of the SHA-1 of the whole file, so two versions match only when their bytes are
        /// identical. The file is read fully into memory, and a missing file throws.
        /// </summary>
        static string Hash(string file)
        {
            using (var sha = System.Security.Cryptography.SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(file)));
        }

        /// <summary>
        /// An empty dir yields the bare name, so a root-level item gets no leading slash: Join("",
        /// "Project.xml") is "Project.xml", and Join("Dwg", "A.dwg") is "Dwg/A.dwg".
        /// </summary>
        static string Join(string dir, string name) { return string.IsNullOrEmpty(dir) ? name : dir + "/" + name; }
        /// <summary>
        /// Drops the 8-character prefix and the slash after it. "$/server/Dwg/A.dwg" gives
        /// "Dwg/A.dwg", while "$/server" or anything shorter gives "". The start of the path is not
        /// checked, so any longer path loses its first nine characters.
        /// </summary>
        static string Rel(string serverPath) { return serverPath.Length > Prefix.Length ? serverPath.Substring(Prefix.Length + 1) : ""; }
        /// <summary>
        /// Maps a relative path into Root after turning backslashes into forward slashes; "" maps
        /// to Root itself.
        /// </summary>
        string Local(string rel) { return Path.Combine(Root, rel.Replace('\\', '/')); }
        /// <summary>
        /// Folder("") gives Path "$/server/" with an empty Name. Rel of that path is "" again, so
        /// the project root round-trips.
        /// </summary>
        DocFolder Folder(string rel) { return new DocFolder { Name = Path.GetFileName(rel), Path = Join(Prefix, rel.Replace('\\', '/')) }; }

        /// <summary>
        /// Returns null when there is no path or no file in Root; IsUnderDocumentControl and
        /// GetLatestDocumentVersion rely on that null. Each call rehashes the file, so the version
        /// always reflects the current bytes.
        /// </summary>
        StoredFile Stored(string rel)
        {
            if (rel == null || !File.Exists(Local(rel)))
                return null;
            rel = rel.Replace('\\', '/');
            return new StoredFile { Name = Path.GetFileName(rel), RelPath = rel, Version = new StoredVersion { Hash = Hash(Local(rel)) } };
        }

        /// <summary>
        /// Creates the parent folder, overwrites any earlier copy and returns a StoredFile whose
        /// hash is taken from the new content.
        /// </summary>
        StoredFile Put(string rel, string localFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Local(rel)));
            File.Copy(localFile, Local(rel), true);
            return Stored(rel);
        }

        /// <summary>Collects the changed settings, lets the handler resolve them and copies each file it resolves.</summary>
        void SyncMetadata(PlantProject prj, SyncType type, MetadataSyncHandler handler, bool up)
        {
            // The project fills the three change lists, and the handler may then edit them.
            var res = new Changes();
            prj.CollectChangedSettingFiles(res.ChangedFiles);
            // With no handler, each file is copied or skipped by whatever Resolve value the
            // collection step gave it.
            if (handler != null)
                handler(type, res);
            // The cancel check comes before any copy, so a cancelled sync leaves both sides
            // unchanged.
            if (res.Cancel)
                throw new DocumentServiceException(ErrorCode.SyncCanceled, null);
            // An upload carries files missing on the server, and a download carries files missing
            // locally; both directions add the updated files. A file missing on one side is never
            // deleted from the other.
            var files = up ? res.ChangedFiles.NoServerFiles : res.ChangedFiles.NoLocalFiles;
            foreach (ChangedFile f in files.Concat(res.ChangedFiles.UpdatedFiles).Where(f => f.Resolve))
            {
                // LocalPath is relative to the project folder, and Put uses the same string as the
                // server path, so Root mirrors the project's folder layout.
                string local = Path.Combine(prj.ProjectFolderPath, f.LocalPath);
                if (up)
                    Put(f.LocalPath, local);
                else
                    DownloadDocVersion(f.File, f.File.Version, local);
            }
        }

        public string Name { get { return ServerName; } }
        /// <summary>
        /// Writes one DocumentServer element carrying Name and Root, which is what Factory.Load
        /// reads back.
        /// </summary>
        public void Serialize(string fname)
        {
            var xml = new XmlDocument();
            XmlElement root = xml.CreateElement("DocumentServer");
            root.SetAttribute("Name", Name);
            root.SetAttribute("Root", Root);
            xml.AppendChild(root);
            xml.Save(fname);
        }

        /// <summary>
        /// Creates Root, enables each part against the root folder, copies each part's data cache
        /// file and then the project file to the top of Root by file name, and returns the root
        /// folder. mdburl, docFolder, data and assoc are ignored.
        /// </summary>
        public DocFolder EnableProject(PlantProject project, string mdburl, string docFolder, object data = null, Dictionary<PnPProjectFile, List<ProjectFileAssociation>> assoc = null)
        {
            Directory.CreateDirectory(Root);
            DocFolder root = GetProjectFolder();
            foreach (Project part in project.ProjectParts)
            {
                part.EnableDocumentManagement(this, root);
                Put(Path.GetFileName(part.DataCacheFile), part.DataCacheFile);
            }
            Put(Path.GetFileName(project.FileName), project.FileName);
            return root;
        }

        public PlantProject DownloadProject(DocProject docprj, string localpath, bool bShallow)
        {
            // The project files and the parts' data caches first; then the project's own download of the rest.
            foreach (string file in Directory.GetFiles(Root).Where(f => f.EndsWith(".xml") || f.EndsWith(".dcf")))
                File.Copy(file, Path.Combine(localpath, Path.GetFileName(file)), true);
            // The project is loaded from the Project.xml copied above, and its service is set to
            // this instance, not to one built from the registry, before the parts download.
            PlantProject prj = PlantProject.LoadProject(Path.Combine(localpath, "Project.xml"), true, "", "");
            prj.DocumentService = this;
            foreach (Project part in prj.ProjectParts)
                part.DownloadFromDocumentServer(this, !bShallow);
            prj.DownloadFilesContentFromDocumentServer(this);
            return prj;
        }
        /// <summary>
        /// The two-argument form is a full download, not a shallow one.
        /// </summary>
        public PlantProject DownloadProject(DocProject docprj, string localpath) { return DownloadProject(docprj, localpath, false); }
        /// <summary>
        /// Only Id is set, and it is Root, the one thing that tells two FolderServer projects
        /// apart.
        /// </summary>
        public DocProject GetDocProject(PlantProject prj) { return new DocProject { Id = Root }; }
        /// <summary>
        /// Deletes Root and all of its contents; Directory.Delete throws if Root does not exist.
        /// </summary>
        public void DisableProject(PlantProject prj) { Directory.Delete(Root, true); }
        public void ProjectFileAdded(PnPProjectFile file) { }

        public void SignIn(DocLogIn login, string url) { m_signedIn = true; }
        public void SignOut() { m_signedIn = false; }
        public bool SignedIn { get { return m_signedIn; } }
        /// <summary>
        /// The top folder name reported to callers, unrelated to the "$/server" prefix of item
        /// paths.
        /// </summary>
        public string RootFolderName { get { return "$"; } }

        /// <summary>
        /// The parent's server path is turned back into a relative path before the name is
        /// appended. CreateDirectory does nothing if the folder exists, so this also returns
        /// existing folders.
        /// </summary>
        public DocFolder CreateFolder(DocFolder parent, string name)
        {
            string rel = Join(Rel(parent.Path), name.Replace('\\', '/'));
            Directory.CreateDirectory(Local(rel));
            return Folder(rel);
        }
        /// <summary>
        /// Looks only at the direct child with that name and ignores shallow, so the result has
        /// zero or one folder.
        /// </summary>
        public DocFolder[] FindFolders(DocFolder parent, string name, bool shallow)
        {
            string rel = Join(Rel(parent.Path), name.Replace('\\', '/'));
            return Directory.Exists(Local(rel)) ? new[] { Folder(rel) } : new DocFolder[0];
        }
        /// <summary>
        /// Takes a path relative to Root, not a server path with the prefix.
        /// </summary>
        public DocFolder GetDocFolder(string folderpath) { return Directory.Exists(Local(folderpath)) ? Folder(folderpath) : null; }
        public DocFolder GetProjectFolder() { return Folder(""); }
        /// <summary>
        /// Lists subfolders first and then files; each file is hashed as it is listed.
        /// </summary>
        public DocItem[] GetDocItems(DocFolder parent)
        {
            string rel = Rel(parent.Path);
            return Directory.GetDirectories(Local(rel)).Select(d => (DocItem)Folder(Join(rel, Path.GetFileName(d))))
                .Concat(Directory.GetFiles(Local(rel)).Select(f => Stored(Join(rel, Path.GetFileName(f))))).ToArray();
        }

        /// <summary>
        /// Copies the file to the folder and name given, overwriting any earlier copy; comments are
        /// ignored.
        /// </summary>
        public DocFile AddFile(DocFolder folder, string docname, string docpath, string comments) { return Put(Join(Rel(folder.Path), docname), docpath); }
        public DocItem AddProjectItem(PnPProjectItem projectItem, string comments, bool bKeepCheckedOut, SyncHandler syncHandler, List<ProjectFileAssociation> assoc, out PnPSyncConflicts conflicts)
        {
            // The short overload passes true for the master-database flag, which the long overload
            // ignores.
            return AddProjectItem(projectItem, comments, bKeepCheckedOut, true, syncHandler, assoc, out conflicts);
        }
        /// <summary>
        /// A folder item becomes a directory under Root at its relative folder path. Any other item
        /// is cast to a file and copied from its resolved path to its relative path, for example
        /// "Dwg\Xref.dwg" to Root/Dwg/Xref.dwg. The check-out, handler and association arguments
        /// are ignored, and conflicts is always empty.
        /// </summary>
        public DocItem AddProjectItem(PnPProjectItem projectItem, string comments, bool bKeepCheckedOut, bool bSyncMasterDb, SyncHandler syncHandler, List<ProjectFileAssociation> assoc, out PnPSyncConflicts conflicts)
        {
            conflicts = new PnPSyncConflicts();
            var folder = projectItem as PnPProjectFolder;
            if (folder != null)
                return CreateFolder(GetProjectFolder(), folder.RelativeFolderPath);
            var file = (PnPProjectFile)projectItem;
            return Put(file.RelativeFileName, file.ResolvedFilePath);
        }
        /// <summary>
        /// Only records the guid as checked out; no file is copied, whatever downloadFile says.
        /// </summary>
        public void CheckOut(PnPProjectFile projectFile, string comments, bool downloadFile, SyncHandler syncHandler, out PnPSyncConflicts conflicts)
        {
            conflicts = new PnPSyncConflicts();
            m_checkedOut.Add(projectFile.Guid);
        }
        public bool CheckedOutByMe(PnPProjectFile pfile) { return m_checkedOut.Contains(pfile.Guid); }
        /// <summary>
        /// A file counts as under document control exactly when Root holds a file at its relative
        /// path.
        /// </summary>
        public bool IsUnderDocumentControl(PnPProjectFile pfile) { return GetDocFile(pfile) != null; }

        /// <summary>
        /// Drops every stored association whose first side is this file, compared without regard to
        /// case, and then appends the given ones unchanged.
        /// </summary>
        public void SetAssociations(PnPProjectFile item, ProjectFileAssociation[] assocs, string comments)
        {
            m_assocs.RemoveAll(a => string.Equals(a.ItemGuid1, item.Guid, StringComparison.OrdinalIgnoreCase));
            m_assocs.AddRange(assocs);
        }
        /// <summary>
        /// Matches the guid on either side and ignores docfile, partname and ver. Each match is
        /// rebuilt, and a missing document is filled from the file now stored at its relative path.
        /// Versions are taken from the documents, so a filled-in one is the current hash, and a
        /// file absent from Root leaves both null.
        /// </summary>
        public ProjectFileAssociation[] GetAssociations(DocFile docfile, string partname, string guid, DocVersion ver)
        {
            return m_assocs.Where(a => string.Equals(a.ItemGuid1, guid, StringComparison.OrdinalIgnoreCase) || string.Equals(a.ItemGuid2, guid, StringComparison.OrdinalIgnoreCase))
                .Select(a =>
                {
                    DocFile doc1 = a.Doc1 ?? Stored(a.RelativeFileName1), doc2 = a.Doc2 ?? Stored(a.RelativeFileName2);
                    return new ProjectFileAssociation(a.ProjectPartName1, a.ItemGuid1, doc1, doc1 == null ? null : doc1.Version,
                                                      a.ProjectPartName2, a.ItemGuid2, doc2, doc2 == null ? null : doc2.Version, a.AssocType);
                }).ToArray();
        }
        public DocFile GetDocFile(PnPProjectFile projectItem) { return Stored(projectItem.RelativeFileName); }
        /// <summary>
        /// The version argument is ignored, so any requested version yields the current file.
        /// </summary>
        public DocFile GetDocFile(PnPProjectFile projectItem, DocVersion ver) { return GetDocFile(projectItem); }
        public DocFile GetDocFile(string relpath) { return Stored(relpath); }
        /// <summary>
        /// Takes a full server path and strips the prefix before the lookup.
        /// </summary>
        public DocFile GetDocFileByServerPath(string abspath) { return Stored(Rel(abspath)); }

        /// <summary>
        /// Returns null when the server has no copy of the file.
        /// </summary>
        public DocVersion GetLatestDocumentVersion(PnPProjectFile item) { DocFile f = GetDocFile(item); return f == null ? null : f.Version; }
        public DocVersion GetLatestDocumentVersion(DocItem docitem) { var f = docitem as DocFile; return f == null ? null : f.Version; }
        /// <summary>
        /// Copies the current server copy to the file's local resolved path, whatever version is
        /// asked for. If the server lacks the file, GetDocFile returns null and the copy throws.
        /// </summary>
        public void DownloadDocVersion(PnPProjectFile file, DocVersion ver, SyncHandler syncHandler, out PnPSyncConflicts conflicts, bool bSync, bool bResetTimeStamp)
        {
            conflicts = new PnPSyncConflicts();
            DownloadDocVersion(GetDocFile(file), ver, LocalResolvedFilePath(file));
        }
        /// <summary>
        /// Creates the target folder and overwrites the local file; ver is ignored.
        /// </summary>
        public void DownloadDocVersion(DocFile docfile, DocVersion ver, string localpath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(localpath));
            File.Copy(Local(((StoredFile)docfile).RelPath), localpath, true);
        }
        /// <summary>
        /// Reads the whole server copy into memory.
        /// </summary>
        public void DownloadDocFile(DocFile docfile, out Byte[] bytes) { bytes = File.ReadAllBytes(Local(((StoredFile)docfile).RelPath)); }

        public bool IsLocalFileTheSame(PnPProjectFile pfile) { return IsLocalFileTheSame(GetDocFile(pfile), pfile.ResolvedFilePath); }
        /// <summary>
        /// False when the server has no copy. Otherwise the local file must exist and hash to the
        /// stored version.
        /// </summary>
        public bool IsLocalFileTheSame(DocFile file, string fpath) { return file != null && IsLocalFileTheSameVersion(file.Version, fpath); }
        public bool IsLocalFileTheSameVersion(DocVersion ver, string fpath) { return File.Exists(fpath) && ((StoredVersion)ver).Hash == Hash(fpath); }
        /// <summary>
        /// Having the head revision means the local bytes equal the server copy, since this server
        /// keeps only one version.
        /// </summary>
        public bool HaveHeadRevision(PnPProjectFile pfile) { return IsLocalFileTheSame(pfile); }
        /// <summary>
        /// Download copies the resolved server-only and updated settings files into the project
        /// folder.
        /// </summary>
        public void DownloadProjectMetadata(PlantProject prj, MetadataSyncHandler handler) { SyncMetadata(prj, SyncType.CheckOutMetadata, handler, false); }
        /// <summary>
        /// Submit copies the resolved local-only and updated settings files into Root.
        /// </summary>
        public void SubmitProjectMetadata(PlantProject prj, string comment, MetadataSyncHandler handler) { SyncMetadata(prj, SyncType.CheckInMetadata, handler, true); }
        /// <summary>
        /// Each guid must name a file item, or the cast throws. conflicts is replaced on each pass,
        /// so only the last, empty, result is returned.
        /// </summary>
        public void DownloadHeadRevision(Project prj, StringCollection guids, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts)
        {
            conflicts = new PnPSyncConflicts();
            foreach (string guid in guids)
            {
                var file = (PnPProjectFile)prj.GetProjectItem(guid);
                DownloadDocVersion(file, GetLatestDocumentVersion(file), null, out conflicts, false, true);
            }
        }

        /// <summary>
        /// The workspace path is the project's own resolved path, so workspace and project folder
        /// are the same place.
        /// </summary>
        public string LocalResolvedFilePath(PnPProjectFile pfile) { return pfile.ResolvedFilePath; }
        public string LocalResolvedFolderPath(PnPProjectFolder pfile) { return pfile.ResolvedFolderPath; }
        public void Dispose() { }
        /// <summary>
        /// The accessors discard every handler, so none of these events can ever reach a
        /// subscriber.
        /// </summary>
        public event NotifyDocumentActivityProgressEventHandler DocProgressEventHandler { add { } remove { } }
        public event UnableToSignInEventHandler UnableToSignIn { add { } remove { } }
        public event FileTransferEventHandler FileTransferHandler { add { } remove { } }

        /// <summary>
        /// Builds the exception each member below throws, with the same code the default service
        /// uses for unsupported calls.
        /// </summary>
        static DocumentServiceException Unused() { return new DocumentServiceException(ErrorCode.NotSupported, null); }

        /// <summary>
        /// Every member from here on throws NotSupported, so a test fails with
        /// DocumentServiceException if the project code reaches one.
        /// </summary>
        public StringCollection ConnectionParameters { get { throw Unused(); } }
        public object GetParameter(string parname) { throw Unused(); }
        public bool IsWorkingFolderEnforced { get { throw Unused(); } }
        public bool IsProductVersionOk(string productName, string productVersion) { throw Unused(); }
        public string RequiredWorkingFolder { get { throw Unused(); } }
        public bool ReadyForUse { get { throw Unused(); } }
        public string Region { get { throw Unused(); } set { throw Unused(); } }
        public bool HasPermissionTo(AccessPermission perm) { throw Unused(); }
        public bool HasLifeCycleStatePermissionTo(DocItem item, LifeCycleAccessPermission perm) { throw Unused(); }
        public string GetProjectStyleFolderURN(string style) { throw Unused(); }
        public string DownloadIsoStyles(DocProject docprj, string localpath) { throw Unused(); }
        public bool ValidateLocalWorkspace() { throw Unused(); }
        public DocProject CheckOutProject(PlantProject prj) { throw Unused(); }
        /// <summary>
        /// Whole-project check-in and undo are not modelled; the tests move settings only through
        /// SubmitProjectMetadata and DownloadProjectMetadata.
        /// </summary>
        public void CheckInProject(PlantProject prj, string comments, MetadataSyncHandler handler) { throw Unused(); }
        public void UndoCheckOutProject(PlantProject prj, MetadataSyncHandler handler, bool bAdmin = false) { throw Unused(); }
        public void ReconcileProjectDatabase(PlantProject prj) { throw Unused(); }
        public ProjectDifferences GetToLocalDiffs(Project prj) { throw Unused(); }
        public void UpdateProjectFiles(PlantProject prj, ChangedFiles files, string comments, MetadataSyncHandler handler) { throw Unused(); }
        public bool IsLocalProjectTheSame(PlantProject prj) { throw Unused(); }
        public void LocalProjectModified(PlantProject prj) { throw Unused(); }
        public DocProject GetDocProject(string path) { throw Unused(); }
        public long GetProjectSize(DocProject prj) { throw Unused(); }
        public Tuple<string, string> GetProjectVersion(PlantProject plantProj) { throw Unused(); }
        public bool ProjectCheckedOutByMe(PlantProject prj) { throw Unused(); }
        public CheckOutByStatus ProjectCheckedOutByType(PlantProject prj) { throw Unused(); }
        public bool IsLocalPlantProjectOutOfSync(PlantProject prj) { throw Unused(); }
        public bool IsLocalProjectOutOfSync(Project prj) { throw Unused(); }
        public DocLogIn LogIn() { throw Unused(); }
        public bool IsLoggedIn() { throw Unused(); }
        public DocLogIn InitializeLogIn(ref string url) { throw Unused(); }
        public bool CompleteLogIn(ref DocLogIn docLogIn) { throw Unused(); }
        public void SignIn(string url) { throw Unused(); }
        public string SignInUrl { get { throw Unused(); } }
        public DocProject[] GetDocProjects() { throw Unused(); }
        public StringCollection GetChildFolders(string vaultDir) { throw Unused(); }
        public bool IsValidDocFolderForPlantProjects(string vaultDir) { throw Unused(); }
        public void ManageProject(PlantProject plantProj) { throw Unused(); }
        public string ProjectName { get { throw Unused(); } }
        public bool SupportCapability(Capabilities capability) { throw Unused(); }
        public DocFolder GetDocFolder(PnPProjectFolder folder) { throw Unused(); }
        public DocFolder GetParentDocFolder(DocFolder folder) { throw Unused(); }
        public DocFolder GetFileDocFolder(DocFile file) { throw Unused(); }
        public void InvalidateCache(bool bDeep) { throw Unused(); }
        public DocFolder[] GetDocFolders(DocFolder parent) { throw Unused(); }
        public void RemoveProjectItem(PnPProjectItem projectItem) { throw Unused(); }
        public void RemoveProjectItem(PnPProjectItem projectItem, bool isRecycle) { throw Unused(); }
        public void RemoveProjectItems(PnPProjectItem[] projectItems, bool isRecycle) { throw Unused(); }
        public void UpdateProjectItemParent(PnPProjectItem projectItem, PnPProjectFolder newparent) { throw Unused(); }
        public void RenameProjectItem(PnPProjectItem projectItem, string name) { throw Unused(); }
        /// <summary>
        /// File check-in throws here, and the tests put files on the server with AddProjectItem
        /// instead.
        /// </summary>
        public void CheckIn(PnPProjectFile projectItem, string comments, bool bKeepCheckedOut, SyncHandler syncHandler, List<ProjectFileAssociation> assoc, out PnPSyncConflicts conflicts) { throw Unused(); }
        public void CheckIn(PnPProjectFile[] projectItems, string comments, bool bKeepCheckedOut, SyncHandler syncHandler, Dictionary<PnPProjectFile, List<ProjectFileAssociation>> assoc, out PnPSyncConflicts conflicts) { throw Unused(); }
        public void UndoCheckOut(PnPProjectFile projectItem, SyncHandler syncHandler, out PnPSyncConflicts conflicts, bool bForce) { throw Unused(); }
        public void Reconcile(PnPProjectFile projectFile, DocFile docfile) { throw Unused(); }
        public bool CheckedOutByMe(DocFile docfile) { throw Unused(); }
        public void ClearLocalCheckOutStatus(PnPProjectFile file) { throw Unused(); }
        public bool WasAddedToServer(PnPProjectItem pitem) { throw Unused(); }
        public bool IsNewDuplicate(PnPProjectFile pfile) { throw Unused(); }
        public bool IsOnSite(PnPProjectFile pfile) { throw Unused(); }
        public string GetFilePath(PnPProjectFile pitem) { throw Unused(); }
        public bool IsCloaked(PnPProjectItem pitem) { throw Unused(); }
        public ProjectFileAssociation[] GetAssociations(PnPProjectFile item, DocVersion ver) { throw Unused(); }
        public DocFile GetDocFile(DocFile dfile, DocVersion ver) { throw Unused(); }
        public DocFile GetDocFile(DocFolder folder, string relath) { throw Unused(); }
        public DocFile[] GetDocFiles(PnPProjectFile[] pitems) { throw Unused(); }
        public DocFile[] GetCheckedOutFiles(PnPProjectFolder folder) { throw Unused(); }
        public void AttachVisualization(PnPProjectFile pfile, string visualizationFile) { throw Unused(); }
        public DocLabel[] FetchLabels() { throw Unused(); }
        public DocRevDef[] GetRevisionDefinitions() { throw Unused(); }
        public string[] GetNextFileRevisionNumber(PnPProjectFile pfile, DocRevDef revdef) { throw Unused(); }
        public string[] GetNextFileRevisionNumber(DocFile docfile, DocRevDef revdef) { throw Unused(); }
        public DocRevision[] SelectDocumentRevisions(PnPProjectFile item, bool bReleased) { throw Unused(); }
        public DocRevision[] SelectDocumentRevisions(DocFile docitem, bool bReleased) { throw Unused(); }
        public DocVersion[] SelectDocumentVersions(PnPProjectFile item) { throw Unused(); }
        public DocVersion[] SelectDocumentVersions(DocFile docitem) { throw Unused(); }
        public void SubmitProjectItems(Project prj, string comments, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { throw Unused(); }
        public void SubmitProjectItems(Project prj, StringCollection guids, string comments, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { throw Unused(); }
        public bool IsLocalFileTheSame(PlantProject prj, string fpath) { throw Unused(); }
        public bool HaveHeadRevisionData(PnPProjectFile pfile) { throw Unused(); }
        public bool HaveHeadRevision(string fpath) { throw Unused(); }
        public bool HaveHeadRevision(DocFile file, string fpath) { throw Unused(); }
        public bool IsHeadRevisionDeleted(PnPProjectFile pfile) { throw Unused(); }
        public bool IsHeadRevisionDeleted(DocFile docfile) { throw Unused(); }
        public bool IsHeadRevisionDeleted(string pfath) { throw Unused(); }
        /// <summary>
        /// Only the overload taking a list of guids downloads head revisions, and these three
        /// overloads throw.
        /// </summary>
        public void DownloadHeadRevision(Project prj, bool bFoldersOnly, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { throw Unused(); }
        public void DownloadHeadRevision(PnPProjectFolder folder, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { throw Unused(); }
        public void DownloadHeadRevision(Project prj, string guid, bool bCreateFiles, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { throw Unused(); }
        public void Submit(Project prj, string notes, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { throw Unused(); }
        public Project.CompressAuditError Audit(Project prj, PnPProjectAuditionEventHandler handler) { throw Unused(); }
        public void Upgrade(PlantProject plantPrj) { throw Unused(); }
        public DocFile SelectDocFile(string caption, List<Tuple<string, string>> flts) { throw Unused(); }
        public Stream GetThumbnail(PnPProjectDrawing dwg) { throw Unused(); }
        public string GetProjectFolderUrl(DocFolder dfolder, PlantProject plantPrj) { throw Unused(); }
        public DocFolder GetDocRecycleBin() { throw Unused(); }
        public void AddSiteMasterDatabaseLink(DocProject project, string projectpart, string Server, string sitemasterdb) { throw Unused(); }
        public void RemoveSiteMasterDatabaseLink(DocProject project, string projectpart, string Server) { throw Unused(); }
        /// <summary>
        /// Throws the same NotSupported code that the first test expects from the default service's
        /// CreateProjectFolder.
        /// </summary>
        public DocFolder CreateProjectFolder(string projectName) { throw Unused(); }
        public void AddNonProjectFile(DocFolder folder, string filename, string comments) { throw Unused(); }
        public DocItem AddProjectFileToFolder(PnPProjectDrawing dwg, string comments, DocFolder folder, bool bSyncMasterDb, SyncHandler syncHandler, out PnPSyncConflicts conflicts) { throw Unused(); }
        public void RemoveFile(DocFolder folder, DocFile file) { throw Unused(); }
        public void ReviseDocFiles(PnPProjectFile[] pfiles, DocRevDef[] revdefs, string[] revnumbers, string comments) { throw Unused(); }
        public void ReviseDocFiles(DocFile[] docfile, DocRevDef[] revdefs, string[] revnumbers, string comments) { throw Unused(); }
        public DocLabel CreateLabel(PlantProject prj, string name) { throw Unused(); }
        public void GetLabel(PlantProject prj, DocLabel label) { throw Unused(); }
        /// <summary>
        /// This last stub, like the others, takes no action before it throws.
        /// </summary>
        public string DownloadNonProjectFile(DocFile dfile, PlantProject plantproj) { throw Unused(); }
    }
}
