using System;
using System.IO;
using Microsoft.Win32;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Folders of the installed application. Neither method returns null: when the registry names
    /// no folder, the folder of the application's assemblies is used.
    /// </summary>
    public static class RegUtils
    {
        /// <summary>
        /// The vertical environment folder (shared content such as display-name tables), read from
        /// the value VerticalEnvPath of HKLM\&lt;product root&gt;\ProcessPower.
        /// </summary>
        public static string GetLocalMachineVerticalEnvPath()
        {
            string key = HostApplicationServices.Current.UserRegistryProductRootKey + "\\ProcessPower";
            string path = null;
            try
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (k != null)
                        path = k.GetValue("VerticalEnvPath") as string;
                }
            }
            catch (System.Security.SecurityException)
            {
            }
            return string.IsNullOrEmpty(path) ? AssemblyFolder : path;
        }

        /// <summary>
        /// The full path of a file that ships with the application's assemblies. A rooted path is
        /// returned as it is.
        /// </summary>
        public static string GetAcadVerticalPath(string fileName)
        {
            return Path.Combine(AssemblyFolder, fileName);
        }

        /// <summary>
        /// Where the assembly was loaded from (its code base, not a shadow copy of it).
        /// </summary>
        private static string AssemblyFolder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(RegUtils).Assembly.CodeBase).LocalPath); }
        }
    }
}
