using System.Threading;
using System.Threading.Tasks;
using CYRORIO.Plugin.Base;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.DataProvider;
using CYRORIO.Root;
using CYRORIO.macOS.Plugins.Shared;
using Strings;

namespace CYRORIO.macOS.Plugin.Update
{
    [CommandTask("UpdateCmd")]
    [ScheduleTask(1800, 1800, true, false, false)]
    public class PluginTaskGetUpdateInfo : PluginTaskCommon
    {
        private readonly PluginData _pluginData = new(
            new(StringTable.GetStringSlot1()),
            StringTable.GetStringSlot0(),
            VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetUpdateInfo>(),
            StringTable.GetStringSlot2(),
            3000
        );

        public override PluginData PluginData => _pluginData;

        public new static CYRORIO.macOS.Plugins.Shared.Update DataProvider { get; set; }

        /// <summary>
        /// Default context keeps Load usable when SetContext is never called.
        /// </summary>
        static PluginTaskContextWrapper _context = new(new PluginTaskContext<PluginTaskGetUpdateInfo>());

        public static void SetContext(object context)
        {
            _context = new PluginTaskContextWrapper(context);
        }

        public static void Load(CancellationToken cancellationToken)
        {
            // Load captures whatever _context holds at this moment, so SetContext must run first
            // for the provider to receive the supplied context.
            DataProvider = new(Root.Common.CreateNew(StringTable.GetStringSlot0(), cancellationToken, _context), false);
        }

        public override async Task<PluginTaskResult> Processing(
            string[] args = null, CancellationToken cancellationToken = default)
        {
            // Before Load runs, DataProvider is null and the task completes with a null result
            // instead of throwing.
            return DataProvider?.Processing(this, cancellationToken, args, _context);
        }

        public static void Unload()
        {
            DataProvider?.Unload();
        }
    }
}
