/*
 * Runs the summary async-reader task as a plugin command, delegating each run to a static
 * SummaryAsyncReader created in Load and released in Unload. It has no schedule attribute, and its
 * PluginData uses the ASYNC_READER identity values. Processing returns null until Load has set the
 * provider.
 */
using System.Threading;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading.Tasks;
using CYRORIO.Plugins.Shared.Summary;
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
    [CommandTask("SummaryAsyncReaderCmd")]
    public class PluginTaskGetSummaryInfoAsyncReader : PluginTaskCommon
    {
        private readonly PluginData pluginData = new PluginData(new(GUID_STRING_ASYNC_READER), NAME_ASYNC_READER,
            VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetSummaryInfoAsyncReader>(),
            AUTHOR_ASYNC_READER, logCut: 3000);

        public override PluginData PluginData => pluginData;

        /// <summary>
        /// Shared by all instances; Unload calls Unload on it but keeps the reference, so
        /// DataProvider stays non-null afterwards.
        /// </summary>
        private static SummaryAsyncReader dataProvider;
        public static SummaryAsyncReader DataProvider { get => dataProvider; set => dataProvider = value; }

        private static PluginTaskContextWrapper contextWrapper = new(new PluginTaskContext<PluginTaskGetSummaryInfoAsyncReader>());
        /// <summary>
        /// Hides the base SetContext; Load captures the wrapper current when it runs, while
        /// Processing reads it on every call.
        /// </summary>
        public static new void SetContext(object context) => contextWrapper = new(context);

        public static void Load(CancellationToken cancellationToken)
            => DataProvider = new(Common.CreateNew(NAME_ASYNC_READER, cancellationToken, contextWrapper), false);

        public override async Task<PluginTaskResult> Processing(string[] args = null,
                                                                CancellationToken cancellationToken = default)
            => DataProvider?.Processing(this, cancellationToken, args, contextWrapper);

        public static void Unload() => DataProvider?.Unload();
    }
}
