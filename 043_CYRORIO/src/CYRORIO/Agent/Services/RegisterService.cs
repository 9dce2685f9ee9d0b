using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Extensions;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Utils.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Agent.Services
{
    /// <summary>Registers the computer with the API: until it succeeds every minute, then once a day.</summary>
    public sealed class RegisterService : IRegisterService
    {
        private static readonly TimeSpan RetryInterval = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromDays(1);
        private readonly ISettingsService _settingsService;
        private readonly ISecurityService _securityService;
        private readonly IHttpClientFactory _clientFactory;
        private readonly ILogger _logger;
        private CancellationTokenSource _cts;

        public RegisterService(ISettingsService settingsService, ISecurityService securityService, IHttpClientFactory clientFactory, ILoggerFactory loggerFactory)
        {
            _settingsService = settingsService;
            _securityService = securityService;
            _clientFactory = clientFactory;
            _logger = loggerFactory.CreateLogger<RegisterService>();
        }

        public bool IsRegistered { get; private set; }

        public void Start()
        {
            Stop();
            var cts = _cts = new CancellationTokenSource();
            _ = Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    await Task.Delay(IsRegistered ? RefreshInterval : RetryInterval, cts.Token);
                    await TryRegisterAsync(false);
                }
            }, cts.Token);
        }

        public void Stop() => _cts?.Cancel();

        /// <param name="startServices">true: the services start on this answer, so its URL white list and upload limit are applied.</param>
        public async Task<bool> TryRegisterAsync(bool startServices)
        {
            try
            {
                var request = new RegisterRequestData { CompanyId = _settingsService.GetCompanyId()?.ToString() };
                RequestDataHelper.PrepareData(request, _settingsService.GetOwnerId(true), _settingsService.IsNetworkAgent(), _settingsService.GetSELLARIOStageKey(), _logger);
                using var client = _clientFactory.CreateClientWithRequestId(string.Empty, request.Computer.HID);
                var response = await client.PostAsync<RegisterRequestData, RegisterResponseData>(_settingsService.GetApiClientEndpoint() + ApiUrls.Register, request);
                if (response == null || response.Error)
                {
                    _logger.Warning($"Registration refused: {response?.ErrorCode} {response?.ErrorText}");
                    return IsRegistered = false;
                }
                if (startServices)
                {
                    _securityService.UrlWhiteList = response.UrlWhiteList ?? [];
                    if (response.MaxUploadFileSize > 0) _settingsService.MaxUploadFileSize = response.MaxUploadFileSize;
                }
                _logger.Information($"Registered {request.Computer.HID} (owner {request.Agent.OwnerId}), server time {response.ServerUtcTime:u}");
                return IsRegistered = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Registration failed");
                return IsRegistered = false;
            }
        }

        public void Dispose() => Stop();
    }
}
