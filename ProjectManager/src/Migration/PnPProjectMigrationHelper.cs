using System;

namespace Autodesk.ProcessPower.ProjectManager.Migration
{
    /// <summary>
    /// Project-file versions as the migration code sees them; the current ones are those of
    /// PnPProjectUtils.
    /// </summary>
    public static class PnPProjectMigrationHelper
    {
        public static readonly string VERSION_0 = PnPProjectUtils.PRJ_VERSION_0;
        public static readonly string VERSION_1 = PnPProjectUtils.PRJ_VERSION_1;
        public static readonly string VERSION_CURRENT = PnPProjectUtils.PRJ_VERSION_CURRENT;
        public static readonly string MINOR_VERSION_CURRENT = PnPProjectUtils.PRJ_MINOR_VERSION_CURRENT;

        /// <summary>
        /// True for a version this code knows (every ProjectVersion up to the current one): such
        /// a project can be read, and migrated when it is older. A newer or unknown version is
        /// not supported.
        /// </summary>
        public static bool IsSupportedVersion(string version)
        {
            int n;
            return int.TryParse(version, out n) && Enum.IsDefined(typeof(ProjectVersion), n);
        }
    }
}
