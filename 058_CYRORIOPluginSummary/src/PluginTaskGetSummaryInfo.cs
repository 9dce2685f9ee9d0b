/*
 * Runs the summary task as a plugin command and on a minute schedule, delegating work to a static
 * Summary provider created in Load and released in Unload. Processing forwards the task, token,
 * arguments and current context wrapper to that provider, yielding null until Load has run.
 * ReportDataWritten clears the antivirus collector's last alert once written data mentions that
 * alert's GUID.
 */
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.Plugins.Shared.Summary;
using CYRORIO.Plugins.Shared.Summary.Collectors;
using static CYRORIO.Root.Common.WrapInfo;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.DataProvider;
using CYRORIO.Root;
using static CYRORIO.Plugin.Summary.PluginInfo;
using VersionHelper = CYRORIO.DataProvider.VersionHelper;

namespace CYRORIO.Plugin.Summary
{
    [CommandTask("SummaryCmd")]
    [ScheduleEveryMinuteTask(true, true, true)]
    public class PluginTaskGetSummaryInfo : PluginTaskCommon
    {
        private readonly PluginData pluginData = new PluginData(new(GUID_STRING), NAME,
            VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetSummaryInfo>(),
            AUTHOR, logCut: 0);

        public override PluginData PluginData => pluginData;

        /// <summary>
        /// Static, so one provider serves every instance; each instance only owns its PluginData.
        /// </summary>
        private static CYRORIO.Plugins.Shared.Summary.Summary dataProvider;
        public static CYRORIO.Plugins.Shared.Summary.Summary DataProvider { get => dataProvider; set => dataProvider = value; }

        private static PluginTaskContextWrapper contextWrapper = new(new PluginTaskContext<PluginTaskGetSummaryInfo>());
        public static new void SetContext(object context) => contextWrapper = new(context);

        /// <summary>
        /// Passes the wrapper current at this moment; a later SetContext changes what Processing
        /// passes, not the one given to Common.CreateNew here.
        /// </summary>
        public static void Load(CancellationToken cancellationToken)
            => DataProvider = new(Common.CreateNew(NAME, cancellationToken, contextWrapper), false);

        public override async Task<PluginTaskResult> Processing(string[] args = null,
                                                                CancellationToken cancellationToken = default)
            => DataProvider?.Processing(this, cancellationToken, args, contextWrapper);

        public static void Unload() => DataProvider?.Unload();

        public override async Task ReportDataWritten(System.Guid _resultGuid, System.DateTime resultTime,
                                                     System.Guid? storageGuid, string data,
                                                     CancellationToken cancellationToken = default)
        {
            // Match and reset run under AntivirusLogCollector's lock, so code taking that lock
            // never sees the GUID change between them.
            lock (AntivirusLogCollector.LastAlertLocker)
            {
                try
                {
                    // A stored GUID matches inside data in any letter case; empty data or no
                    // stored GUID leaves the alert untouched.
                    if (!string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(AntivirusLogCollector.LastAlertGUID) &&
                        data.Contains(AntivirusLogCollector.LastAlertGUID, System.StringComparison.OrdinalIgnoreCase))
                    {
                        AntivirusLogCollector.LastAlert = null;
                        AntivirusLogCollector.LastAlertGUID = null;
                    }
                }
                catch (System.Exception ex)
                {
                    // Logging errors are swallowed so the alert is still cleared after any
                    // failure.
                    try { if (contextWrapper != null) new LoggerWrapper(contextWrapper.GetLogger())?.LogError(ex, ex?.Message); } catch { }
                    AntivirusLogCollector.LastAlert = null;
                    AntivirusLogCollector.LastAlertGUID = null;
                }
            }
        }
    }
}
