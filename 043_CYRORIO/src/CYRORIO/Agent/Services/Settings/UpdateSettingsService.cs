using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Extensions;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Models.Commands.Enums;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Agent.Services.Settings
{
    /// <summary>Loads the agent settings (read-only mode, PowerShell, group tasks, SNMP, company) from the API.</summary>
    public sealed class UpdateSettingsService : UpdateSettingsServiceBase, IUpdateSettingsService
    {
        public UpdateSettingsService(INotifyService notifyService, ISettingsService settingsService, IHttpClientFactory clientFactory, ILoggerFactory loggerFactory)
            : base(notifyService, settingsService, clientFactory, loggerFactory)
        {
        }

        public string Description => "settings";

        public event EventHandler<SettingsChangedEventArgs> SettingsChanged;

        public event EventHandler<Exception> OnError;

        public override Task<bool> TryUpdateSettingsAsync() => TryUpdateSettingsAsync(SettingsType.Base);

        public async Task<bool> TryUpdateSettingsAsync(SettingsType type = SettingsType.Base, Guid? groupTaskGuidForceMode = default)
        {
            try
            {
                var request = new SettingsRequestData { CompanyId = _settingsService.GetCompanyId()?.ToString() };
                RequestDataHelper.PrepareData(request, _settingsService.GetOwnerId(true), _settingsService.IsNetworkAgent(), _settingsService.GetSELLARIOStageKey(), _logger);
                using var client = _clientFactory.CreateClientWithRequestId(string.Empty, request.Computer.HID);
                var response = await client.PostAsync<SettingsRequestData, SettingsResponseData>(_settingsService.GetApiClientEndpoint() + ApiUrls.Settings, request);
                if (response == null)
                {
                    return false;
                }
                if (response.Error)
                {
                    throw new ProblemException(response.ErrorCode, response.ErrorText, AppHelper.GetComputerName(), ProblemPriority.Low);
                }
                if (response.ValidCompanyId)
                {
                    _settingsService.SetCompanyId(response.CompanyId);
                }
                _logger.Information($"Settings ({type}) loaded: ReadOnly={response.ReadOnly}, AllowPowerShell={response.AllowPowerShell}");
                _settingsInitialized = true;
                SettingsChanged?.Invoke(this, new SettingsChangedEventArgs(response, groupTaskGuidForceMode));
                return true;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                OnError?.Invoke(this, exception);
                return false;
            }
        }
    }
}
