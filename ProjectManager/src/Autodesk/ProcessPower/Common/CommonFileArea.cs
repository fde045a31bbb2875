using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// The state FileHelper works in while it resolves the paths stored in a file (CurrentFile):
    /// whether it may probe the disk for the stored forms of a path (CollectingResolvedPaths), and
    /// the stored paths that did not exist, per file (the input of PlantProject.RemovePaths).
    /// </summary>
    public class CommonFileArea
    {
        private static readonly CommonFileArea s_area = new CommonFileArea();

        private readonly Dictionary<string, StringCollection> m_unresolved = new Dictionary<string, StringCollection>(StringComparer.OrdinalIgnoreCase);
        private bool m_collectingResolved = true;
        private bool m_collectingUnresolved = true;

        public static CommonFileArea Area
        {
            get { return s_area; }
        }

        /// <summary>
        /// The file whose stored paths are being resolved now.
        /// </summary>
        public string CurrentFile { get; set; }

        /// <summary>
        /// When off (document-managed projects), FileHelper takes the first stored form of a path
        /// without probing the disk for the others.
        /// </summary>
        public bool CollectingResolvedPaths
        {
            get { return m_collectingResolved; }
            set { m_collectingResolved = value; }
        }

        public void StopCollectUnresolvedPaths()
        {
            m_collectingUnresolved = false;
        }

        /// <summary>
        /// Forgets everything collected, and collects unresolved paths again.
        /// </summary>
        public void Clear()
        {
            m_unresolved.Clear();
            m_collectingUnresolved = true;
            CurrentFile = null;
        }

        /// <summary>
        /// Stored paths that did not exist, keyed by the file that holds them.
        /// </summary>
        public Dictionary<string, StringCollection> UnresolvedPaths
        {
            get { return m_unresolved; }
        }

        internal void AddUnresolvedPath(string storedPath)
        {
            if (!m_collectingUnresolved || string.IsNullOrEmpty(CurrentFile) || string.IsNullOrEmpty(storedPath))
                return;
            StringCollection paths;
            if (!m_unresolved.TryGetValue(CurrentFile, out paths))
            {
                paths = new StringCollection();
                m_unresolved.Add(CurrentFile, paths);
            }
            if (!paths.Contains(storedPath))
                paths.Add(storedPath);
        }
    }
}
