/*
 * Runs a plugin task, marked by attributes as a command task and an hourly scheduled task, by
 * forwarding its work to a static services provider. SetContext replaces the static context
 * wrapper, Load builds the provider from that wrapper, Processing delegates to the provider and
 * Unload releases it. The wrapper and provider are static, so every instance shares them, and
 * SetContext must run before Load for the provider to be built on the new context.
 */
using CYRORIO.DataProvider;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Root;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.macOS.Plugin.Service
{
    [CommandTask("ServiceCmd")]
    [ScheduleEverySixtyMinutesTask(true, false, false)]
    public class PluginTaskGetServiceInfo : PluginTaskCommon
    {
        private readonly PluginData _pluginData = new(Guid.Parse(ServiceConstants.PLUGIN_GUID), ServiceConstants.PLUGIN_NAME, VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetServiceInfo>(), ServiceConstants.PLUGIN_SHORT_DESCRIPTION, 3000);

        /// <summary>
        /// This default wrapper is used until SetContext replaces it.
        /// </summary>
        private static CYRORIO.Plugin.Base.Wrappers.PluginTaskContextWrapper _pluginTaskContextWrapper =
            new CYRORIO.Plugin.Base.Wrappers.PluginTaskContextWrapper(
                    new CYRORIO.Plugin.Base.Wrappers.PluginTaskContext<PluginTaskGetServiceInfo> ());

        public override PluginData PluginData => _pluginData;

        private static CYRORIO.macOS.Plugins.Shared.Services _dataProvider;

        public static CYRORIO.macOS.Plugins.Shared.Services DataProvider
        {
            get => _dataProvider; set => _dataProvider = value;
        }


        public static  void SetContext(object context)
        {
            _pluginTaskContextWrapper = new CYRORIO.Plugin.Base.Wrappers.PluginTaskContextWrapper(context);
        }

        public static void Load(CancellationToken cancellationToken)
        {
            DataProvider = new CYRORIO.macOS.Plugins.Shared.Services(Root.Common.CreateNew(ServiceConstants.PLUGIN_NAME, cancellationToken, _pluginTaskContextWrapper), false);
        }

        public override async Task<PluginTaskResult> Processing(string[] args = null, CancellationToken cancellationToken = default)
        {
            // If Load has not run, DataProvider is null and the task returns a null result.
            return DataProvider?.Processing(this, cancellationToken, args, _pluginTaskContextWrapper);
        }

        public static void Unload()
        {
            // If Load has not run, this does nothing.
            DataProvider?.Unload();
        }
    }
}
