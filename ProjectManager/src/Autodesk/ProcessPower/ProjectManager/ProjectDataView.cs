using System;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// A saved view of project data: which class, which columns and which rows (filter) are
    /// shown, for a drawing or the whole project. Serialised with the project XML
    /// (ProjectDataViews).
    /// </summary>
    [Serializable]
    public class ProjectDataView : ICloneable
    {
        public ProjectDataView()
        {
            Columns = new List<string>();
        }

        public string Name { get; set; }
        public ProjectDataViewScope Scope { get; set; }
        public string ClassName { get; set; }
        public string Filter { get; set; }
        public List<string> Columns { get; set; }

        public object Clone()
        {
            ProjectDataView copy = (ProjectDataView)MemberwiseClone();
            copy.Columns = new List<string>(Columns);
            return copy;
        }
    }
}
