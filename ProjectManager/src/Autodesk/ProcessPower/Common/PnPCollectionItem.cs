using System;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Base of the items kept in a PnPGenericNamedCollection: an item is known by its Name.
    /// </summary>
    [Serializable]
    public class PnPCollectionItem
    {
        private string m_name;

        public PnPCollectionItem()
        {
        }

        public PnPCollectionItem(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
    }
}
