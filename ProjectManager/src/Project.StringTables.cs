using Autodesk.ProcessPower.Common;

namespace Autodesk.ProcessPower.ProjectManager
{
    public abstract partial class Project
    {
        /// <summary>
        /// The string table holding display names of custom columns.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public virtual AppStringTableReader.StringTableType GetStringTableTypeForCustomColumns()
        {
            return AppStringTableReader.StringTableType.PROJECTCUSTOMCOLUMNS;
        }
    }
}
