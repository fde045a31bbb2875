/*
 * Declares the shared enumerations, delegate signatures and small interfaces that the project
 * manager and its document server providers pass between each other. The delegates give event and
 * callback shapes: most take a sender and an event-args object, while SyncHandler and
 * MetadataSyncHandler take a SyncType first so one callback can tell which check-in, check-out or
 * add operation is reporting. PnPDocumentServerFactory is where DocumentServer instances come
 * from. Where an enumeration has no zero member, a default-initialized variable holds a value that
 * names none of its members.
 */
using System;
using System.ComponentModel;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Result of auditing a drawing
    /// </summary>
    public enum DrawingAuditStatus
    {
        /// <summary>
        /// Zero is the default value of this enum, so an uninitialized status reads as
        /// eDrawingIsValid.
        /// </summary>
        eDrawingIsValid = 0,
        eDrawingNotFound = 1,
        eDrawingNotConsistent = 2,
        eDrawingNotFoundInProjectXml = 3,
        eDrawingInvalidParent = 4
    }

    /// <summary>
    /// These follow the usual sender/args event pattern; the args types carry the drawing being
    /// added or removed.
    /// </summary>
    public delegate void DrawingBeginAddEventHandler(object sender, DrawingBeginAddEventArgs args);
    public delegate void DrawingEndAddEventHandler(object sender, DrawingEndAddEventArgs args);
    public delegate void DrawingToBeRemovedEventHandler(object sender, DrawingToBeRemovedEventArgs args);

    /// <summary>
    /// Relationship between a drawing and a project
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum DwgProject
    {
        /// <summary>
        /// eOk is zero, so default(DwgProject) reports a drawing-project relationship of eOk.
        /// </summary>
        eOk = 0,
        eNoDocument = 1,
        eNoProject = 2,
        eFailedToLoadProject = 3,
        eDwgNotSaved = 4,
        eDwgNotInProject = 5,
        eDwgInOtherProject = 6,
        eDwgGUIDMatch = 7,
        eDwgPathMatch = 8,
        eDwgNoMatch = 9
    }

    /// <summary>
    /// Error codes reported by document servers
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Each member has an explicit number, so reordering the list leaves the values unchanged;
        /// the numbers run without gaps from 0 to 58, and NoError is the default value.
        /// </summary>
        NoError = 0,
        Failed = 1,
        InvalidLogin = 2,
        NotSupported = 3,
        FailedToSignIn = 4,
        LicensingError = 5,
        RelativePathMustBeSpecified = 6,
        FileAlreadyExists = 7,
        FolderAlreadyExists = 8,
        LocalFileDoesNotExist = 9,
        AlreadySignedIn = 10,
        WrongProjectFolder = 11,
        FolderDoesNotExist = 12,
        NotLoggedIn = 13,
        FailedToGetFolder = 14,
        FailedToGetFile = 15,
        FileNotCheckedOut = 16,
        FailedToSynchronizeDrawingData = 17,
        NoReferenceToServerFile = 18,
        VersionIrrelevant = 19,
        FileInUse = 20,
        LocalDirectoryAlreadyExists = 21,
        FileAlreadyCheckedOut = 22,
        MasterProjectItemDoesNotExist = 23,
        FailedToCreateFolder = 24,
        FailedToConnectToMasterDatabase = 25,
        ProjectAlreadyExists = 26,
        SyncCanceled = 27,
        FailedToCheckOut = 28,
        FailedToCheckIn = 29,
        NotCheckedOut = 30,
        PermissionDenied = 31,
        CheckOutLocally = 32,
        FailedToMoveFile = 33,
        LogiInDataDoesNotMatch = 34,
        ConnectionLost = 35,
        ServiceUnavailable = 36,
        FailedToDownloadProject = 37,
        FailedToCreateMasterDatabase = 38,
        FailedToCreateFileRevision = 39,
        OperationFailedFileIsCheckedOut = 40,
        ProjectFolderIsNotEmpty = 41,
        TimeoutExpired = 42,
        AddFolderLibraryRelationshipInvalid = 43,
        FolderNameInvalid = 44,
        WorkgroupDoesNotHaveAdminOwnership = 45,
        WorkgroupDoesNotHaveObjectOwnership = 46,
        NotProjectDrawing = 47,
        ProjectDrawingSequenceMismatch = 48,
        ProjectItemIsNotOnSite = 49,
        ProjectMetadataIsNotOnSite = 50,
        ProjectIsLocked = 51,
        FailedToDownloadFile = 52,
        FailedToDeleteFile = 53,
        FailedToDeleteFolder = 54,
        FailedToRenameFile = 55,
        FailedToRecycleFile = 56,
        EntitlementDenied = 57,
        ProductVersionDenied = 58
    }

    public enum FileNameFormatNameType
    {
        None = 0,
        String = 1,
        Numeric = 2,
        SelectionList = 3
    }

    public delegate void FileTransferEventHandler(object sender, FileTransferEventArgs args);
    public delegate void GetVariableValueFailedHandler(object sender, VariableOperationFailedEventArgs e);
    public delegate void HideDownloadProgressEvenHandler(object sender, DownloadProgressEventArgs args);

    /// <summary>
    /// Initialize and Terminate each report success as a bool rather than throwing.
    /// </summary>
    internal interface IService
    {
        bool Initialize();
        bool Terminate();
    }

    public enum LifeCycleAccessPermission
    {
        /// <summary>
        /// Values are 1, 2 and 3, not distinct bits, so combining them with | gives a different
        /// member: AllowRead | AllowWrite is 3, which is AllowDelete.
        /// DocumentServer.HasLifeCycleStatePermissionTo takes one of these at a time.
        /// </summary>
        AllowRead = 1,
        AllowWrite = 2,
        AllowDelete = 3
    }

    /// <summary>
    /// DocumentServer passes this project-level callback to CheckInProject, UndoCheckOutProject and
    /// the metadata sync methods. The per-file methods take SyncHandler instead.
    /// </summary>
    public delegate void MetadataSyncHandler(SyncType type, SyncMetadataConflictsResolution args);
    public delegate void NotifyDocumentActivityProgressEventHandler(object sender, NotifyDocumentActivityProgressEventArgs args);

    public enum OffSpecCheckingStatus
    {
        Disabled = 0,
        On = 1,
        Off = 2
    }

    public interface PicklistProvider
    {
        PnPPicklist CreateInstance(string type, string name, string disp, bool bReadOnly, int rowid);
    }

    public delegate void PipeSpecsModifiedEventHandler(object sender, PipeSpecsEventArgs args);

    public enum PipeSpecsOperation
    {
        /// <summary>
        /// None is 4 rather than zero, so default(PipeSpecsOperation) is Created, not None.
        /// </summary>
        Created = 0,
        Removed = 1,
        Copyed = 2,
        Renamed = 3,
        None = 4
    }

    public enum PnPAuditObjectType
    {
        /// <summary>
        /// Numbering starts at 1, so a zero value of this type names no audit object type.
        /// </summary>
        eDrawing = 1,
        eTagRegistry = 2,
        eAcquisition = 3,
        eProjectDrawing = 4,
        eTag = 5,
        eCustom = 6,
        eLinks = 7
    }

    public enum PnPAuditState
    {
        /// <summary>
        /// Processing is zero and None is -1, so a default-initialized state reads as Processing
        /// rather than None.
        /// </summary>
        None = -1,
        Processing = 0,
        FixedErrors = 1,
        NoErrors = 2,
        Failed = 3
    }

    public interface PnPDocumentServerFactory
    {
        /// <summary>
        /// CreateInstance builds a new server, and Load builds one from a file name. Both return
        /// the DocumentServer interface, whose Serialize writes connection parameters to a file.
        /// </summary>
        DocumentServer CreateInstance();
        DocumentServer Load(string fname);
    }

    public delegate void PnPObjectPropertyEventHandler(object sender, PnPObjectPropertyEventArgs e);

    public enum PnPObjectPropertyEventType
    {
        GetValue = 1,
        SetValue = 2,
        Validate = 3
    }

    public delegate void PnPProjectAuditionEventHandler(object sender, PnPProjectAuditionEventArgs e);

    public enum PnPProjectItemType
    {
        Folder = 0,
        DwgFile = 1,
        MiscFile = 2,
        SpecFile = 3
    }

    public enum PnPTargetObject
    {
        Related = 0,
        Self = 1,
        Rule = 2,
        Nothing = 3
    }

    public enum PnPTriggerAction
    {
        Update = 0,
        New = 1,
        Delete = 2,
        None = 3
    }

    public enum ProjectDataViewScope
    {
        Drawing = 0,
        Project = 1
    }

    public delegate void ProjectErrorEventHandler(object sender, ProjectErrorOccurredEventArgs e);

    public enum ProjectUnitsType
    {
        eUnknown = 0,
        eImperial = 1,
        eMetric = 2,
        eMixedMetric = 3
    }

    public enum ReportErrorState
    {
        eSizeMismatch = 1,
        eApparentConnection = 2,
        eFlowDirectionConflict = 3,
        eOrphanedAnnotation = 4,
        eSpecMismatch = 5,
        eUnresolvedOffPageArrow = 6,
        eNonTerminatingLine = 7,
        eFlippedReducer = 8,
        eNonReducingReducer = 9,
        eCircle = 10,
        ePolyline = 11,
        eBlock = 12,
        eAnnotation = 13,
        eLine = 14,
        eAllEntities = 15
    }

    public delegate void SetVariableValueFailedHandler(object sender, VariableOperationFailedEventArgs e);
    public delegate void ShowDownloadProgressEvenHandler(object sender, DownloadProgressEventArgs args);
    public delegate void SpecDrivenPnIdProjectTypeChangedEventHandler(object sender, SpecDrivenPnIdProjectTypeEventArgs args);
    /// <summary>
    /// Receives a SyncType naming the operation, plus the conflict-resolution args for that sync.
    /// </summary>
    public delegate void SyncHandler(SyncType type, SyncConflictsResolution args);

    public enum SyncType
    {
        CheckInDrawing = 0,
        CheckInDrawings = 1,
        AddDrawing = 2,
        CheckOut = 3,
        CheckOutMetadata = 4,
        CheckInMetadata = 5
    }

    public delegate void UnableToSignInDocumentManagerEventHandler(object sender, UnableToSignInEventArgs args);
    /// <summary>
    /// This has the same signature as UnableToSignInDocumentManagerEventHandler, but the two are
    /// distinct delegate types and cannot be assigned to each other. DocumentServer.UnableToSignIn
    /// uses this one.
    /// </summary>
    public delegate void UnableToSignInEventHandler(object sender, UnableToSignInEventArgs args);

    public enum ValidationState
    {
        /// <summary>
        /// Each value is a distinct power of two, so states can be combined bitwise: eReport |
        /// eLoadProject is 10. There is no zero member.
        /// </summary>
        eArchiveProject = 1,
        eReport = 2,
        eRefreshProject = 4,
        eLoadProject = 8,
        ePlotPublish = 16
    }

    public enum VariableOperationStatus
    {
        Success = 0,
        Failed = 1,
        FailedUnassigned = 2,
        FailedUnresolvable = 3,
        FailedReadOnly = 4,
        FailedNoSource = 5
    }

    public enum WorkHistoryPromptType
    {
        /// <summary>
        /// eUnknown is -1 and nothing is zero, so default(WorkHistoryPromptType) is neither
        /// eUnknown nor any other member.
        /// </summary>
        eUnknown = -1,
        eFileOpen = 1,
        eFileClose = 2,
        eNoAutoPrompt = 3
    }
}
