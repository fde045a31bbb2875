using System;
using System.Linq;

namespace Autodesk.ProcessPower.ProjectManager.Migration
{
    /// <summary>
    /// Versions in use by the migration feature - one version to indicate that a project was created in
    /// certain version of project manager, another version to represent the latest features we have right now.
    /// So we can call UpgradeProject to update an project in old format to the latest format.
    /// 
    /// It uses a repository of migraition script to upgrade the project from previous version to the
    /// current version.
    /// 
    /// Version 0 and 1 are deprecated, the project created using old software interface will not be able
    /// to be upgraded by this solution.
    /// </summary>
    enum ProjectVersion
    {
        /// <summary>
        /// The version number of projects created in 16SP4
        /// </summary>
        eVersion0 = 0,

        /// <summary>
        /// The version number of projects created in 17/2010.
        /// The main difference is the version #0 is unicode by ANSI
        /// </summary>
        eVersion1 = 1,
        
        /// <summary>
        /// The version number of projects created in 2012
        /// </summary>
        eVersion2 = 2,

        /// <summary>
        /// Drawing style changed to long drawing style 
        /// </summary>
        eVersion3 = 3,

        /// <summary>
        /// Project is migrated from flat to deep level project
        /// </summary>
        eVersion4 = 4,

        /// <summary>
        /// new metadata type 'Integer' been added
        /// </summary>
        eVersion5 = 5,

        /// <summary>
        /// new metadata type 'Integer' been added
        /// </summary>
        eVersion6 = 6,
        /// <summary>
        /// adds MatchLineOrigin to the drawing annotations
        /// </summary>
        eVersion7 = 7,
        /// <summary>
        /// Flange Pressure table is added
        /// </summary>
        eVersion8 = 8,
        /// <summary>
        /// Operator Name is added   (no migration for stage been added - it is just no value will be provided for existing projects
        /// </summary>
        eVersion9 = 9,
        /// <summary>
        /// ProjectInfo table update (OperatorName, IsInstrumentationDiversityUsed, DiversityUom)
        /// </summary>
        eVersion10 = 91,
        /// <summary>
        /// LogicalLinesData update (LogicalLineO1ParentID, LogicalLineO1;) 
        /// Pump Connection added.
        /// </summary>
        eVersion11 = 92,

        /// <summary>
        /// The current version
        /// </summary>
        eVersionCurrent = eVersion11
        
    }
}
