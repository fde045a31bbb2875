using System;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// While it lives, the parts of a plant project skip their file-timestamp checks, so work done
    /// on opening a project does not count as a change of its files. Dispose restores each part's
    /// earlier setting. A null project is allowed.
    /// </summary>
    public class ProjectTimestampScope : IDisposable
    {
        private readonly List<KeyValuePair<Project, bool>> m_saved = new List<KeyValuePair<Project, bool>>();

        public ProjectTimestampScope(PlantProject project)
        {
            if (project == null)
                return;
            foreach (Project part in project.ProjectParts)
            {
                if (part == null)
                    continue;
                m_saved.Add(new KeyValuePair<Project, bool>(part, part.SuppressTimestampChecks));
                part.SuppressTimestampChecks = true;
            }
        }

        public void Dispose()
        {
            foreach (KeyValuePair<Project, bool> saved in m_saved)
                saved.Key.SuppressTimestampChecks = saved.Value;
            m_saved.Clear();
        }
    }
}
