using System.IO;
using System.Threading.Tasks;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Tests for a file without waiting longer than a given time, so that an unreachable network
    /// path does not hold the caller up.
    /// </summary>
    public static class FileExistsChecker
    {
        /// <summary>
        /// True when the file exists; false when it does not, or when the answer takes longer than
        /// timeoutMs milliseconds.
        /// </summary>
        public static bool FileExists(string path, int timeoutMs)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            Task<bool> check = Task.Run(() => File.Exists(path));
            return check.Wait(timeoutMs) && check.Result;
        }
    }
}
