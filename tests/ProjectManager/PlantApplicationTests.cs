/*
 * Checks the static PlantApplication: switching the current project, the order in which its events
 * fire, part lookup through the current project, the remembered default project path, and the
 * isometric folder helper that reads from the current project. Because this state is static and
 * shared, the collection defined here disables parallel runs for every class joined to
 * PlantApplication, and each test ends with OnQuit so no current project is left behind.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.ProjectManager
{
    /// <summary>
    /// Classes marked with the PlantApplication collection run one at a time, since they all reach
    /// the same static current project.
    /// </summary>
    [CollectionDefinition("PlantApplication", DisableParallelization = true)]
    public class PlantApplicationCollection { }

    [Collection("PlantApplication")]
    public class PlantApplicationTests
    {
        [Fact]
        public void SetCurrentProject_ClosesTheOldOneFiresTheEventsAndRemembersThePath()
        {
            // OnQuit first clears any current project left behind, so the first switch below fires
            // no close events.
            PlantApplication.OnQuit();
            PlantProject first = ProjectFixture.Create(ProjectFixture.NewFolder());
            PlantProject second = ProjectFixture.Create(ProjectFixture.NewFolder());
            var fired = new List<string>();
            // The handlers are kept in variables so the finally block can unsubscribe the same
            // delegates.
            PlantApplication.CurrentProjectToBeClosedEventHandler toBeClosed = () => fired.Add("ToBeClosed");
            PlantApplication.CurrentProjectClosedEventHandler closed = () => fired.Add("Closed");
            PlantApplication.CurrentProjectOpenedEventHandler opened = () => fired.Add("Opened");
            PlantApplication.CurrentProjectModifiedEventHandler modified = () => fired.Add("Modified");
            PlantApplication.CurrentProjectToBeClosedEvent += toBeClosed;
            PlantApplication.CurrentProjectClosedEvent += closed;
            PlantApplication.CurrentProjectOpenedEvent += opened;
            PlantApplication.CurrentProjectModifiedEvent += modified;
            try
            {
                PlantApplication.SetCurrentProject(first, true);
                // A first project fires Modified then Opened, with no close events before them.
                // Part lookup ignores case, and a part the project lacks gives null.
                Assert.Equal(new[] { "Modified", "Opened" }, fired);
                Assert.Same(first.ProjectParts["Misc"], PlantApplication.ProjectPart("misc"));
                Assert.Null(PlantApplication.ProjectPart("PnId"));

                fired.Clear();
                PlantApplication.SetCurrentProject(second, true);
                // Switching closes the previous project: ToBeClosed and Closed fire before the new
                // project's Modified and Opened, the old project's parts are emptied, and
                // DefaultProject holds the new project's file name.
                Assert.Equal(new[] { "ToBeClosed", "Closed", "Modified", "Opened" }, fired);
                Assert.Equal(0, first.ProjectParts.Count);
                Assert.Equal(second.FileName, PlantProject.DefaultProject);

                fired.Clear();
                // Quitting closes the current project and fires only the two close events;
                // DefaultProject keeps the last project's path.
                PlantApplication.OnQuit();
                Assert.Null(PlantApplication.CurrentProject);
                Assert.Equal(new[] { "ToBeClosed", "Closed" }, fired);
                Assert.Equal(second.FileName, PlantProject.DefaultProject);
            }
            finally
            {
                PlantApplication.CurrentProjectToBeClosedEvent -= toBeClosed;
                PlantApplication.CurrentProjectClosedEvent -= closed;
                PlantApplication.CurrentProjectOpenedEvent -= opened;
                PlantApplication.CurrentProjectModifiedEvent -= modified;
                // Handlers are removed before this last OnQuit, so the final close is not recorded
                // into the list.
                PlantApplication.OnQuit();
            }
        }

        [Fact]
        public void IsoPath_IsTheIsometricFolderOfTheCurrentProject()
        {
            string dir = ProjectFixture.NewFolder();
            PlantProject p = ProjectFixture.Create(dir);
            PlantApplication.SetCurrentProject(p, true);
            try
            {
                // Without an Isometric folder the path is null.
                Assert.Null(PnPIsoPathHelper.GetIsoPath());
                // Only Final holds IsoConfig.xml and Empty has none; GetIsoTypes returns just
                // Final, so a folder counts as an iso type only with that file inside.
                Directory.CreateDirectory(Path.Combine(dir, "Isometric", "Final"));
                File.WriteAllText(Path.Combine(dir, "Isometric", "Final", "IsoConfig.xml"), "<IsoConfig/>");
                Directory.CreateDirectory(Path.Combine(dir, "Isometric", "Empty"));
                Assert.NotNull(PnPIsoPathHelper.GetIsoPath());
                string[] types = PnPIsoPathHelper.GetIsoTypes();
                Assert.Single(types);
                Assert.EndsWith("Final", types[0]);
            }
            finally { PlantApplication.OnQuit(); }
        }
    }
}
