using System;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The column order of one grid node (a class) in one display mode.
    /// </summary>
    public class DataGridPersistNode
    {
        public DataGridPersistNode(string name)
        {
            Name = name;
            Columns = new List<string>();
        }

        public string Name { get; private set; }

        /// <summary>
        /// Column names in display order.
        /// </summary>
        public List<string> Columns { get; private set; }
    }

    /// <summary>
    /// Default grid column orders of a project, kept per display mode and node name (names
    /// compared without case).
    /// </summary>
    public class PnPDataGridColumnPersist
    {
        private Dictionary<string, Dictionary<string, DataGridPersistNode>> m_modes =
            new Dictionary<string, Dictionary<string, DataGridPersistNode>>(StringComparer.OrdinalIgnoreCase);

        public void AddColumnOrderNode(string modeId, DataGridPersistNode node)
        {
            Dictionary<string, DataGridPersistNode> nodes;
            if (!m_modes.TryGetValue(modeId ?? String.Empty, out nodes))
            {
                nodes = new Dictionary<string, DataGridPersistNode>(StringComparer.OrdinalIgnoreCase);
                m_modes[modeId ?? String.Empty] = nodes;
            }
            nodes[node.Name] = node;
        }

        /// <summary>
        /// Null when the mode or the node has no stored order.
        /// </summary>
        public DataGridPersistNode GetColumnOrderNode(string modeId, string node)
        {
            Dictionary<string, DataGridPersistNode> nodes;
            DataGridPersistNode result;
            if (m_modes.TryGetValue(modeId ?? String.Empty, out nodes) && nodes.TryGetValue(node, out result))
                return result;
            return null;
        }
    }
}
