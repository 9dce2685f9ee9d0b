using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using WUApiLib;

namespace UpdatesExplorer
{
    /// <summary>
    /// The map of installed and available updates and the job status, kept in memory and in CommonPaths'
    /// UpdatesInstalledFile, UpdatesAvailableFile and UpdatesStatusFile (which the summary reads).
    /// </summary>
    public class UpdatesMapExplorer : Common
    {
        public static object StatusLocker { get; } = new object();
        public UpdateStatus UpdateStatus { get; private set; }
        public DateTime? LastRefreshTime { get; set; }
        public UpdateCollection UpdateCollectionAvailable { get; private set; } = new UpdateCollectionClass();
        public Action<string> ProgressEvent { get; set; }

        public UpdatesMapExplorer(Common common) : base(common)
        {
            UpdateStatus = Read<UpdateStatus>(CommonPaths.UpdatesStatusFile) ?? new UpdateStatus();
        }

        public UpdateStatus GetStatus() => UpdateStatus;

        /// <summary>Keeps and writes the status; a final status (done) is also logged with its source.</summary>
        public void SetStatus(UpdateStatus status, string source, bool done)
        {
            UpdateStatus = status;
            Write(CommonPaths.UpdatesStatusFile, status);
            if (done)
                Information($"{source}: {Serialize(status)}");
        }

        public void RefreshInstalled()
        {
            ProgressEvent?.Invoke("Reading installed updates");
            var dates = UpdatesSearcher.UpdatesHistorySync();
            var result = UpdatesSearcher.UpdatesSearchSync(UpdatesSearcher.FIND_INSTALLED_UPDATES);
            Write(CommonPaths.UpdatesInstalledFile, Convert(result.Updates, dates));
        }

        public void RefreshAvailable()
        {
            ProgressEvent?.Invoke("Searching available updates");
            var result = UpdatesSearcher.UpdatesSearchSync(UpdatesSearcher.FIND_AVAILABLE_UPDATES);
            UpdateCollectionAvailable = result.Updates;
            Write(CommonPaths.UpdatesAvailableFile, Convert(result.Updates, new Dictionary<string, DateTime>()));
        }

        public List<UpdateInfo> GetAvailable() => Read<List<UpdateInfo>>(CommonPaths.UpdatesAvailableFile) ?? new List<UpdateInfo>();

        public List<UpdateInfo> GetInstalled() => Read<List<UpdateInfo>>(CommonPaths.UpdatesInstalledFile) ?? new List<UpdateInfo>();

        private static List<UpdateInfo> Convert(UpdateCollection updates, Dictionary<string, DateTime> dates) =>
            updates.Cast<IUpdate2>().Select(u => IUpdateToUpdateInfo.Convert(u, dates)).Where(u => u != null).ToList();

        private T Read<T>(string file) where T : class => File.Exists(file) ? Deserialize<T>(File.ReadAllText(file)) : null;

        private void Write(string file, object data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, Serialize(data));
        }
    }
}
