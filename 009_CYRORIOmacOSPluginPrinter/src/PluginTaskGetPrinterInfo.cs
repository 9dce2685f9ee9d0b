/*
 * Runs a printer-info plugin task, registered under a command name and an hourly schedule, by
 * handing all work to one static Printers provider. SetContext wraps a host context, Load builds
 * the provider with that context, Processing forwards each run to it, and Unload releases it. The
 * context and provider are static, so every instance shares them. Load must run before Processing,
 * or the call is never forwarded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Enums;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.macOS.Plugin.Printer
{
    [CommandTask("PrinterCmd")]
    [ScheduleEverySixtyMinutesTask(true, false, false)]
    public class PluginTaskGetPrinterInfo : DataProvider.PluginTaskCommon
    {
        public override PluginData PluginData => _pluginData;

        public static Plugins.Shared.Printers? DataProvider { get; set; }

        public static void SetContext(object context)
        {
            // Only providers built by later Load calls receive this context.
            _context = new PluginTaskContextWrapper(context);
        }

        public new static void Load(CancellationToken cancellationToken)
        {
            DataProvider = new (Root.Common.CreateNew(TextCache.GetFirstText(), cancellationToken, _context), false);
        }
        
        public override async Task<PluginTaskResult> Processing(string[]? args = null, CancellationToken cancellationToken = new CancellationToken())
        {
            return DataProvider?.Processing(this, cancellationToken, args, _context);
        }

        public new static void Unload()
        {
            // Without a prior Load this does nothing.
            DataProvider?.Unload();
        }

        /// <summary>
        /// The version part comes from this assembly's file version.
        /// </summary>
        private readonly PluginData _pluginData = new (new Guid(TextCache.GetSecondText()), TextCache.GetFirstText(), 
            CYRORIO.DataProvider.VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetPrinterInfo>(), TextCache.GetThirdText(), 3000);
        /// <summary>
        /// This is the default context, used when SetContext is never called.
        /// </summary>
        private static PluginTaskContextWrapper _context = new (new PluginTaskContext<PluginTaskGetPrinterInfo>());
    }
}
