using EventLogSession = System.Diagnostics.Eventing.Reader.EventLogSession;
using System.Management;
using System.Runtime.Versioning;
using Win32 = Microsoft.Win32;

namespace CYRORIO.Utils.Platform.Windows
{
    /// <summary>Registry roots; callers spell the machine root both ways.</summary>
    public enum RegistryKey
    {
        LocalMachine,
        LOCAL_MACHINE = LocalMachine,
        CurrentUser,
    }

    public class RegistryValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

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

    public class WmiProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class WmiObject
    {
        public List<WmiProperty> Properties { get; } = new();
    }

    [SupportedOSPlatform("windows")]
    public static class WmiHelper
    {
        public static WmiObject[] GetObjects(string query, string property, int max) => GetObjects(@"root\cimv2", query, property, max);

        /// <summary>Runs a WQL query and keeps the named property of at most <paramref name="max"/> objects.</summary>
        public static WmiObject[] GetObjects(string scope, string query, string property, int max)
        {
            using var searcher = new ManagementObjectSearcher(scope, query);
            using var results = searcher.Get();
            return results.Cast<ManagementBaseObject>().Take(max).Select(o =>
            {
                var item = new WmiObject();
                item.Properties.Add(new WmiProperty { Name = property, Value = o[property] });
                return item;
            }).ToArray();
        }
    }

    [SupportedOSPlatform("windows")]
    public static class WindowsEventLog
    {
        /// <summary>Exports the events matching <paramref name="query"/> with their message texts to an .evtx file.</summary>
        public static void ExportLogAndMessages(string path, PathType pathType, string query, string targetFilePath)
        {
            using var session = new EventLogSession();
            session.ExportLogAndMessages(path, (System.Diagnostics.Eventing.Reader.PathType)pathType, query, targetFilePath);
        }
    }

    public enum PathType
    {
        LogName = 1,
        FilePath = 2,
    }

    public enum ServiceControllerStatus
    {
        Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused,
    }

    /// <summary>Windows service control by service name.</summary>
    [SupportedOSPlatform("windows")]
    public static class ServiceController
    {
        public static ServiceControllerStatus GetStatus(string name)
        {
            using var service = new System.ServiceProcess.ServiceController(name);
            return (ServiceControllerStatus)service.Status;
        }

        public static void StopService(string name)
        {
            using var service = new System.ServiceProcess.ServiceController(name);
            service.Stop();
        }

        public static void WaitForStatus(string name, ServiceControllerStatus status, TimeSpan timeout)
        {
            using var service = new System.ServiceProcess.ServiceController(name);
            service.WaitForStatus((System.ServiceProcess.ServiceControllerStatus)status, timeout);
        }
    }
}
