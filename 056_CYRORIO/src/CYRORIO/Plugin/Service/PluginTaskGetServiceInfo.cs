using System;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.DataProvider;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugins.Shared.Service;
using CYRORIO.Root;
using Strings;


namespace CYRORIO.Plugin.Service
{
    [CommandTask("ServiceCmd")]
    [ScheduleEverySixtyMinutesTask(true, false, false)]
    public class PluginTaskGetServiceInfo : PluginTaskCommon
    {
        /// <summary>
        /// Static, so all instances share one wrapper; SetContext replaces it.
        /// </summary>
        private static PluginTaskContextWrapper? PluginTaskContextWrapper = new(new PluginTaskContext<PluginTaskGetServiceInfo>());

        /// <summary>
        /// GetId must yield a 36-character GUID string, or the Guid constructor throws when an
        /// instance is created.
        /// </summary>
        private readonly PluginData _PluginData = new(new Guid(LazyStrings.GetId()), LazyStrings.GetName(), VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetServiceInfo>(), LazyStrings.GetDescription(), 3_000);
        public override PluginData PluginData { get { return _PluginData; } }

        static Plugins.Shared.Service.Service? _DataProvider;
        public static Plugins.Shared.Service.Service? DataProvider
        {
            get
            {
                return _DataProvider;
            }

            set
            {
                _DataProvider = value;
            }
        }

        /// <summary>
        /// Call before Load: Load hands the current wrapper to the provider, and a later
        /// replacement reaches only Processing.
        /// </summary>
        public static void SetContext(object context)
        {
            PluginTaskContextWrapper = new(context);
        }

        public static void Load(CancellationToken cancellationToken)
        {
            DataProvider = new(CYRORIO.Root.Common.CreateNew(LazyStrings.GetName(), cancellationToken, PluginTaskContextWrapper), false);
        }

        public override async Task<PluginTaskResult> Processing(string[]? args = null, CancellationToken cancellationToken = default)
        {
            return DataProvider?.Processing(this, cancellationToken, args, PluginTaskContextWrapper);
        }

        public static void Unload()
        {
            // Does nothing if Load never ran.
            DataProvider?.Unload();
        }
    }
}
