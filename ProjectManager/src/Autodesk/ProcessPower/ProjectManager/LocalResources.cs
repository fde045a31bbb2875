/*
 * Holds the English texts as compile-time constants; those containing {0} are format strings whose
 * one argument is filled in by string.Format.
 */
namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The project manager's message and display strings (English).
    /// </summary>
    internal static class LocalResources
    {
        internal const string IDS_DrawingNo = "Drawing Number";
        /// <summary>
        /// In these three messages {0} takes a drawing or file name.
        /// </summary>
        internal const string IDS_ERR_DWG_CANNOT_REMOVE = "The drawing {0} cannot be removed from the project.";
        internal const string IDS_ERR_DWG_NEEDS_RECOVERY = "The drawing {0} is damaged and needs to be recovered.";
        internal const string IDS_ERR_FILE_NOT_FOUND = "The file {0} was not found.";
        internal const string IDS_ERR_INCOMPATIBLE_PROJECT_FORMAT = "The project file has an incompatible format.";
        /// <summary>
        /// MiscProject.Create formats this with the path of the part's XML file when the new part
        /// content cannot be initialized.
        /// </summary>
        internal const string IDS_ERR_PROJECT_NOT_EXISTS = "The project file {0} does not exist.";
        internal const string IDS_ERR_PROJECT_NOT_INITALIZED = "The project is not initialized.";
        internal const string IDS_ERR_UNSUPPORTED_PROJECT_VERSION = "The project version is not supported.";
        /// <summary>
        /// Display names for project properties and their category; they take no argument.
        /// </summary>
        internal const string IDS_GENERAL_CATEGORY_DISPLAY_NAME = "General";
        internal const string IDS_PROJECT_DESCRIPTION_DISPLAY_NAME = "Project Description";
        internal const string IDS_PROJECT_NUMBER_DISPLAY_NAME = "Project Number";
        internal const string IDS_PROJECT_STANDARD_DISPLAY_NAME = "Project Standard";
        internal const string IDS_PROJECT_VERSION_DISPLAY_NAME = "Project Version";
        /// <summary>
        /// {0} is the registry file, and the entry below is the title for the same message.
        /// </summary>
        internal const string IDS_PROJECT_XML_NOTFOUND = "The project part registry {0} was not found.";
        internal const string IDS_PROJECT_XML_NOTFOUND_TITLE = "Project Part Registry";
        internal const string IDS_ROJECT_NAME_DISPLAY_NAME = "Project Name";
    }
}
