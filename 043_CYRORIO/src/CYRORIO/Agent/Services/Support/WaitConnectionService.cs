using CYRORIO.Agent.Enums;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Utils.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Agent.Services.Support
{
    /// <summary>Waits for the servers: an endpoint is reachable when it answers HTTP at all; while one is not, it is
    /// checked again every minute and its Connected event fires once it answers.</summary>
    public sealed class WaitConnectionService : IWaitConnectionService, IDisposable
    {
        public enum CheckTypeEnum
        {
            ApiClient,
            Node,
            Sellario,
            SettingsService,
        }

        private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(60);
        private readonly ISettingsService _settingsService;
        private readonly IHttpClientFactory _clientFactory;
        private readonly ILogger _logger;
        private readonly Dictionary<CheckTypeEnum, bool> _waiting = new();
        private CancellationTokenSource _cts = new();

        public WaitConnectionService(ISettingsService settingsService, IHttpClientFactory clientFactory, ILoggerFactory loggerFactory)
        {
            _settingsService = settingsService;
            _clientFactory = clientFactory;
            _logger = loggerFactory.CreateLogger<WaitConnectionService>();
        }

        public event EventHandler OnApiClientConnected;
        public event EventHandler OnNodeConnected;
        public event EventHandler OnSellarioConnected;
        public event EventHandler OnSettingsServiceConnected;

        public bool IsWaitigFor(CheckTypeEnum checkType)
        {
            lock (_waiting)
                return _waiting.TryGetValue(checkType, out var waiting) && waiting;
        }

        public Task<bool> CheckApiClient(bool forceCheck, bool logDetail, AgentDataType dataType = AgentDataType.StatData) => Check(CheckTypeEnum.ApiClient, forceCheck, logDetail);

        /// <summary>The SELLARIO server is the API server here: the settings name no other.</summary>
        public Task<bool> CheckSellario(bool forceCheck, bool logDetail) => Check(CheckTypeEnum.Sellario, forceCheck, logDetail);

        public Task<bool> CheckNode(bool forceCheck, bool logDetail) => Check(CheckTypeEnum.Node, forceCheck, logDetail);

        public Task<bool> CheckSettingsService(bool forceCheck, bool logDetail) => Check(CheckTypeEnum.SettingsService, forceCheck, logDetail);

        public void Start(CheckTypeEnum checkType)
        {
            lock (_waiting)
            {
                if (IsWaitigFor(checkType)) return;
                _waiting[checkType] = true;
            }
            var token = _cts.Token;
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested && !await Reachable(checkType, false))
                {
                    await Task.Delay(RetryInterval, token);
                }
                lock (_waiting) _waiting[checkType] = false;
                if (!token.IsCancellationRequested) Connected(checkType);
            }, token);
        }

        public void StopChecks()
        {
            _cts.Cancel();
            _cts = new();
            lock (_waiting) _waiting.Clear();
        }

        public void Dispose() => _cts.Cancel();

        /// <returns>True when the endpoint is reachable (as the callers read it); false while it is waited for.</returns>
        private async Task<bool> Check(CheckTypeEnum checkType, bool forceCheck, bool logDetail)
        {
            if (IsWaitigFor(checkType)) return false;
            if (!forceCheck || await Reachable(checkType, logDetail)) return true;
            Start(checkType);
            return false;
        }

        private async Task<bool> Reachable(CheckTypeEnum checkType, bool logDetail)
        {
            var endpoint = checkType switch
            {
                CheckTypeEnum.Node => _settingsService.GetWorkerNodeEndpoint(),
                CheckTypeEnum.SettingsService => _settingsService.GetSettingsServiceEndpoint(),
                _ => _settingsService.GetApiClientEndpoint(),
            };
            try
            {
                using var client = _clientFactory.CreateClient(nameof(WaitConnectionService));
                using var response = await client.GetAsync(endpoint + "/");
                return true;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException)
            {
                if (logDetail) _logger.Warning($"{checkType} {endpoint} unreachable: {ex.Message}");
                else _logger.Debug($"{checkType} {endpoint} unreachable");
                return false;
            }
        }

        private void Connected(CheckTypeEnum checkType)
        {
            _logger.Information($"{checkType} reachable again");
            (checkType switch
            {
                CheckTypeEnum.Node => OnNodeConnected,
                CheckTypeEnum.Sellario => OnSellarioConnected,
                CheckTypeEnum.SettingsService => OnSettingsServiceConnected,
                _ => OnApiClientConnected,
            })?.Invoke(this, EventArgs.Empty);
        }
    }
}
