using System;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Document-server factories by server name (the Name attribute of the DocumentServer element
    /// of Project.xml). "Default", a project with no document management, needs none.
    /// </summary>
    public static class PnPDocumentServerFactoryRegistry
    {
        static Dictionary<string, PnPDocumentServerFactory> s_reg
            = new Dictionary<string, PnPDocumentServerFactory>(StringComparer.OrdinalIgnoreCase);

        public static void Enlist(string serverName, PnPDocumentServerFactory factory)
        {
            if (string.IsNullOrEmpty(serverName) || factory == null)
                return;
            s_reg[serverName] = factory;
        }

        /// <summary>
        /// The factory enlisted under the name, or null (the caller then uses the default server).
        /// </summary>
        public static PnPDocumentServerFactory GetFactory(string serverName)
        {
            PnPDocumentServerFactory factory = null;
            if (!string.IsNullOrEmpty(serverName))
                s_reg.TryGetValue(serverName, out factory);
            return factory;
        }
    }
}
