using System;

namespace Autodesk.ProcessPower.ProjectManager.SymbolPicklists
{
    /// <summary>
    /// Names of the symbol-select pick lists: one per class and column, "Class.Column".
    /// </summary>
    public static class PnPSymbolPicklistHelper
    {
        public static string GetPicklistName(string className, string column)
        {
            return className + "." + column;
        }
    }
}
