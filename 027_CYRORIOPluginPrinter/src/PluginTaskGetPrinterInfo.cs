/*
 * Exposes the printer plugin as a command task and an hourly scheduled task that hand all work to
 * one static printer data provider. The host calls SetContext, then Load, runs Processing any
 * number of times, and finally calls Unload.
 */
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.DataProvider;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Attributes;
using System.Runtime;
using CYRORIO.Plugins.Shared.Printer;

namespace CYRORIO.Plugin.Printer
{
    [CommandTask("PrinterCmd")]
    [ScheduleEverySixtyMinutesTask(true, false, false)]
    public class PluginTaskGetPrinterInfo : PluginTaskCommon
    {
        private readonly PluginData pluginData = new PluginData(new Guid(Concat.PluginId()), Concat.PluginName(),
            VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetPrinterInfo>(), Concat.PluginDescription(),
            3000);
        public override PluginData PluginData => pluginData;
        public static Plugins.Shared.Printer.Printer DataProvider { get; set; }

        /// <summary>
        /// Static and shared by every instance. Load passes whichever context is current at that
        /// moment, so SetContext must run before Load to take effect.
        /// </summary>
        private static PluginTaskContextWrapper context = new PluginTaskContextWrapper(new PluginTaskContext<PluginTaskGetPrinterInfo>());
        public static void SetContext(object context)
        {
            PluginTaskGetPrinterInfo.context = new PluginTaskContextWrapper(context);
        }

        public static void Load(CancellationToken cancellationToken)
        {
            DataProvider = new Plugins.Shared.Printer.Printer(Root.Common.CreateNew(Concat.PluginName(), cancellationToken, context), false);
        }

        public override async Task<PluginTaskResult> Processing(string[] args = null, CancellationToken cancellationToken = default)
        {
            // Returns null until Load has run. The method awaits nothing, so it completes
            // synchronously.
            return DataProvider?.Processing(this, cancellationToken, args, context);
        }

        public static void Unload()
        {
            // Does nothing if Load was never called.
            DataProvider?.Unload();
        }
    }
}
