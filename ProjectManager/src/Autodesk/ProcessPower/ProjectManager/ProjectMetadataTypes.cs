using System;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Which metadata a category belongs to: project properties, drawing properties or pick
    /// lists.
    /// </summary>
    public enum CategoryType
    {
        eProject,
        eDrawing,
        ePickList
    }

    /// <summary>
    /// Which setting files CollectChangedSettingFiles reports.
    /// </summary>
    public enum CollectChangedSettingFilesSetting
    {
        Unknown,
        SyncUp
    }

    /// <summary>
    /// A project property: one column of the PnPProject table.
    /// </summary>
    public class ProjectProperty
    {
        public ProjectProperty()
        {
        }

        public ProjectProperty(string category, string name)
        {
            Category = category;
            Name = name;
        }

        public ProjectProperty(string category, string name, string displayName, string description)
            : this(category, name)
        {
            DisplayName = displayName;
            Description = description;
        }

        public string Category { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A drawing property: one column of the PnPDrawings table.
    /// </summary>
    public class DrawingProperty
    {
        public DrawingProperty()
        {
        }

        public DrawingProperty(string category, string name)
        {
            Category = category;
            Name = name;
        }

        public DrawingProperty(string category, string name, string displayName, string description)
            : this(category, name)
        {
            DisplayName = displayName;
            Description = description;
        }

        public string Category { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A row of PnPProjectCategories.
    /// </summary>
    public class ProjectCategory
    {
        public ProjectCategory(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A row of PnPDrawingCategories.
    /// </summary>
    public class DrawingCategory
    {
        public DrawingCategory(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A status a drawing's work history can take, with its display text.
    /// </summary>
    public class DrawingHistoryStatus
    {
        public DrawingHistoryStatus(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// One entry of a drawing's work history (table PnPWorkHistory).
    /// </summary>
    public class DrawingHistoryEntry
    {
        public DrawingHistoryEntry(string historyGuid, string author, DateTime startDate, DateTime endDate, string status, string comments)
        {
            HistoryGuid = historyGuid;
            Author = author;
            StartDate = startDate;
            EndDate = endDate;
            Status = status;
            Comments = comments;
        }

        public string HistoryGuid { get; set; }
        public string Author { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Status { get; set; }
        public string Comments { get; set; }
    }

    /// <summary>
    /// An auto-numbering counter (table PnPAutoGenProperties).
    /// </summary>
    public class AutogenProperty
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public int LastUsed { get; set; }
        public int Increment { get; set; }
    }

    /// <summary>
    /// A custom property of one drawing (table PnPDrawingCustomProperties).
    /// </summary>
    public class DrawingCustomProperty
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// One part of a file-name format (table FileNameFormat).
    /// </summary>
    public class FileNameFormat
    {
        public FileNameFormat(int rowId, string name, string type, int length, string delimiter, bool isSelectionList)
        {
            RowId = rowId;
            Name = name;
            Type = type;
            Length = length;
            Delimiter = delimiter;
            if (isSelectionList)
            {
                NameType = FileNameFormatNameType.SelectionList;
            }
            else
            {
                FileNameFormatNameType t;
                NameType = Enum.TryParse(type, true, out t) ? t : FileNameFormatNameType.None;
            }
        }

        public int RowId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public int Length { get; set; }
        public string Delimiter { get; set; }
        public FileNameFormatNameType NameType { get; set; }
    }
}
