/*
 * Maps rows of the project's drawings table to item objects. Each constructor copies columns from
 * a row, base class first, and each UpdateRow writes them back in the same base-then-subclass
 * order. Subclasses fix the item kind and the type string written to the row. Paths stored
 * relative to the folder of the project XML are resolved on demand. Folder children are found
 * through the project's data-links manager and rebuilt as items by the project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// An entry of the project's PnPDrawings table: a folder, a drawing, a misc file or a spec
    /// file. The item keeps a copy of its row's values; UpdateRow writes them back.
    /// </summary>
    public abstract class PnPProjectItem
    {
        private Project m_project;

        protected PnPProjectItem(Project project, PnPRow row)
        {
            m_project = project;
            // -1 marks an item without a row; it stays -1 when the row is null.
            Id = -1;
            if (row != null)
            {
                Id = row.RowId;
                // ReadString yields null for a missing, DBNull or unreadable column, so a row
                // lacking a column does not stop construction.
                Guid = ReadString(row, Project.DWGGUIDPROP);
                ParentGuid = ReadString(row, Project.DWGPARENTGUIDPROP);
                Name = ReadString(row, Project.DWGNAMECOLUMN);
            }
        }

        public Project OwnerProject
        {
            get { return m_project; }
        }

        public int Id { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Guid of the folder holding the item; null or empty for a top-level item.
        /// </summary>
        public string ParentGuid { get; set; }

        public abstract PnPProjectItemType ItemType { get; }

        /// <summary>
        /// The PnPType value written to the row.
        /// </summary>
        protected abstract string RowType { get; }

        public virtual void UpdateRow(PnPRow row)
        {
            // ToDb stores a null name as DBNull instead of passing null to the row.
            row[Project.DWGNAMECOLUMN] = ToDb(Name);
            // Writes "FOLDER", "DWG", "MISC" or "SPEC" depending on the subclass.
            row[Project.DWGENTRYTYPE] = RowType;
            // Both guid columns receive the same value; an empty guid leaves whatever the row
            // already holds.
            if (!String.IsNullOrEmpty(Guid))
                row[Project.DWGGUIDPROP] = row["PnPGuid"] = Guid;
        }

        /// <summary>
        /// Folder holding the project XML, against which relative paths are stored.
        /// </summary>
        protected string ProjectRootFolder
        {
            get
            {
                // With no project or no XML path there is no root, and ResolveRelative then falls
                // back to the absolute path.
                if (m_project == null || String.IsNullOrEmpty(m_project.ProjectXmlFile))
                    return null;
                return Path.GetDirectoryName(m_project.ProjectXmlFile);
            }
        }

        /// <summary>
        /// Resolves a stored relative path against the project folder; the path may use either
        /// separator.
        /// </summary>
        protected string ResolveRelative(string relative, string absolute)
        {
            string root = ProjectRootFolder;
            if (!String.IsNullOrEmpty(relative) && root != null)
            {
                // With root C:\Proj and relative "Dwg/P1.dwg" on Windows, this gives "Dwg\P1.dwg"
                // and then C:\Proj\Dwg\P1.dwg; GetFullPath also collapses ".." segments.
                string rel = relative.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
                return Path.GetFullPath(Path.Combine(root, rel));
            }
            // Reached when there is no relative path or no root, and may return null.
            return absolute;
        }

        internal static string ReadString(PnPRow row, string column)
        {
            try
            {
                // Any exception from the row indexer, such as an unknown column, ends up as null
                // through the catch below.
                object o = row[column];
                if (o == null || Convert.IsDBNull(o))
                    return null;
                // Non-string column values are turned into their string form.
                return Convert.ToString(o);
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static object ToDb(string value)
        {
            if (value == null)
                return DBNull.Value;
            return value;
        }
    }

    /// <summary>
    /// A project folder; its children are the items whose parent guid is this folder's guid.
    /// </summary>
    public class PnPProjectFolder : PnPProjectItem
    {
        public PnPProjectFolder(Project project, PnPRow row)
            : base(project, row)
        {
            if (row != null)
            {
                // Folders use the same path and UNC columns as files.
                AbsoluteFolderPath = ReadString(row, Project.PATHCOLUMN);
                RelativeFolderPath = ReadString(row, Project.RELATIVEPATHCOLUMN);
                UniversalFileName = ReadString(row, Project.UNCCOLUMN);
            }
        }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.Folder; }
        }

        protected override string RowType
        {
            get { return "FOLDER"; }
        }

        public string AbsoluteFolderPath { get; set; }

        public string RelativeFolderPath { get; set; }

        public string UniversalFileName { get; set; }

        public string ResolvedFolderPath
        {
            // A known relative path wins over the stored absolute one.
            get { return ResolveRelative(RelativeFolderPath, AbsoluteFolderPath); }
        }

        public List<PnPProjectItem> Children
        {
            get
            {
                List<PnPProjectItem> children = new List<PnPProjectItem>();
                // Returns an empty list, never null, when there is no project, no data-links
                // manager or no guid.
                if (OwnerProject == null || OwnerProject.DataLinksManager == null || String.IsNullOrEmpty(Guid))
                    return children;
                PnPRowIdArray ids = OwnerProject.DataLinksManager.GetChildrenItemIds(Guid);
                if (ids != null)
                {
                    foreach (int id in ids)
                    {
                        // Each access queries again and builds new item objects, and ids the
                        // project cannot turn into an item are skipped.
                        PnPProjectItem item = OwnerProject.CreateProjectItem(id);
                        if (item != null)
                            children.Add(item);
                    }
                }
                return children;
            }
        }

        public override void UpdateRow(PnPRow row)
        {
            // The base call writes the name, type and guid before the path columns.
            base.UpdateRow(row);
            row[Project.PATHCOLUMN] = ToDb(AbsoluteFolderPath);
            row[Project.RELATIVEPATHCOLUMN] = ToDb(RelativeFolderPath);
            row[Project.UNCCOLUMN] = ToDb(UniversalFileName);
        }
    }

    /// <summary>
    /// A file of the project, kept with its absolute, project-relative and UNC paths.
    /// </summary>
    public abstract class PnPProjectFile : PnPProjectItem
    {
        protected PnPProjectFile(Project project, PnPRow row)
            : base(project, row)
        {
            if (row != null)
            {
                AbsoluteFileName = ReadString(row, Project.PATHCOLUMN);
                RelativeFileName = ReadString(row, Project.RELATIVEPATHCOLUMN);
                UniversalFileName = ReadString(row, Project.UNCCOLUMN);
            }
        }

        public string AbsoluteFileName { get; set; }

        public string RelativeFileName { get; set; }

        public string UniversalFileName { get; set; }

        /// <summary>
        /// The file in the project folder when a relative path is known, else the absolute path.
        /// </summary>
        public string ResolvedFilePath
        {
            get { return ResolveRelative(RelativeFileName, AbsoluteFileName); }
        }

        /// <summary>
        /// Guid of the folder holding the file.
        /// </summary>
        public string Folder
        {
            // Holds the parent folder's guid, not a path.
            get { return ParentGuid; }
        }

        public override void UpdateRow(PnPRow row)
        {
            base.UpdateRow(row);
            row[Project.PATHCOLUMN] = ToDb(AbsoluteFileName);
            row[Project.RELATIVEPATHCOLUMN] = ToDb(RelativeFileName);
            row[Project.UNCCOLUMN] = ToDb(UniversalFileName);
        }
    }

    public class PnPProjectDrawing : PnPProjectFile
    {
        public PnPProjectDrawing(Project project, PnPRow row)
            : base(project, row)
        {
            if (row != null)
                Title = ReadString(row, Project.TITLECOLUMN);
        }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.DwgFile; }
        }

        protected override string RowType
        {
            get { return "DWG"; }
        }

        public string Title { get; set; }

        public List<AutogenProperty> AutogeneratedProperties
        {
            get
            {
                // Without a project or guid there is nothing to look up, so an empty list is
                // returned.
                if (OwnerProject == null || String.IsNullOrEmpty(Guid))
                    return new List<AutogenProperty>();
                return OwnerProject.GetDrawingAutogenPropertiesAsList(Guid);
            }
        }

        public override void UpdateRow(PnPRow row)
        {
            base.UpdateRow(row);
            // The title is cleared to DBNull when it is null.
            row[Project.TITLECOLUMN] = ToDb(Title);
        }
    }

    public class PnPProjectMiscItem : PnPProjectFile
    {
        public PnPProjectMiscItem(Project project, PnPRow row)
            : base(project, row)
        {
        }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.MiscFile; }
        }

        protected override string RowType
        {
            get { return "MISC"; }
        }
    }

    public class PnPProjectSpecItem : PnPProjectFile
    {
        public PnPProjectSpecItem(Project project, PnPRow row)
            : base(project, row)
        {
        }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.SpecFile; }
        }

        protected override string RowType
        {
            get { return "SPEC"; }
        }
    }
}
