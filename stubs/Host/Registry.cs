// Stand-in for the CAD host's registry wrapper (Autodesk.AutoCAD.Runtime.Registry/RegistryKey): hands on
// to Microsoft.Win32.Registry.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public static class Registry
    {
        public static RegistryKey CurrentUser { get { return new RegistryKey(Microsoft.Win32.Registry.CurrentUser); } }
    }

    public sealed class RegistryKey : IDisposable
    {
        readonly Microsoft.Win32.RegistryKey m_key;
        internal RegistryKey(Microsoft.Win32.RegistryKey key) { m_key = key; }

        public RegistryKey CreateSubKey(string subkey) { return new RegistryKey(m_key.CreateSubKey(subkey)); }

        /// <summary>A null name reads the key's default value.</summary>
        public object GetValue(string name) { return m_key.GetValue(name); }

        /// <summary>A null name sets the key's default value.</summary>
        public void SetValue(string name, object value) { m_key.SetValue(name, value); }

        public string[] GetValueNames() { return m_key.GetValueNames(); }

        public void DeleteValue(string name) { m_key.DeleteValue(name); }

        public void Dispose() { m_key.Dispose(); }
    }
}
