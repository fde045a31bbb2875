/*
 * Tests the Misc part's property calls: the generic category and property API, project and drawing
 * property metadata and values, custom, autogen and history data of drawings, file name formats,
 * display names, general settings, and report and validation states. Each test creates a project
 * in a new folder and closes it in finally. Drawing tests first add an empty saved drawing through
 * AddDrawing and use the returned guid as the key for all data of that drawing. Persistence tests
 * save the part, close the project and load Project.xml again before asserting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.ProjectManager
{
    [Collection("PlantApplication")]
    public class PropertyTests
    {
        static Project Part(PlantProject p)
        {
            // Every test works on Misc, the only part the fixture creates.
            return p.ProjectParts["Misc"];
        }

        // Adds a drawing made in the host stand-in, as the example does; returns its guid.
        static string AddDrawing(Project part, string dir, string name)
        {
            // A new database with default objects is saved to name.dwg and disposed before the
            // file is added by path; the exists and illegal-xrefs flags are passed by reference
            // and not read afterwards.
            string dwg = Path.Combine(dir, name + ".dwg");
            using (Database db = new Database(true, true))
                db.SaveAs(dwg, DwgVersion.Current);
            bool exists = false, illegalXrefs = false;
            return part.AddPnPDrawingFile(dwg, null, name, ref exists, ref illegalXrefs);
        }

        [Fact]
        public void GenericApi_AddsQueriesAndRemovesCategoriesAndProperties()
        {
            PlantProject p = ProjectFixture.Create(ProjectFixture.NewFolder());
            Project part = Part(p);
            try
            {
                // A second AddCategory with the same name returns false; category lookups ignore
                // case (site).
                Assert.True(part.AddCategory(CategoryType.eProject, "Site", false));
                Assert.False(part.AddCategory(CategoryType.eProject, "Site", false));
                Assert.True(part.AddProperty(CategoryType.eProject, "Site", "Area", "North", false));
                Assert.True(part.IsCategoryExists(CategoryType.eProject, "site"));
                Assert.True(part.IsPropertyExists(CategoryType.eProject, "Site", "Area"));
                string value;
                Assert.True(part.GetPropertyValue(CategoryType.eProject, "Site", "Area", out value));
                Assert.Equal("North", value);
                Assert.Contains("Site", part.GetCategoryNames(CategoryType.eProject));
                // GetCategoryDetails gives the category's properties as name and value pairs.
                Assert.Contains(new KeyValuePair<string, string>("Area", "North"), part.GetCategoryDetails(CategoryType.eProject, "Site"));

                // The same calls work for drawing categories; the value given is read back
                // unchanged.
                Assert.True(part.AddCategory(CategoryType.eDrawing, "Process", false));
                Assert.True(part.AddProperty(CategoryType.eDrawing, "Process", "Pressure", "design pressure", false));
                Assert.True(part.GetPropertyValue(CategoryType.eDrawing, "Process", "Pressure", out value));
                Assert.Equal("design pressure", value);

                Assert.True(part.RemoveProperty(CategoryType.eProject, "Site", "Area"));
                Assert.False(part.IsPropertyExists(CategoryType.eProject, "Site", "Area"));
                // Removing a category also removes its properties, as the last check shows.
                Assert.True(part.RemoveCategory(CategoryType.eDrawing, "Process"));
                Assert.False(part.IsCategoryExists(CategoryType.eDrawing, "Process"));
                Assert.False(part.IsPropertyExists(CategoryType.eDrawing, "Process", "Pressure"));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void GenericApi_PropertyOfAMissingPicklistIsRefused()
        {
            PlantProject p = ProjectFixture.Create(ProjectFixture.NewFolder());
            try
            {
                // For a picklist category the list must exist: the property is refused and no
                // category is left behind.
                Assert.False(Part(p).AddProperty(CategoryType.ePickList, "NoSuchList", "A", "a", false));
                Assert.False(Part(p).IsCategoryExists(CategoryType.ePickList, "NoSuchList"));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void ProjectProperties_KeepMetadataAndValuesAcrossSaveAndReload()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = ProjectFixture.Create(dir);
            Project part = Part(p);
            // The category and property are defined before a value can be set on them.
            Assert.True(part.AddProjectCategory(new ProjectCategory("Site", "Site data")));
            Assert.True(part.AddProjectProperty(new ProjectProperty("Site", "Area", "Plot area", "area in m2")));
            Assert.True(part.SetProjectPropertyValue("Site", "Area", "1200"));
            // Setting General.Project_Description also changes the plant project's Description.
            Assert.True(part.SetProjectPropertyValue("General", "Project_Description", "new description"));
            Assert.Equal("new description", p.Description);
            // Only the part is saved here; the reload shows that metadata, value and description
            // were all written.
            part.Save();
            p.Close();

            PlantProject q = PlantProject.LoadProject(Path.Combine(dir, "Project.xml"), true, "", "");
            part = Part(q);
            try
            {
                Assert.Contains(part.GetProjectCategoryMetadata(), c => c.Name == "Site" && c.DisplayName == "Site data");
                ProjectProperty prop = part.GetProjectPropertyMetadata("Site", "Area");
                Assert.Equal("Plot area", prop.DisplayName);
                Assert.Equal("area in m2", prop.Description);
                Assert.Equal("1200", part.GetProjectPropertyValue(prop));
                Assert.Equal("new description", part.ProjectDescription);

                // Removing the category by name, with an empty display name, also removes its
                // property, so removing the property afterwards returns false.
                Assert.True(part.RemoveProjectCategory(new ProjectCategory("Site", "")));
                Assert.False(part.ProjectCategoryExists("Site"));
                Assert.False(part.IsProjectPropertyExist(new ProjectProperty("Site", "Area")));
                Assert.False(part.RemoveProjectProperty(new ProjectProperty("Site", "Area")));
            }
            finally { q.Close(); }
        }

        [Fact]
        public void DrawingProperties_DefineSetReadAndRemoveForAnAddedDrawing()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = ProjectFixture.Create(dir);
            Project part = Part(p);
            try
            {
                // Drawing values are keyed by the guid that AddPnPDrawingFile returned.
                string guid = AddDrawing(part, dir, "Area1");
                Assert.True(part.AddDrawingCategory(new DrawingCategory("Process", "Process data")));
                // Category lookup ignores case (process).
                Assert.True(part.DrawingCategoryExists("process"));
                Assert.True(part.AddDrawingProperty(new DrawingProperty("Process", "Pressure", "Pressure", "design")));
                // UpdateDrawingProperty replaces the display name and description of an existing
                // property; once the property is removed it returns false, as checked at the end.
                Assert.True(part.UpdateDrawingProperty(new DrawingProperty("Process", "Pressure", "Design pressure", "in bar")));
                DrawingProperty meta = part.GetDrawingPropertyMetadata("Process", "Pressure");
                Assert.Equal("Design pressure", meta.DisplayName);
                Assert.Equal("in bar", meta.Description);

                // Values set through SetDrawingPropertyValue and SetDrawingProperties are accepted
                // with AcceptDrawingProperties and then read back per category.
                Assert.True(part.SetDrawingPropertyValue(guid, "Process", "Pressure", "10"));
                part.SetDrawingProperties(guid, "General", new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("DWG_Title", "Area one") });
                Assert.True(part.AcceptDrawingProperties(guid));
                string value;
                Assert.True(part.GetDrawingPropertyValue(guid, "Process", "Pressure", out value));
                Assert.Equal("10", value);
                Assert.Contains(new KeyValuePair<string, string>("Pressure", "10"), part.GetDrawingProperties(guid, "Process"));
                Assert.Contains(new KeyValuePair<string, string>("DWG_Title", "Area one"), part.GetDrawingProperties(guid, "General"));

                // After the property is removed its value can no longer be read.
                Assert.True(part.RemoveDrawingProperty(new DrawingProperty("Process", "Pressure")));
                Assert.False(part.GetDrawingPropertyValue(guid, "Process", "Pressure", out value));
                Assert.False(part.UpdateDrawingProperty(new DrawingProperty("Process", "Pressure", "x", "y")));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void DrawingCustomProperties_SetReplaceAndRemove()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = ProjectFixture.Create(dir);
            Project part = Part(p);
            try
            {
                // CreateDrawingCustomPropertiesTable returns false on a new project.
                Assert.False(part.CreateDrawingCustomPropertiesTable());
                string guid = AddDrawing(part, dir, "Area1");
                // Two properties are set, then a single one named REV: the second call replaces
                // the whole set, so only one property, with value B, remains.
                Assert.True(part.SetDrawingCustomProperties(guid, new List<DrawingCustomProperty> {
                    new DrawingCustomProperty { Name = "Rev", Description = "revision", Value = "A" },
                    new DrawingCustomProperty { Name = "Owner", Value = "Ann" } }));
                Assert.True(part.SetDrawingCustomProperties(guid, new List<DrawingCustomProperty> {
                    new DrawingCustomProperty { Name = "REV", Description = "revision", Value = "B" } }));
                DrawingCustomProperty[] props = part.GetDrawingCustomProperties(guid);
                Assert.Single(props);
                Assert.Equal("B", props[0].Value);
                // A null list is refused with false.
                Assert.False(part.SetDrawingCustomProperties(guid, null));

                part.RemoveDrawingCustomProperties(guid);
                Assert.Empty(part.GetDrawingCustomProperties(guid));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void AutogenProperties_CountProjectAndDrawingNumbers()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = ProjectFixture.Create(dir);
            Project part = Part(p);
            try
            {
                // With LastUsed 7 and Increment 2 the next value is 7 + 2 = 9, and asking for it
                // stores 9 as the last used value, as GetProjectAutogenPropertyValue then shows.
                // Key lookup ignores case (seq).
                Assert.True(part.SetProjectAutogenProperty(new AutogenProperty { Key = "Seq", Description = "sequence", LastUsed = 7, Increment = 2 }));
                int next, last, inc;
                Assert.True(part.GetProjectAutogenNextValue("seq", out next));
                Assert.Equal(9, next);
                Assert.True(part.GetProjectAutogenPropertyValue("Seq", out last, out inc));
                Assert.Equal(9, last);
                Assert.Equal(2, inc);
                System.Collections.Specialized.StringCollection keys;
                // true gives the project keys, holding Seq; false, used further down, gives the
                // drawing keys, holding Line.
                Assert.True(part.GetAutogenPropertyKeys(true, out keys));
                Assert.Contains("Seq", keys.Cast<string>());

                string guid = AddDrawing(part, dir, "Area1");
                // Drawing counters work the same way: 100 + 10 = 110, stored back as the last used
                // value.
                part.SetDrawingAutogenProperties(guid, new List<AutogenProperty> { new AutogenProperty { Key = "Line", LastUsed = 100, Increment = 10 } });
                Assert.True(part.GetDrawingAutogenNextValue(guid, "Line", out next));
                Assert.Equal(110, next);
                Assert.True(part.GetDrawingAutogenPropertyValue(guid, "Line", out last, out inc));
                Assert.Equal(110, last);

                // Drawing autogen metadata is defined at project level; updating a key that was
                // never added returns false.
                Assert.True(part.AddProjectDrawingAutogenMetadata(new AutogenProperty { Key = "Line", Description = "line" }));
                Assert.True(part.UpdateProjectDrawingAutogenMetadata(new AutogenProperty { Key = "Line", Description = "line number" }));
                Assert.False(part.UpdateProjectDrawingAutogenMetadata(new AutogenProperty { Key = "NoSuchKey" }));
                Assert.True(part.HasDefinedDrawingAutogenProperties);
                Assert.Equal("line number", part.GetProjectDrawingAutogenMetadata().Single().Description);
                Assert.True(part.GetAutogenPropertyKeys(false, out keys));
                Assert.Equal(new[] { "Line" }, keys.Cast<string>());

                // After removal the project counter can no longer be advanced.
                Assert.True(part.RemoveProjectAutogenProperty("Seq"));
                Assert.False(part.GetProjectAutogenNextValue("Seq", out next));
                part.RemoveDrawingAutogenProperties(guid);
                Assert.Empty(part.GetDrawingAutogenProperties(guid));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void DrawingHistory_StatusesAndEntries()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = ProjectFixture.Create(dir);
            Project part = Part(p);
            try
            {
                // A new project starts with nine history statuses, and an added status goes to the
                // end of the list.
                Assert.Equal(9, part.DrawingHistoryStatuses.Count);
                part.AddDrawingHistoryStatus("Approved");
                Assert.Equal("Approved", part.DrawingHistoryStatuses.Last().Name);
                Assert.False(part.IsDrawingHistoryStatusInUse("Approved"));
                // Older project files record the status of each drawing in the part's XML.
                part.DocumentElement.SelectSingleNode("PnPDrawingFiles").InnerXml = "<File><DrawingHistory status=\"Approved\" /></File>";
                // The File element written above makes Approved count as in use.
                Assert.True(part.IsDrawingHistoryStatusInUse("Approved"));

                string guid = AddDrawing(part, dir, "Area1");
                DateTime start = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Local);
                // The call returns a non-empty id for the new entry, used as the key for updating
                // and removing it.
                string hist = part.AddDrawingHistoryEntry(guid, new DrawingHistoryEntry(null, "ann", start, start.AddDays(1), "In progress", "first"));
                Assert.False(string.IsNullOrEmpty(hist));
                // The update carries only a new status; the empty author and DateTime.MinValue
                // dates leave the stored author and dates unchanged, as the assertions below show.
                part.UpdateDrawingHistoryEntry(hist, new DrawingHistoryEntry(null, "", DateTime.MinValue, DateTime.MinValue, "Final", ""));
                DrawingHistoryEntry e = part.GetDrawingHistoryEntries(guid).Single();
                Assert.Equal("ann", e.Author);
                Assert.Equal("Final", e.Status);
                Assert.Equal(start, e.StartDate);
                Assert.Equal(start.AddDays(1), e.EndDate);

                // After removal the id finds nothing, and a null drawing guid gives null rather
                // than an empty list.
                part.RemoveDrawingHistoryEntry(hist, false);
                Assert.Null(part.GetDrawingHistoryEntry(hist));
                Assert.Null(part.GetDrawingHistoryEntries(null));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void FileNameFormats_AddUpdateRemoveInOrder()
        {
            PlantProject p = ProjectFixture.Create(ProjectFixture.NewFolder());
            Project part = Part(p);
            try
            {
                // CreateFileNameFormatTable also returns false on a new project.
                Assert.False(part.CreateFileNameFormatTable());
                var area = new FileNameFormat(0, "Area", "Text", 3, "-", false);
                var unit = new FileNameFormat(0, "Unit", "Number", 2, "", false);
                // An entry with an empty name is added but does not show in GetFileFormatNames,
                // which lists Area and Unit in the order added.
                var unnamed = new FileNameFormat(0, "", "Text", 1, "", false);
                part.AddFileFormatEntry(area);
                part.AddFileFormatEntry(unit);
                part.AddFileFormatEntry(unnamed);
                Assert.Equal(new[] { "Area", "Unit" }, part.GetFileFormatNames().Select(f => f.Name));

                // The same Area object is changed and passed back; reading it again shows the new
                // length and name type.
                area.Length = 4;
                area.NameType = FileNameFormatNameType.SelectionList;
                part.UpdateFileFormatEntry(area);
                FileNameFormat read = part.GetFileFormatNames().First();
                Assert.Equal(4, read.Length);
                Assert.Equal(FileNameFormatNameType.SelectionList, read.NameType);

                // Removing one entry leaves the rest; RemoveAllFileFormatNames empties the list.
                part.RemoveFileFormatEntry(unit);
                Assert.Equal(new[] { "Area" }, part.GetFileFormatNames().Select(f => f.Name));
                part.RemoveAllFileFormatNames();
                Assert.Empty(part.GetFileFormatNames());
            }
            finally { p.Close(); }
        }

        [Fact]
        public void DisplayNames_ComeFromTheStringTableOrTheDisplayNameAttribute()
        {
            PlantProject p = ProjectFixture.Create(ProjectFixture.NewFolder());
            Project part = Part(p);
            try
            {
                PnPDatabase db = part.DataLinksManager.GetPnPDatabase();
                PnPTable drawings = db.Tables["PnPDrawings"];
                // A localized string for table PnPDrawings and column Title becomes that column's
                // display name in all three lookups; an unknown table and column fall back to the
                // column name given.
                p.GetStringTableReader().SetLocalizedString(AppStringTableReader.StringTableType.PROJECT, "PnPDrawings", "Title", "Drawing title");
                Assert.Equal("Drawing title", part.GetColumnDisplayName(drawings, "Title"));
                Assert.Contains("Drawing title", part.GetAllColumnDisplayNames("PnPDrawings").Cast<string>());
                Assert.Equal("Drawing title", part.GetUniqueColumnDisplayName("PnPDrawings", "Title"));
                Assert.Equal("NoSuchColumn", part.GetUniqueColumnDisplayName("NoSuchTable", "NoSuchColumn"));
                // A General drawing property with a display name supplies the display name of the
                // Area column, with no string table entry.
                part.AddDrawingProperty(new DrawingProperty("General", "Area", "Plant area", ""));
                Assert.Equal("Plant area", part.GetColumnDisplayName(drawings, "Area"));

                // With a null column the string becomes the class display name; an unknown class
                // falls back to its own name.
                p.GetStringTableReader().SetLocalizedString(AppStringTableReader.StringTableType.PROJECT, "PnPDrawings", null, "Drawings");
                Assert.Equal("Drawings", part.GetClassDisplayName("PnPDrawings"));
                Assert.Equal("Drawings", part.GetUniqueClassDisplayName("PnPDrawings"));
                Assert.Equal("NoSuchClass", part.GetClassDisplayName("NoSuchClass"));
            }
            finally { p.Close(); }
        }

        [Fact]
        public void GeneralSettings_AreWrittenToTheProjectXml()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = ProjectFixture.Create(dir);
            Project part = Part(p);
            // Setting eFileClose and then eUnknown still reloads as eFileClose, so eUnknown does
            // not overwrite the stored value.
            part.WorkHistoryPromptType = WorkHistoryPromptType.eFileClose;
            part.WorkHistoryPromptType = WorkHistoryPromptType.eUnknown;
            // The annotation offset starts at 1.0 on a new part, and 2.5 survives save and reload.
            Assert.Equal(1.0f, part.AnnotationOffsetDistance);
            part.AnnotationOffsetDistance = 2.5f;
            part.Save();
            p.Close();

            PlantProject q = PlantProject.LoadProject(Path.Combine(dir, "Project.xml"), true, "", "");
            try
            {
                Assert.Equal(WorkHistoryPromptType.eFileClose, Part(q).WorkHistoryPromptType);
                Assert.Equal(2.5f, Part(q).AnnotationOffsetDistance);
            }
            finally { q.Close(); }
        }

        [Fact]
        public void ReportErrorAndValidationStates_AreSetAndRead()
        {
            PlantProject p = ProjectFixture.Create(ProjectFixture.NewFolder());
            Project part = Part(p);
            try
            {
#pragma warning disable 618
                // Warning 618, for obsolete members, is off around these calls. A state set by
                // enum reads back by the string sizeMismatch, and one set as circle reads back as
                // eCircle.
                Assert.True(part.SetReportErrorState(ReportErrorState.eSizeMismatch, false));
                Assert.False(part.GetReportErrorStateString("sizeMismatch"));
                Assert.False(part.GetReportErrorState(ReportErrorState.eSizeMismatch));
                Assert.True(part.SetReportErrorStateString("circle", true));
                Assert.True(part.GetReportErrorState(ReportErrorState.eCircle));
                // An integer cast to the enum reads false here.
                Assert.False(part.GetReportErrorState((ReportErrorState)99));
#pragma warning restore 618
                // A string key outside the named states can still be set and read back.
                Assert.True(part.SetReportErrorStateString("{0D0C5B4E-1111-4C5E-9A11-22AA33BB44CC}", true));
                Assert.True(part.GetReportErrorStateString("{0D0C5B4E-1111-4C5E-9A11-22AA33BB44CC}"));

                // eReport reads true before it is ever set; setting it false is read back, and a
                // cast integer value is refused with false.
                Assert.True(part.SetValidationState(ValidationState.eLoadProject, true));
                Assert.True(part.GetValidationState(ValidationState.eLoadProject));
                Assert.True(part.GetValidationState(ValidationState.eReport));
                Assert.True(part.SetValidationState(ValidationState.eReport, false));
                Assert.False(part.GetValidationState(ValidationState.eReport));
                Assert.False(part.SetValidationState((ValidationState)3, true));
            }
            finally { p.Close(); }
        }
    }
}
