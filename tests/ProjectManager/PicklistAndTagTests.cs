/*
 * Exercises the Misc project part's picklists, tag formats, tag registry, project variables, data
 * views, reports and project-file validation. Each test builds a project in a new temporary folder
 * through ProjectFixture and closes it in a finally block. Tests that check persistence save,
 * close, then load Project.xml again with LoadProject and assert on the part read back. The Loaded
 * helper creates and closes a project before loading it, so each test works on a part read back
 * from disk rather than the one built in memory. The class joins the PlantApplication collection,
 * whose definition turns off parallel runs for every class that shares it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.ProjectManager
{
    [Collection("PlantApplication")]
    public class PicklistAndTagTests
    {
        /// <summary>A new project, loaded again in full as a caller opens it.</summary>
        static PlantProject Loaded(string dir)
        {
            // Create returns an open project; closing it before the load means the project handed
            // back is the one read from the folder's Project.xml, not the instance built in
            // memory.
            ProjectFixture.Create(dir).Close();
            return PlantProject.LoadProject(Path.Combine(dir, "Project.xml"), true, "", "");
        }

        /// <summary>Equipment (from pnpbase) with a Tag column, and Pump derived from it.</summary>
        static PnPTable AddPumpClasses(Project part)
        {
            // Equipment derives from the PnPBase table and adds a Tag string column of length 255;
            // Pump derives from Equipment and adds no columns of its own. This lets the tests show
            // that Tag and tag formats are found on Pump through its base class.
            PnPDatabase db = part.DataLinksManager.GetPnPDatabase();
            PnPTable equipment = new PnPTable("Equipment", db.Tables[PnPDatabase.PnPBase], true);
            equipment.Columns.Add(new PnPColumn("Tag", typeof(string), 255));
            db.Tables.Add(equipment);
            // Pump is built from the Equipment table object, so Equipment has to be created and
            // added first.
            PnPTable pump = new PnPTable("Pump", equipment, false);
            db.Tables.Add(pump);
            // The Pump table is returned so callers can look its rows up by id and read their Tag
            // values.
            return pump;
        }

        /// <summary>
        /// Builds a StringCollection from the arguments in the order given, for calls that take
        /// parallel collections of column names and values, such as CreateLinkSetProperties.
        /// </summary>
        static StringCollection S(params string[] values)
        {
            StringCollection c = new StringCollection();
            c.AddRange(values);
            return c;
        }

        [Fact]
        public void Picklists_AreWrittenReloadedAndSavedWithTheProject()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = Loaded(dir);
            try
            {
                Project part = p.ProjectParts["Misc"];
                // The list is added as Fluids and then reached as fluids, so lookup by list name
                // is expected to ignore case.
                part.Picklists.Add("Fluids", "Fluids");
                part.Picklists["fluids"].Add("W", "Water");
                part.Picklists["Fluids"].Add("S", "Steam");
                // Removing an item that is present returns true; removing a list that does not
                // exist returns false rather than throwing.
                Assert.True(part.Picklists["Fluids"].Remove("S"));
                Assert.False(part.Picklists.Remove("Unknown"));

                // A symbol picklist named like a class and property pair; once added to the part,
                // a rule of the same name, Valve.Kind, is expected in part.Rules.
                PnPPicklist symbols = new PnPPicklist(Project.PicklistSymbol, "Valve.Kind", "", false, -1);
                symbols.Add("Gate", "GateStyle", true);
                part.Picklists.Add(symbols, false);
                Assert.True(part.Rules.Contains("Valve.Kind"));

                // After reloading, Fluids must hold only Water, since Steam was removed, and the
                // gate item keeps its symbol; looking it up as gate shows item values also match
                // without regard to case.
                part.ReloadPicklists();
                PnPPicklistItem water = Assert.Single(part.Picklists["Fluids"]);
                Assert.Equal("Water", water.Description);
                Assert.Equal("GateStyle", part.Picklists["Valve.Kind"]["gate"].Symbol);

                // The list object is kept before its removal so the test can show that a list no
                // longer in the project refuses new items: Add returns null instead of an item.
                PnPPicklist fluids = part.Picklists["Fluids"];
                Assert.True(part.Picklists.Remove("Fluids"));
                Assert.Null(fluids.Add("O", "Oil", false)); // its list is gone from the project
                // Saved after Fluids is gone, so the reload below must find Valve.Kind as the only
                // list, holding its single Gate item.
                p.Save();
            }
            finally { p.Close(); }

            PlantProject again = PlantProject.LoadProject(Path.Combine(dir, "Project.xml"), true, "", "");
            try
            {
                Project part = again.ProjectParts["Misc"];
                Assert.Equal(new[] { "Valve.Kind" }, part.Picklists.Select(l => l.Name));
                Assert.Equal("Gate", part.Picklists["Valve.Kind"].Single().Value);
            }
            finally { again.Close(); }
        }

        [Fact]
        public void TagFormats_AreFoundForAClassAndItsBaseClasses()
        {
            PlantProject p = Loaded(ProjectFixture.NewFolder());
            try
            {
                Project part = p.ProjectParts["Misc"];
                AddPumpClasses(part);
                // The hierarchy of Pump lists the class itself first and then its base Equipment;
                // PnPBase is not part of the expected list.
                Assert.Equal(new[] { "Pump", "Equipment" }, part.GetNamesInClassHierarchy("Pump").Cast<string>());
                Assert.True(part.SetTagFormat("EquipmentTag", "E-[Number]", "Equipment", true));
                Assert.True(part.SetTagFormat("PumpTag", "P-[Number]", "Pump", true));
                // A format with an empty class name is refused with false.
                Assert.False(part.SetTagFormat("NoClass", "X", "", true));

                // With the second argument true the formats of base classes are included, giving
                // EquipmentTag before PumpTag; with false only the formats set on Pump itself come
                // back. An unknown class gives an empty collection, not null.
                Assert.Equal(new[] { "EquipmentTag", "PumpTag" }, part.GetTagFormats("Pump", true).Cast<string>());
                Assert.Equal(new[] { "PumpTag" }, part.GetTagFormats("Pump", false).Cast<string>());
                Assert.Empty(part.GetTagFormats("NoSuchClass", true));

                string value, className;
                // GetTagFormat returns the stored format string and the class it was set on
                // through its out parameters.
                Assert.True(part.GetTagFormat("PumpTag", out value, out className));
                Assert.Equal("P-[Number]", value);
                Assert.Equal("Pump", className);
                // Setting a format name that already exists replaces its value and still returns
                // true.
                Assert.True(part.SetTagFormat("PumpTag", "PU-[Number]", "Pump", true));
                Assert.True(part.GetTagFormat("PumpTag", out value, out className));
                Assert.Equal("PU-[Number]", value);

                // Deleting returns true only the first time; after that the format can no longer
                // be read.
                Assert.True(part.DeleteTagFormat("PumpTag", true));
                Assert.False(part.DeleteTagFormat("PumpTag", true));
                Assert.False(part.GetTagFormat("PumpTag", out value, out className));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void TagRegistry_ADuplicateTagFromACopiedDrawingIsGivenToTheCopy()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = Loaded(dir);
            // Errors raised by the project are gathered here so the audit at the end can be
            // checked through the plant project's ErrorOccurred event.
            List<string> errors = new List<string>();
            p.ErrorOccurred += (s, e) => errors.Add(e.Message);
            try
            {
                Project part = p.ProjectParts["Misc"];
                PnPTable pump = AddPumpClasses(part);
                // The registry is created and the Tag column of Equipment enlisted in it. Lookups
                // by table and column name ignore case (equipment, TAG); Pump finds its tag column
                // through its base Equipment, while PnPBase has none and gives null.
                part.CreateTagRegistry("PnPTagRegistry");
                part.EnlistColumnInTagRegistry("PnPTagRegistry", "Equipment", "Tag");
                Assert.Equal("PnPTagRegistry", part.GetTagRegistryName("equipment", "TAG"));
                Assert.Equal("Tag", part.TagColumnNameForTable("Pump"));
                Assert.Null(part.TagColumnNameForTable(PnPDatabase.PnPBase));

                // a drawing with a pump P-1, and its data copy
                DataLinksManager dlm = part.DataLinksManager;
                string aFile = Path.Combine(dir, "a.dwg");
                // A new drawing database with its default objects, registered with the data links
                // manager under a.dwg before any rows are linked to it.
                Database a = new Database(true, true);
                dlm.AddDrawing(a, aFile, true);
                ObjectId id;
                using (Transaction tr = a.TransactionManager.StartTransaction())
                {
                    // An Xrecord stored in the named objects dictionary gives the drawing an
                    // object id to link the Pump row to.
                    DBDictionary nod = (DBDictionary)tr.GetObject(a.NamedObjectsDictionaryId, OpenMode.ForWrite);
                    id = nod.SetAt("pump", new Xrecord());
                    tr.Commit();
                }
                // Creates a Pump row linked to that object with Tag P-1 and returns its row id,
                // kept as original for the checks after the conflict.
                int original = dlm.CreateLinkSetProperties(id, "Pump", S("Tag"), S("P-1"));
                // Changes are accepted and the drawing updated before saving, so the saved a.dwg
                // carries the link to the P-1 row.
                dlm.AcceptChanges();
                PnPSyncConflicts conflicts = null;
                dlm.UpdateDrawing(a, aFile, ref conflicts);
                a.SaveAs(aFile, DwgVersion.Current);

                // its copy added to the project brings a second P-1
                string bFile = Path.Combine(dir, "b.dwg");
                // b.dwg is a file copy of a.dwg, so adding it to the project brings in a second
                // object tagged P-1.
                File.Copy(aFile, bFile);
                bool exists = false, illegalXrefs = false;
                PnPRowIdArray outOfSync;
                conflicts = null;
                // conflicts is set to null before the call; the call fills it with what
                // synchronization found.
                part.AddPnPDrawingFile(bFile, null, "", ref exists, ref illegalXrefs, ref conflicts, out outOfSync);
                // Exactly one conflict is expected, with status DLM_DUPLICATED_TAG; its data names
                // the duplicate value P-1 and the new row, whose tag now reads P-1? while the
                // original keeps P-1.
                PnPSyncConflict conflict = Assert.Single(conflicts);
                Assert.Equal(DataLinksManager.DLM_DUPLICATED_TAG, conflict.Status);
                TagConflictData data = (TagConflictData)conflict.Data;
                Assert.Equal("P-1", data.TagValue);
                Assert.Equal("P-1?", pump.Rows.Find(data.RowId)["Tag"]);

                // Overriding in favor of the target gives P-1 to the copied row and moves the
                // question mark onto the original row, so exactly one row holds P-1 afterwards.
                part.OverrideTargetConflictTags(conflicts);
                Assert.Equal("P-1", pump.Rows.Find(data.RowId)["Tag"]);
                Assert.Equal("P-1?", pump.Rows.Find(original)["Tag"]);

                // a duplicate found by the registry's audit reaches the plant project's listeners
                errors.Clear();
                // Setting the original back to P-1 puts a duplicate into the data; the audit
                // reports it through ErrorOccurred, and the test expects two messages that mention
                // P-1.
                pump.Rows.Find(original)["Tag"] = "P-1";
                dlm.AuditTagRegistry("PnPTagRegistry");
                Assert.Equal(2, errors.Count(m => m.Contains("P-1")));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void ProjectVariables_AreSetAndFoundByNameOrPattern()
        {
            PlantProject p = Loaded(ProjectFixture.NewFolder());
            try
            {
                Project part = p.ProjectParts["Misc"];
                string value;
                // A variable that was never set reads false.
                Assert.False(part.GetProjectVariable("Unit", out value));
                Assert.True(part.SetProjectVariable("Unit", "mm"));
                Assert.True(part.GetProjectVariable("Unit", out value));
                Assert.Equal("mm", value);

                // One call overwrites Unit with in and adds two more variables.
                part.SetProjectVariables(new Dictionary<string, string> { { "Unit", "in" }, { "ProjArea", "A1" }, { "ProjSite", "S1" } });
                Assert.True(part.GetProjectVariable("Unit", out value));
                Assert.Equal("in", value);
                // The % in the pattern acts as a wildcard for the rest of the name: Proj% matches
                // ProjArea and ProjSite but not Unit. Keys are sorted before comparing because the
                // dictionary's order is not part of the check.
                Dictionary<string, string> found = part.GetProjectVariables("Proj%");
                Assert.Equal(new[] { "ProjArea", "ProjSite" }, found.Keys.OrderBy(k => k));
                Assert.Equal("S1", found["ProjSite"]);
                // A pattern with no match gives an empty dictionary rather than null.
                Assert.Empty(part.GetProjectVariables("Nothing%"));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void DataViewsAndReports_AreSavedInThePartFile()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = Loaded(dir);
            string report = Path.Combine(dir, "Pumps.xml");
            // A real report file is written so Pump list can resolve to this path after the
            // reload; Other.xml is never created.
            File.WriteAllText(report, "<Report/>");
            try
            {
                Project part = p.ProjectParts["Misc"];
                // After the reload only the view's class name and its single column are checked.
                ProjectDataView view = new ProjectDataView { Name = "Pumps", ClassName = "Pump", Filter = "Tag like 'P%'" };
                view.Columns.Add("Tag");
                part.Views.Add(view);

                // Report names are unique without regard to case: PUMP LIST is refused while Pump
                // list exists.
                Assert.True(part.AddReport("Pump list", report, true));
                Assert.False(part.AddReport("PUMP LIST", report, false));
                Assert.True(part.AddReport("Other", Path.Combine(dir, "Other.xml"), false));
                // a report whose file is missing is looked for in the host's folder
                Assert.EndsWith("Other.xml", part.GetReportResolvedPathName("Other"));
                // The resolved path keeps the file name but is not the path inside the project
                // folder, where Other.xml does not exist.
                Assert.NotEqual(Path.Combine(dir, "Other.xml"), part.GetReportResolvedPathName("Other"));
                // Erasing matches the name without regard to case and returns false once the
                // report is gone.
                Assert.True(part.EraseReport("other"));
                Assert.False(part.EraseReport("other"));
                // Views and reports are saved with the part; the reload below checks both.
                p.Save();
            }
            finally { p.Close(); }

            PlantProject again = PlantProject.LoadProject(Path.Combine(dir, "Project.xml"), true, "", "");
            try
            {
                Project part = again.ProjectParts["Misc"];
                ProjectDataView view = Assert.Single(part.Views);
                Assert.Equal("Pump", view.ClassName);
                Assert.Equal(new[] { "Tag" }, view.Columns);

                Assert.Equal(new[] { "Pump list" }, part.GetReportNames().Cast<string>());
                // The report file lies in the project folder, so its stored file name and relative
                // path are both Pumps.xml, while the resolved path gives back the full path
                // written earlier.
                Assert.Equal("Pumps.xml", part.GetReportFileName("pump list"));
                Assert.Equal("Pumps.xml", part.GetReportRelativePathName("Pump list"));
                Assert.Equal(report, part.GetReportResolvedPathName("Pump list"));
                Assert.True(part.IsReportSystem("Pump list"));
                Assert.NotNull(part.FindReport("PUMP LIST"));
                // An unknown report name gives null rather than throwing.
                Assert.Null(part.GetReportFileName("Missing"));
            }
            finally { again.Close(); }
        }

        [Fact]
        public void ProjectFileValidation_NeedsAllProjectElements()
        {
            PlantProject p = Loaded(ProjectFixture.NewFolder());
            try
            {
                Project part = p.ProjectParts["Misc"];
                // The freshly loaded part passes the project-file check.
                Assert.True(part.IsValidProjectFile());
                XmlDocument doc = new XmlDocument();
                // ProjectName must hold non-blank text: the document fails while the name is a
                // single space and passes once it holds P, while an empty DataCacheFile element is
                // accepted as is.
                doc.LoadXml("<Project><ProjectName> </ProjectName><ProjectFiles><DataCacheFile/></ProjectFiles></Project>");
                Assert.False(part.HasAllProjectElements(doc));
                doc.DocumentElement["ProjectName"].InnerText = "P";
                Assert.True(part.HasAllProjectElements(doc));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void NewProjectFromATemplate_GetsItsPicklistsVariablesTagFormatsAndRegistries()
        {
            // The template is a project on disk whose Misc part gets pump classes, a picklist, a
            // variable, a tag format and a tag registry, then is saved before CreateProject copies
            // from it.
            PlantProject template = Loaded(ProjectFixture.NewFolder());
            string dir = ProjectFixture.NewFolder();
            try
            {
                Project part = template.ProjectParts["Misc"];
                AddPumpClasses(part);
                part.Picklists.Add("Fluids", "Fluids");
                part.Picklists["Fluids"].Add("W", "Water");
                part.SetProjectVariable("Unit", "mm");
                part.SetTagFormat("PumpTag", "P-[Number]", "Pump", true);
                part.CreateTagRegistry("PnPTagRegistry");
                part.EnlistColumnInTagRegistry("PnPTagRegistry", "Equipment", "Tag");
                template.Save();
                // The new project is closed at once; the checks run on a fresh load of its
                // Project.xml after the template has been closed.
                PlantProject.CreateProject("New", "from template", dir, false, new Dictionary<string, string>(),
                                           new Dictionary<string, PnPDatabaseLink>(), template).Close();
            }
            finally { template.Close(); }

            PlantProject p = PlantProject.LoadProject(Path.Combine(dir, "Project.xml"), true, "", "");
            try
            {
                Project part = p.ProjectParts["Misc"];
                // Each kind of template setting is expected on the new part: the picklist item,
                // the variable, the format with its class, and the registry holding Equipment.Tag.
                Assert.Equal("Water", part.Picklists["Fluids"]["W"].Description);
                string value, className;
                Assert.True(part.GetProjectVariable("Unit", out value));
                Assert.Equal("mm", value);
                Assert.True(part.GetTagFormat("PumpTag", out value, out className));
                Assert.Equal("Pump", className);
                Assert.Equal("PnPTagRegistry", part.GetTagRegistryName("Equipment", "Tag"));
            }
            finally { p.Close(); }
        }
    }
}
