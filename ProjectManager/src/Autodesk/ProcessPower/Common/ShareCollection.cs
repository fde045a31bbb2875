using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// The folders this machine shares on the network, used to give a local path its UNC form.
    /// </summary>
    public static class ShareCollection
    {
        private static Dictionary<string, string> s_shares;

        /// <summary>
        /// Gives \\machine\share\rest for a path inside a shared folder of this machine; any other
        /// path (already UNC, or not shared) is returned unchanged.
        /// </summary>
        public static string PathToUnc(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\"))
                return path;
            string best = null;
            foreach (KeyValuePair<string, string> share in Shares)
            {
                string root = share.Value.TrimEnd('\\', '/');
                if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                    && (path.Length == root.Length || path[root.Length] == '\\' || path[root.Length] == '/')
                    && (best == null || root.Length > Shares[best].TrimEnd('\\', '/').Length))
                {
                    best = share.Key;
                }
            }
            if (best == null)
                return path;
            string rest = path.Substring(Shares[best].TrimEnd('\\', '/').Length).TrimStart('\\', '/');
            string unc = string.Format(@"\\{0}\{1}", Environment.MachineName, best);
            return rest.Length == 0 ? unc : unc + "\\" + rest;
        }

        /// <summary>
        /// Share name to local folder, read once from the system's list of disk shares. A system
        /// that offers no such list has no shares.
        /// </summary>
        private static Dictionary<string, string> Shares
        {
            get
            {
                if (s_shares == null)
                {
                    Dictionary<string, string> shares = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    try
                    {
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, Path FROM Win32_Share WHERE Type = 0"))
                        {
                            foreach (ManagementBaseObject share in searcher.Get())
                            {
                                string local = share["Path"] as string;
                                if (!string.IsNullOrEmpty(local))
                                    shares[(string)share["Name"]] = local;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    s_shares = shares;
                }
                return s_shares;
            }
        }
    }
}
