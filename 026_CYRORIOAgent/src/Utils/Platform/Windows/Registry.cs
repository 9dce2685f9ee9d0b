using System.Runtime.Versioning;
using Win32 = Microsoft.Win32;

namespace CYRORIO.Utils.Platform.Windows
{
    /// <summary>Reads and deletes keys of the 64-bit registry view by path.</summary>
    [SupportedOSPlatform("windows")]
    public static class Registry
    {
        private static Win32.RegistryKey Open(RegistryKey root, string path, bool writable = false) =>
            Win32.RegistryKey.OpenBaseKey(root == RegistryKey.CurrentUser ? Win32.RegistryHive.CurrentUser : Win32.RegistryHive.LocalMachine, Win32.RegistryView.Registry64)
                .OpenSubKey(path, writable);

        public static object GetValue(RegistryKey root, string path, string name, object defaultValue = null)
        {
            using var key = Open(root, path);
            return key?.GetValue(name, defaultValue) ?? defaultValue;
        }

        public static string[] GetSubKeyNames(RegistryKey root, string path)
        {
            using var key = Open(root, path);
            return key?.GetSubKeyNames();
        }

        public static RegistryValue[] GetValues(RegistryKey root, string path)
        {
            using var key = Open(root, path);
            return key == null ? [] : key.GetValueNames().Select(n => new RegistryValue { Name = n, Value = key.GetValue(n) }).ToArray();
        }

        public static void DeleteSubKeyTree(RegistryKey root, string path, string name)
        {
            using var key = Open(root, path, true);
            key?.DeleteSubKeyTree(name, false);
        }
    }
}
