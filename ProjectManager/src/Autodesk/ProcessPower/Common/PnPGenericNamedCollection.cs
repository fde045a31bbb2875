using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Collection of named items in the order they were added. Names are compared without regard
    /// to case; the indexer gives null for a name that is not in the collection. It serializes with
    /// XmlSerializer as one element per item.
    /// </summary>
    [Serializable]
    public class PnPGenericNamedCollection<T> : IEnumerable<T> where T : PnPCollectionItem
    {
        private List<T> m_items = new List<T>();

        public PnPGenericNamedCollection()
        {
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public T this[string name]
        {
            get
            {
                int i = IndexOf(name);
                return i < 0 ? null : m_items[i];
            }
        }

        public bool Contains(string name)
        {
            return IndexOf(name) >= 0;
        }

        public virtual void Add(T item)
        {
            m_items.Add(item);
        }

        public virtual bool Remove(T item)
        {
            return m_items.Remove(item);
        }

        public virtual bool Remove(string name)
        {
            int i = IndexOf(name);
            if (i < 0)
                return false;
            m_items.RemoveAt(i);
            return true;
        }

        /// <summary>
        /// Drops every item; a derived collection then reads its items again from their source.
        /// </summary>
        public virtual void Refresh()
        {
            m_items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        private int IndexOf(string name)
        {
            return m_items.FindIndex(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
