using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The parts of a plant project by part name, in the order they were added. Names are compared
    /// without regard to case; this[name] is null for a part that is not in the collection.
    /// Enumerating gives the parts (a partially loaded project holds only the names and XML nodes,
    /// and its parts are null).
    /// </summary>
    public class ProjectPartCollection : IEnumerable
    {
        private class Entry
        {
            public string Name;
            public Project Part;
            public XmlNode Node;
        }

        private readonly List<Entry> m_entries = new List<Entry>();

        public ProjectPartCollection()
        {
        }

        public int Count
        {
            get { return m_entries.Count; }
        }

        public Project this[string name]
        {
            get
            {
                Entry e = Find(name);
                return e == null ? null : e.Part;
            }
        }

        public void Add(string name, Project prj)
        {
            Add(name, prj, null);
        }

        /// <summary>
        /// Adds a part with the XML node it was listed under in Project.xml.
        /// </summary>
        public void Add(string name, Project prj, XmlNode node)
        {
            if (Find(name) != null)
                throw new ArgumentException(string.Format("The project already has a part named {0}.", name), "name");
            m_entries.Add(new Entry { Name = name, Part = prj, Node = node });
        }

        public bool Contains(string name)
        {
            return Find(name) != null;
        }

        public void Clear()
        {
            m_entries.Clear();
        }

        /// <summary>
        /// The name under which a part was added, or an empty string.
        /// </summary>
        public string ProjectPartName(Project prj)
        {
            foreach (Entry e in m_entries)
            {
                if (e.Part != null && ReferenceEquals(e.Part, prj))
                    return e.Name;
            }
            return string.Empty;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (Entry e in m_entries)
                yield return e.Part;
        }

        private Entry Find(string name)
        {
            return m_entries.Find(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
