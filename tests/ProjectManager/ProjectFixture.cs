using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager;

namespace Tests.ProjectManager
{
    /// <summary>Makes plant projects with the Misc part in fresh temporary folders.</summary>
    internal static class ProjectFixture
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A template holding an empty Misc part, as a caller builds one.</summary>
        public static PlantProject MiscTemplate()
        {
            PlantProject template = PlantProject.MakePlantProject(null);
            template.ProjectParts.Add("Misc", new MiscProjectFactory().CreateInstance());
            return template;
        }

        public static PlantProject Create(string dir, string name = "P1", string desc = "first")
        {
            return PlantProject.CreateProject(name, desc, dir, false, new Dictionary<string, string>(),
                                              new Dictionary<string, PnPDatabaseLink>(), MiscTemplate());
        }
    }
}
