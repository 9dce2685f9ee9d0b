using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Utils;
using Microsoft.Extensions.Configuration;

namespace CYRORIO.Agent.Settings.Services
{
    /// <summary>Reads the configuration section "Settings" (ApiClientEndpoint, WorkerNodeEndpoint, SettingsServiceEndpoint,
    /// OwnerId, SELLARIOStageKey, MaxUploadFileSize); folders lie under <see cref="AppHelper.AppDataPath"/>.</summary>
    public class SettingsService : ISettingsService
    {
        private readonly IConfigurationSection _section;
        private Guid? _companyId;

        public SettingsService(IConfiguration configuration)
        {
            _section = configuration.GetSection("Settings");
            MaxUploadFileSize = _section.GetValue("MaxUploadFileSize", 1_000_000L);
        }

        public long MaxUploadFileSize { get; set; }

        public string GetApiClientEndpoint() => _section["ApiClientEndpoint"]?.TrimEnd('/');

        public string GetWorkerNodeEndpoint() => _section["WorkerNodeEndpoint"]?.TrimEnd('/');

        public string GetSettingsServiceEndpoint() => _section["SettingsServiceEndpoint"]?.TrimEnd('/');

        /// <param name="required">true throws when no owner is configured.</param>
        public Guid GetOwnerId(bool required = false)
        {
            var ownerId = _section.GetValue<Guid>("OwnerId");
            if (required && ownerId == Guid.Empty)
            {
                throw new InvalidOperationException("Settings:OwnerId is not configured");
            }
            return ownerId;
        }

        public string GetSELLARIOStageKey() => _section["SELLARIOStageKey"];

        public Guid? GetCompanyId() => _companyId;

        public void SetCompanyId(Guid? companyId) => _companyId = companyId;

        public bool IsNetworkAgent() => MSP360Data.GetNetworkAgent();

        public string GetZipDataStoreFolder() => AppHelper.CombineAppDataPath("data", "zip");

        public string GetSchedulerStore() => AppHelper.CombineAppDataPath("data", "scheduler");

        public string GetCommandResultStoreFolder() => AppHelper.CombineAppDataPath("data", "commands");
    }
}
