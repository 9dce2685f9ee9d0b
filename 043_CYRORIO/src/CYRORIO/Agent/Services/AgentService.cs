using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Extensions;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Models.Commands;
using CYRORIO.Agent.Models.Commands.Enums;
using CYRORIO.Agent.Services.Buffer;
using CYRORIO.Agent.Services.Checkers;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Agent.Services.GroupTasks;
using CYRORIO.Agent.Services.GroupTasks.Models;
using CYRORIO.Agent.Services.Settings;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Agent.SIO.Client;
using CYRORIO.Agent.SIO.Client.Interfaces;
using CYRORIO.Plugin.Manager.EventArgs;
using CYRORIO.Plugin.Manager.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Services
{
    /// <summary>The agent: registers, then runs the plugins, the settings loops, the upload buffer, the checkers,
    /// the group tasks and the command channel (Socket.IO), and joins their events.</summary>
    public sealed class AgentService : IAgentService
    {
        private static readonly TimeSpan RegisterRetryInterval = TimeSpan.FromMinutes(1);
        private readonly IServiceProvider _services;
        private readonly ISettingsService _settingsService;
        private readonly IRegisterService _registerService;
        private readonly IPluginTaskService _pluginTaskService;
        private readonly ITaskDataFactory _taskDataFactory;
        private readonly IBufferService _bufferService;
        private readonly IUpdateSettingsService _updateSettingsService;
        private readonly IUpdateAlertSettingsService _updateAlertSettingsService;
        private readonly IUpdateCommonSettingsService _updateCommonSettingsService;
        private readonly IConfiguration _configuration;
        private readonly IHttpClientFactory _clientFactory;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;
        private readonly CancellationTokenSource _cts = new();
        private SIOClientService _sioClient;

        public AgentService(IServiceProvider services, ISettingsService settingsService, IRegisterService registerService, IPluginTaskService pluginTaskService,
            ITaskDataFactory taskDataFactory, IBufferService bufferService, IUpdateSettingsService updateSettingsService,
            IUpdateAlertSettingsService updateAlertSettingsService, IUpdateCommonSettingsService updateCommonSettingsService,
            IConfiguration configuration, IHttpClientFactory clientFactory, ILoggerFactory loggerFactory)
        {
            _services = services;
            _settingsService = settingsService;
            _registerService = registerService;
            _pluginTaskService = pluginTaskService;
            _taskDataFactory = taskDataFactory;
            _bufferService = bufferService;
            _updateSettingsService = updateSettingsService;
            _updateAlertSettingsService = updateAlertSettingsService;
            _updateCommonSettingsService = updateCommonSettingsService;
            _configuration = configuration;
            _clientFactory = clientFactory;
            _loggerFactory = loggerFactory;
            _logger = loggerFactory.CreateLogger<AgentService>();
        }

        /// <summary>Completes when the agent has registered and started its parts.</summary>
        public Task Started => _started.Task;
        private readonly TaskCompletionSource _started = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Start(ProxyConfig proxyConfig, string pluginFilterName = null)
        {
            var token = _cts.Token;
            while (!_registerService.TryRegisterAsync(true).Result)
            {
                _logger.Warning($"Not registered; next attempt in {RegisterRetryInterval}");
                if (token.WaitHandle.WaitOne(RegisterRetryInterval)) return;
            }
            _registerService.Start();

            // Settings first, so the plugins' first runs already see ReadOnly/AllowPowerShell.
            _updateSettingsService.SettingsChanged += OnSettingsChanged;
            _updateAlertSettingsService.AlertSettingsChanged += OnAlertSettingsChanged;
            // The group tasks and SNMP devices of the first settings need their services initialised (scheduler, stored data).
            Run<IGroupTaskService>(s => s.Init());
            Run<ISnmpScannerService>(s => s.Init());
            _updateSettingsService.TryUpdateSettingsAsync().Wait();
            _updateSettingsService.Start();
            _updateAlertSettingsService.Start();
            _updateCommonSettingsService.Start();

            _bufferService.CreateHandler();
            if (_services.GetService(typeof(IBufferHandeService)) is BufferHandeService bufferHandeService)
            {
                bufferHandeService.DataWritten += OnDataWritten;
            }

            var pluginDirectory = _configuration["Settings:PluginsDirectory"] ?? Path.Combine(AppHelper.GetAppDirectoryName(), "Plugins");
            _pluginTaskService.TaskCompleted += OnTaskCompleted;
            _pluginTaskService.ReportMessage += OnReportMessage;
            _pluginTaskService.LoadPlugins(_settingsService.GetSELLARIOStageKey(), pluginDirectory, pluginFilterName, cancellationToken: token);
            _pluginTaskService.StartAsync().Wait(token);

            Run<IGroupTaskService>(s => s.Start());
            Run<ISnmpScannerService>(s => s.Start());
            Run<ICheckHidService>(s => s.Start());
            Run<ICheckMemoryService>(s => s.Start());
            Run<ICheckUpdateService>(s => s.Start());
            Run<INetworkService>(s => s.Start());

            if (proxyConfig?.Host != null)
            {
                _logger.Warning("The command channel connects directly: its socket library takes no proxy");
            }
            _sioClient = new SIOClientService((ICommandContext)_services.GetService(typeof(ICommandContext)), MSP360Data.GetHid(true), _loggerFactory)
            {
                OwnerId = _settingsService.GetOwnerId(),
                SessionId = MSP360Data.GetSessionId(true),
            };
            _sioClient.Connected += (_, _) => _logger.Information($"Connected to worker node {_settingsService.GetWorkerNodeEndpoint()}");
            _sioClient.Connect(_settingsService.GetWorkerNodeEndpoint(), null);
            _logger.Information("Agent started");
            _started.TrySetResult();
        }

        /// <summary>Starts one part; a part that fails to start is logged and the others still run.</summary>
        private void Run<T>(Action<T> start)
        {
            try
            {
                start((T)_services.GetService(typeof(T)));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"{typeof(T).Name} not started");
            }
        }

        private void OnSettingsChanged(object sender, SettingsChangedEventArgs e)
        {
            _pluginTaskService.SetSettingValue("ReadOnly", e.Data.ReadOnly.ToString());
            _pluginTaskService.SetSettingValue("AllowPowerShell", e.Data.AllowPowerShell.ToString());
            if (e.Data.ValidGroupTasks)
            {
                Run<IGroupTaskService>(s => s.UpdateData(e.Data.GroupTasks.Select(x => new GroupTaskWrapper { Descriptor = x }), e.GroupTaskGuidForceMode));
            }
            if (e.Data.ValidSnmpSettings)
            {
                Run<ISnmpScannerService>(s => s.UpdateData(e.Data.SnmpSettings));
            }
            if (e.Data.HideTrayIcon != File.Exists(AppHelper.TraySettingsHidePath))
            {
                Run<INotifyService>(s =>
                {
                    if (e.Data.HideTrayIcon) File.WriteAllText(AppHelper.TraySettingsHidePath, string.Empty);
                    else File.Delete(AppHelper.TraySettingsHidePath);
                    // The tray rechecks its icon's visibility on this notice.
                    s.Notify(new NotifyMessageData { Type = NotifyType.Info, Title = "checkhidetray", Detail = string.Empty }, true);
                });
            }
        }

        private void OnAlertSettingsChanged(object sender, AlertSettingsChangedEventArgs e)
        {
            _pluginTaskService.SetSettingValue("AlertSettings", e.AlertSettings);
            _pluginTaskService.SetSettingValue("AlertSettingsLastModifiedUtcTime", e.LastModifiedUtcTime?.ToString("o"));
            _pluginTaskService.SetSettingValue("AlertSettingsPostActionScripts", e.PostActions == null ? null : JsonConvert.SerializeObject(e.PostActions));
        }

        /// <summary>A plugin result goes to the upload buffer when it differs from the last one of its plugin.</summary>
        private void OnTaskCompleted(object sender, PluginTaskCompletedEventArgs e)
        {
            if (e.Error || e.Result == null)
            {
                _logger.Warning($"Task {e.PluginData?.Name} {e.TaskGuid} failed: {e.Exception?.Message}");
                return;
            }
            var taskData = _taskDataFactory.Create(e.TaskGuid, e.PluginData, e.Result, true, out var hasChanges);
            _logger.Debug($"Task {e.PluginData?.Name} {e.TaskGuid} completed, changed: {hasChanges}");
            if (hasChanges)
            {
                _bufferService.UpdateData(taskData);
            }
        }

        /// <summary>A plugin's message for a server channel (async progress, data and final results) is posted as the agent's own channel messages are.</summary>
        private void OnReportMessage(object sender, ReportMessageEventArgs e)
        {
            var message = e.Message;
            _logger.Debug($"Task {message.TaskGuid}: {message.Message} ({message.Progress}%), channel {message.ChannelId}");
            if (string.IsNullOrEmpty(message.ChannelId)) return;
            SendAsync(message.ChannelId, message.ChannelMessage, message.ChannelData)
                .ContinueWith(t => _logger.Error(t.Exception, $"Channel message of task {message.TaskGuid} not sent"), TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnDataWritten(object sender, TaskData[] data)
        {
            foreach (var item in data)
            {
                _pluginTaskService.ReportDataWritten(item.InstanceId, item.RawData.Id, item.RawData.Time, item.RawData.StorageGuid, item.RawData.StatData);
            }
        }

        public void Stop()
        {
            _logger.Information("Agent stopping");
            _cts.Cancel();
            _sioClient?.Disconnect();
            _registerService.Stop();
            _updateSettingsService.Stop();
            _updateAlertSettingsService.Stop();
            _updateCommonSettingsService.Stop();
            Run<IGroupTaskService>(s => s.Stop());
            Run<ISnmpScannerService>(s => s.Stop());
            Run<ICheckHidService>(s => s.Stop());
            Run<ICheckMemoryService>(s => s.Stop());
            Run<ICheckUpdateService>(s => s.Stop());
            Run<INetworkService>(s => s.Stop());
            _pluginTaskService.StopAsync().Wait();
            _bufferService.DeleteHandler().Wait();
        }

        public void Pause(TimeSpan time)
        {
            _logger.Information($"Pause for {time}");
            _pluginTaskService.PauseAsync(time).Wait();
        }

        public void Continue()
        {
            _logger.Information("Continue");
            _pluginTaskService.ContinueAsync().Wait();
        }

        public GetServiceInfoResultData GetServiceInfo()
        {
            var result = new GetServiceInfoResultData { ServiceState = _pluginTaskService.State.ToString(), CompanyId = _settingsService.GetCompanyId()?.ToString() };
            RequestDataHelper.PrepareData(result, _settingsService.GetOwnerId(), _settingsService.IsNetworkAgent(), _settingsService.GetSELLARIOStageKey(), _logger);
            return result;
        }

        /// <summary>Posts a message for a server channel (MessageRequestData) to the API.</summary>
        public async Task SendAsync(string channelId, string message, string data)
        {
            var request = new MessageRequestData { MessageId = channelId, Message = message, Data = data };
            RequestDataHelper.PrepareData(request, _settingsService.GetOwnerId(), _settingsService.IsNetworkAgent(), _settingsService.GetSELLARIOStageKey(), _logger);
            using var client = _clientFactory.CreateClientWithRequestId(string.Empty, request.Computer.HID);
            await client.PostAsync<MessageRequestData, ErrorResponseData>(_settingsService.GetApiClientEndpoint() + Helpers.ApiUrls.Message, request);
        }

        public void Dispose()
        {
            _cts.Cancel();
            _sioClient?.Dispose();
        }
    }
}
