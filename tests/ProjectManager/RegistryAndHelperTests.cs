/*
 * Exercises the static project-part factory registry, the XML part registry and the project
 * version helpers. The factory test enlists under a name made unique with a fresh GUID. This is
 * needed because the registry is static and enlisted names outlive a single test, so a fixed name
 * would already be enlisted the next time the test runs in the process. The part registry test
 * writes a registry to a new folder and reads it back.
 */
using System;
using System.IO;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.ProjectManager
{
    public class RegistryAndHelperTests
    {
        /// <summary>
        /// A minimal factory whose products don't matter; only its identity is checked, through
        /// Assert.Same.
        /// </summary>
        private class OtherFactory : PnPProjectPartFactory
        {
            public Project CreateProject(CreateProjectSettings settings) { return new MiscProject(); }
            public Project CreateInstance() { return new MiscProject(); }
        }

        [Fact]
        public void FactoryRegistry_EnlistsAndReadsTheShippedRegistryFile()
        {
            var factory = new OtherFactory();
            string name = "Other" + Guid.NewGuid().ToString("N");
            Assert.False(PnPProjectPartFactoryRegistry.IsEnlisted(name));
            PnPProjectPartFactoryRegistry.Enlist(name, factory);
            Assert.Same(factory, PnPProjectPartFactoryRegistry.GetFactory(name));
            // Enlisting a name that is already enlisted must throw, so each name maps to exactly
            // one factory.
            Assert.Throws<ArgumentException>(() => PnPProjectPartFactoryRegistry.Enlist(name, factory));

            Assert.IsType<MiscProjectFactory>(PnPProjectPartFactoryRegistry.GetFactory("Misc"));
            PnPProjectPartRegistry reg = PnPProjectPartRegistry.FromXmlFile(RegUtils.GetAcadVerticalPath("ProjectPartRegistry.xml"));
            // The registry entry is looked up as "misc", so names are expected to match regardless
            // of case.
            Assert.True(reg.Contains("misc"));
            Assert.Equal(string.Empty, reg.GetAssemblyFile("Misc"));
        }

        [Fact]
        public void PartRegistry_WrittenFileReadsBack()
        {
            var reg = new PnPProjectPartRegistry();
            reg.Add(new PnPProjectPartType("PnId", "PnId.dll", "Some.Factory"));
            string file = Path.Combine(ProjectFixture.NewFolder(), "ProjectPartRegistry.xml");
            reg.ToXmlFile(file);
            Assert.True(PnPProjectPartRegistry.CanDeserialize(file));
            PnPProjectPartRegistry back = PnPProjectPartRegistry.FromXmlFile(file);
            // The part was added as "PnId" and is read back as "pnid", again relying on lookups
            // that ignore case.
            Assert.Equal("PnId.dll", back.GetAssemblyFile("pnid"));
            Assert.Equal("Some.Factory", back["PnId"].FactoryType);
        }

        /// <summary>
        /// Each row gives a stored version string and the expected answers from the three helpers,
        /// which form a fixed mapping from version to status and display name.
        /// </summary>
        [Theory]
        [InlineData("92", true, false, "2018")]
        [InlineData("2", false, true, "2009")]
        public void VersionHelpers(string version, bool current, bool old, string name)
        {
            Assert.Equal(current, PnPProjectUtils.IsProjectVersionCurrent(version));
            Assert.Equal(old, PnPProjectUtils.IsProjectVersion2009OrOlder(version));
            Assert.Equal(name, PnPProjectUtils.GetProjectNameVersionString(version));
        }
    }
}
