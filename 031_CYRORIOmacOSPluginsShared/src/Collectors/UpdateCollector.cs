/*
 * Summarises pending software updates by reading the JSON list of available updates that
 * Update.GetAvailableUpdates writes to CommonPaths.UpdatesAvailableFile. GetSummaryStateInfo
 * refills the public UpdateInfoList from that file on every call. It reports Warning with the
 * count when the list is non-empty, and OK with a value of 0 otherwise.
 */
using CYRORIO.Plugins.CommonDefines;
using System;
using System.Collections.Generic;
using System.IO;

using Root = CYRORIO.Root;
namespace CYRORIO.macOS.Plugins.Shared.Collectors
{
    using Stat = CYRORIO.Stat.Models;

    public class UpdateCollector : Root.Common
    {
        public List<Stat.Entities.UpdateInfo> UpdateInfoList { get; set; } = new List<Stat.Entities.UpdateInfo>();
        private object _Locker = new object();
        public UpdateCollector(Root.Common common) : base(common)
        {
            
        }
        public Stat.Entities.SummaryStateInfo GetSummaryStateInfo()
        {
            Stat.Entities.SummaryStateInfo result = new Stat.Entities.SummaryStateInfo() { Title = "Update", State = Stat.Entities.SummaryState.Pending, Description = "Pending" };
            try
            {
                // If anything in this try throws, the result keeps its initial Pending state. A
                // file that cannot be read arrives here as an empty list and gives OK.
                UpdateInfoList.Clear();
                UpdateInfoList.AddRange(LoadAvailable());
                result.Value = "0";
                result.State = Stat.Entities.SummaryState.OK;
                result.Description = "All updates are installed";
                if (UpdateInfoList.Count > 0)
                {
                    result.Value = UpdateInfoList.Count.ToString();
                    result.State = Stat.Entities.SummaryState.Warning;
                    result.Description = "Available updates";
                }
                return result;

            }
            catch (Exception e)
            {
                Error(e);
            }
            return result;
        }
        /// <summary>
        /// Concurrent calls are serialised through _Locker. A missing file, or a read or parse
        /// error, is logged and returns a new empty list instead of null.
        /// </summary>
        public List<Stat.Entities.UpdateInfo> LoadAvailable()
        {
            lock(_Locker)
            {
                try
                {
                    if (File.Exists(CommonPaths.UpdatesAvailableFile))
                    {
                        return Deserialize<List<Stat.Entities.UpdateInfo>>(File.ReadAllText(CommonPaths.UpdatesAvailableFile));
                    }
                }
                catch (Exception e)
                {
                    Error(e);
                }
                return new List<Stat.Entities.UpdateInfo>();
            }
        }
    }
}
