namespace CYRORIO.Utils
{
    /// <summary>JSON keys of an IPEndPoint and the file pattern used when a path has no wildcard.</summary>
    public static class SearchPattern
    {
        public const string IPAddress = "IPAddress";
        public const string Port = "Port";
        public const string NotPresent = "*";
    }

    public static class Separator
    {
        public const string Slash = "/";
    }

    public interface IFileSystem
    {
        void GrantFullAccessToFolder(string path);
        void GrantFullAccessToFile(string path);
    }

    /// <summary>Hardware id of this machine: a GUID kept in a file under the local application data.</summary>
    public static partial class MSP360Data
    {
        private static readonly string HidPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CYRORIO", "hid");
        private static string _hid;

        /// <param name="cached">true returns the id read earlier in this process, false reads the store again.</param>
        public static string GetHid(bool cached = false)
        {
            if (cached && _hid != null)
            {
                return _hid;
            }
            lock (HidPath)
            {
                var hid = File.Exists(HidPath) ? File.ReadAllText(HidPath).Trim() : null;
                if (string.IsNullOrEmpty(hid))
                {
                    hid = Guid.NewGuid().ToString();
                    Directory.CreateDirectory(Path.GetDirectoryName(HidPath));
                    File.WriteAllText(HidPath, hid);
                }
                return _hid = hid;
            }
        }
    }
}

namespace CYRORIO.Utils.Consts
{
    public static class PluginConst
    {
        public const string WorkerDelimeter = ", ";
        public const string ProblemPrefix = "error:";
        public const string UnhandledExceptionPrefix = "error_unknown:";
    }
}

namespace CYRORIO.Utils.Interfaces
{
    // Imported by 055 with nothing used from it; a namespace exists for other assemblies only with a type in it.
    internal static class NamespaceMarker
    {
    }
}

namespace CYRORIO.Utils.Helpers.Zip
{
    public abstract class BaseZipEntry
    {
        protected BaseZipEntry(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace CYRORIO.Utils.Helpers
{
    /// <summary>Stands in for the missing string table; each value is the accessor's own name.</summary>
    internal static class Constants
    {
        internal static string file => nameof(file);
        internal static string reader_uri_problem => nameof(reader_uri_problem);
        internal static string retry_seconds => nameof(retry_seconds);
        internal static string retry_minutes => nameof(retry_minutes);
        internal static string retry_hours => nameof(retry_hours);
        internal static string retry_days => nameof(retry_days);
    }

    public static partial class TaskHelper
    {
        /// <summary>Runs the task with a time limit; throws TimeoutException when it is not done in time.</summary>
        public static async Task<T> WaitAsync<T>(Func<CancellationToken, Task<T>> task, TimeSpan timeout, CancellationToken ct = default)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            var work = task(cts.Token);
            var done = await Task.WhenAny(work, Task.Delay(timeout, cts.Token));
            if (done != work)
            {
                ct.ThrowIfCancellationRequested();
                cts.Cancel();
                throw new TimeoutException();
            }
            cts.Cancel();
            return await work;
        }

        /// <summary>Runs the task with a time limit, then waits until the check returns true.</summary>
        public static async Task<T> WaitAndExecAsync<T>(Func<CancellationToken, Task<T>> task, TimeSpan taskTimeout, Func<CancellationToken, Task<bool>> checkTask, TimeSpan checkTimeout, TimeSpan checkInterval, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(checkTask);
            var result = await WaitAsync(task, taskTimeout, ct);
            await WaitAsync(checkTask, checkTimeout, checkInterval, ct);
            return result;
        }
    }
}
