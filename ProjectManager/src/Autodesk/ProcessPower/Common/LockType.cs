namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Kind of lock a FileLock holds on a project lock file. PROJECT_READ_LOCK and
    /// PROJECT_WRITE_LOCK are other names of Read and Write.
    /// </summary>
    public enum LockType
    {
        None = 0,
        Read = 1,
        Write = 2,
        PROJECT_READ_LOCK = Read,
        PROJECT_WRITE_LOCK = Write
    }
}
