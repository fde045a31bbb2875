using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// A value of a pick list. For a symbol pick list, Symbol is the style the value selects.
    /// </summary>
    public class PnPPicklistItem
    {
        internal PnPPicklistItem(string value, string description)
        {
            Value = value;
            Description = description;
            RowId = -1;
        }

        public string Value { get; private set; }
        public string Description { get; private set; }
        public string Symbol { get; internal set; }
        public int RowId { get; set; }

        /// <summary>
        /// Sets the description in memory only (the project is not written).
        /// </summary>
        public void SetDescriptionLocal(string description)
        {
            Description = description;
        }
    }

    /// <summary>
    /// A pick list of the project (a row of PnPPicklists) with its values (rows of
    /// PnPPicklistValues). Changes go to the project database through its project; a symbol
    /// pick list also keeps the matching case of its rule.
    /// </summary>
    public class PnPPicklist : IEnumerable<PnPPicklistItem>
    {
        private List<PnPPicklistItem> m_items = new List<PnPPicklistItem>();

        public PnPPicklist(string type, string name, string displayName, bool readOnly, int rowId)
        {
            Type = type;
            Name = name;
            DisplayName = displayName;
            ReadOnly = readOnly;
            RowId = rowId;
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string Type { get; private set; }
        public bool ReadOnly { get; private set; }
        public int RowId { get; internal set; }

        internal Project Project { get; set; }

        private int IndexOf(string value)
        {
            return m_items.FindIndex(i => String.Compare(i.Value, value, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        /// <summary>
        /// Null for an unknown value.
        /// </summary>
        public PnPPicklistItem this[string value]
        {
            get
            {
                int i = IndexOf(value);
                return i < 0 ? null : m_items[i];
            }
        }

        public void Add(string value, string description)
        {
            Add(value, description, false);
        }

        /// <summary>
        /// Adds a value; unless bLocalOnly, it is also written to the project. For a symbol pick
        /// list the second argument is the symbol, and the rule's case for the value is set.
        /// </summary>
        public PnPPicklistItem Add(string value, string description, bool bLocalOnly)
        {
            PnPPicklistItem item = new PnPPicklistItem(value, description);
            if (Type == Project.PicklistSymbol)
                item.Symbol = description;
            if (!bLocalOnly && Project != null && !Write(item))
                return null;
            m_items.Add(item);
            return item;
        }

        /// <summary>
        /// Writes a value to the project (for a symbol pick list also the rule's case for it);
        /// false when the project refuses it.
        /// </summary>
        internal bool Write(PnPPicklistItem item)
        {
            item.RowId = Project.AddPickListValue(Name, item.Value, item.Description);
            if (item.RowId < 0)
                return false;
            if (Type == Project.PicklistSymbol)
                SetSymbolCase(item.Value, item.Symbol);
            return true;
        }

        public bool Remove(string value)
        {
            int i = IndexOf(value);
            if (i < 0)
                return false;
            if (Project != null)
            {
                if (!Project.RemovePickListValue(m_items[i].RowId))
                    return false;
                if (Type == Project.PicklistSymbol)
                    SetSymbolCase(value, null);
            }
            m_items.RemoveAt(i);
            return true;
        }

        /// <summary>
        /// Sets (or with a null symbol removes) the case of the list's switch rule.
        /// </summary>
        private void SetSymbolCase(string value, string symbol)
        {
            if (!Project.Rules.Contains(Name))
                return;
            PnPClassRule rule = Project.Rules[Name] as PnPClassRule;
            PnPSwitch sw = rule != null ? rule.Operator as PnPSwitch : null;
            if (sw == null)
                return;
            PnPCase c = sw.FindCase(value);
            if (c != null)
                sw.Cases.Remove(c);
            if (symbol != null)
                sw.Cases.Add(new PnPCase(value, new PnPAssignment(new PnPObjectProperty(PnPObjectProperty.Styles, PnPObjectProperty.GraphicalStyle), new PnPLiteral(symbol))));
        }

        public IEnumerator<PnPPicklistItem> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The pick lists of a project, found by name (compared without case).
    /// </summary>
    public class PnPPicklistCollection : IEnumerable<PnPPicklist>
    {
        private Project m_project;
        private List<PnPPicklist> m_lists = new List<PnPPicklist>();

        public PnPPicklistCollection(Project project)
        {
            m_project = project;
        }

        private int IndexOf(string name)
        {
            return m_lists.FindIndex(l => String.Compare(l.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public bool Contains(string name)
        {
            return IndexOf(name) >= 0;
        }

        /// <summary>
        /// Null for an unknown name.
        /// </summary>
        public PnPPicklist this[string name]
        {
            get
            {
                int i = IndexOf(name);
                return i < 0 ? null : m_lists[i];
            }
        }

        /// <summary>
        /// Creates a regular pick list in the project.
        /// </summary>
        public void Add(string name, string displayName)
        {
            int rowId = m_project.AddPicklist(name, displayName, Project.PicklistRegular);
            if (rowId < 0)
                return;
            PicklistProvider provider = m_project.PicklistProvidersManager.Find(Project.PicklistRegular);
            Add(provider.CreateInstance(Project.PicklistRegular, name, displayName, false, rowId), true);
        }

        /// <summary>
        /// Adds a pick list; unless bLocalOnly, it is also written to the project (with its
        /// values). A symbol pick list, named "Class.Column", is written with its rule.
        /// </summary>
        public void Add(PnPPicklist picklist, bool bLocalOnly)
        {
            if (!bLocalOnly)
            {
                int dot = picklist.Name.LastIndexOf('.');
                int rowId = picklist.Type != Project.PicklistSymbol ? m_project.AddPicklist(picklist.Name, picklist.DisplayName, picklist.Type)
                    : dot < 0 ? -1 : m_project.AddSymbolSelectPicklist(picklist.Name.Substring(0, dot), picklist.Name.Substring(dot + 1), null);
                if (rowId < 0)
                    return;
                picklist.RowId = rowId;
            }
            picklist.Project = m_project;
            m_lists.Add(picklist);
            // The values are written once the list is in the collection, where the project
            // looks it up.
            if (!bLocalOnly)
                foreach (PnPPicklistItem item in picklist)
                    picklist.Write(item);
        }

        public bool Remove(string name)
        {
            if (!m_project.RemovePickList(name))
                return false;
            m_lists.RemoveAt(IndexOf(name));
            return true;
        }

        public IEnumerator<PnPPicklist> GetEnumerator()
        {
            return m_lists.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Finds the provider that creates the pick lists of a type; the standard types (regular,
    /// symbol select, end connections) are provided by the project itself.
    /// </summary>
    public class PnPPicklistProvidersManager
    {
        private Dictionary<string, PicklistProvider> m_providers = new Dictionary<string, PicklistProvider>(StringComparer.OrdinalIgnoreCase);

        public PnPPicklistProvidersManager(Project project)
        {
            PicklistProvider standard = new StandardPicklistProvider();
            m_providers[Project.PicklistRegular] = standard;
            m_providers[Project.PicklistSymbol] = standard;
            m_providers[Project.PicklistEndConnection] = standard;
        }

        /// <summary>
        /// Null for a type no provider knows.
        /// </summary>
        public PicklistProvider Find(string type)
        {
            PicklistProvider provider;
            return m_providers.TryGetValue(type ?? String.Empty, out provider) ? provider : null;
        }

        private class StandardPicklistProvider : PicklistProvider
        {
            public PnPPicklist CreateInstance(string type, string name, string disp, bool bReadOnly, int rowid)
            {
                return new PnPPicklist(type, name, disp, bReadOnly, rowid);
            }
        }
    }
}
