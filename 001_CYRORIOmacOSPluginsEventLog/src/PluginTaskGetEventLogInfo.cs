/*
 * Runs an event-log plugin task, either as a command or on an hourly schedule, and passes all work
 * to one shared static data provider. SetContext should be called before Load, because Load reads
 * the context as it stands at that moment. Processing and Unload only act once Load has run.
 */
using CYRORIO.Plugin.Base;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using System;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.DataProvider;
using CYRORIO.macOS.Plugins.Shared;
using CYRORIO.Root;
using Localization;

namespace CYRORIO.macOS.Plugins.EventLog
{
    [CommandTask("EventLogCmd")]
    [ScheduleEverySixtyMinutesTask(true, false, false)]
    public class PluginTaskGetEventLogInfo : PluginTaskCommon
    {
        /// <summary>
        /// Static, so every instance shares one context; it starts with a default context built for
        /// this type.
        /// </summary>
        private static PluginTaskContextWrapper context = new PluginTaskContextWrapper(new PluginTaskContext<PluginTaskGetEventLogInfo>());

        /// <summary>
        /// The Guid is parsed from the second label, so a label that is not a valid Guid string
        /// throws during construction.
        /// </summary>
        private readonly PluginData pluginData = new(new Guid(StringTable.GetSecondLabel()),
                                                     StringTable.GetFirstLabel(),
                                                     VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetEventLogInfo>(),
                                                     StringTable.GetThirdLabel(),
                                                     3000);

        public override PluginData PluginData => pluginData;

        private static CYRORIO.macOS.Plugins.Shared.EventLog dataProvider;
        public static CYRORIO.macOS.Plugins.Shared.EventLog DataProvider { get => dataProvider; set => dataProvider = value; }

        public static void SetContext(object context) => PluginTaskGetEventLogInfo.context = new PluginTaskContextWrapper(context);

        public static void Load(CancellationToken cancellationToken)
        {
            // Builds the provider from the first label, the caller's token and the current
            // context.
            DataProvider = new(Root.Common.CreateNew(StringTable.GetFirstLabel(), cancellationToken, context), false);
        }


        /// <summary>
        /// Returns null when Load has not set DataProvider.
        /// </summary>
        public override async Task<PluginTaskResult> Processing(string[] args = null, CancellationToken cancellationToken = default) => DataProvider?.Processing(this, cancellationToken, args, context);
        /// <summary>
        /// Does nothing if Load never ran; DataProvider is not cleared afterwards.
        /// </summary>
        public static void Unload() => DataProvider?.Unload();
    }
}
