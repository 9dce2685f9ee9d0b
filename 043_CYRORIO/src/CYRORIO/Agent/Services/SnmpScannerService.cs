using CYRORIO.Agent.Detectors.Snmp;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Options;
using CYRORIO.Agent.Services.Buffer;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Control.Models;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Utils.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Task = System.Threading.Tasks.Task;

namespace CYRORIO.Agent.Services
{
    /// <summary>Polls the SNMP devices of the SNMP settings (SnmpScannerOptions cadence), runs the detectors of their
    /// type's alerts on the state change and the polled variables, and puts the raised alerts into the stat upload
    /// (plugin data "snmp"). Settings and device states are kept in the agent's storage.</summary>
    public sealed class SnmpScannerService : ISnmpScannerService
    {
        private const string SettingsKey = "SnmpSettings";
        private const string StatesKey = "SnmpStates";
        private static readonly PluginData SnmpPluginData = new(Guid.Empty, "snmp", typeof(SnmpScannerService).Assembly.GetName().Version, "SNMP device alerts");

        /// <summary>Detector names an alert's Detector gives (alone, or as "Type" of a JSON object that is the detector's data).</summary>
        private static readonly Dictionary<string, Func<SnmpDetectorBase>> Detectors = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Online"] = () => new SnmpDeviceOnlineDetector(), ["Offline"] = () => new SnmpDeviceOfflineDetector(),
            ["Authorized"] = () => new SnmpDeviceAuthorizedDetector(), ["Unauthorized"] = () => new SnmpDeviceUnauthorizedDetector(),
            ["Expression"] = () => new SnmpExpressionDetector(), ["Regexp"] = () => new SnmpRegexpDetector(), ["PrinterErrors"] = () => new SnmpPrinterErrorsDetector(),
        };

        private readonly SnmpScannerOptions _options;
        private readonly IStorageManager _storageManager;
        private readonly ITaskDataFactory _taskDataFactory;
        private readonly IBufferService _bufferService;
        private readonly ILogger _logger;
        private readonly ProcessWorker _worker;
        private readonly Dictionary<Guid, SnmpStateData> _states = new();
        private SnmpSettings _settings;

        public SnmpScannerService(IOptions<SnmpScannerOptions> options, IStorageManager storageManager, ITaskDataFactory taskDataFactory, IBufferService bufferService,
            IWaitConnectionService waitConnectionService, ILoggerFactory loggerFactory)
        {
            _options = options.Value;
            _storageManager = storageManager;
            _taskDataFactory = taskDataFactory;
            _bufferService = bufferService;
            _logger = loggerFactory.CreateLogger<SnmpScannerService>();
            _worker = new ProcessWorker(nameof(SnmpScannerService), _options.DelayInSeconds, waitConnectionService, _ => Task.FromResult(Scan()), _logger);
        }

        /// <summary>The alerts the last scan raised.</summary>
        public LiveAlertData[] LastAlerts { get; private set; } = [];

        public void Init()
        {
            var storage = _storageManager.GetDefaultStorageId();
            if (_storageManager.TryGetData(storage, SettingsKey, out SnmpSettings settings)) _settings = settings;
            if (_storageManager.TryGetData(storage, StatesKey, out Dictionary<Guid, SnmpStateData> states))
            {
                foreach (var state in states) _states[state.Key] = state.Value;
            }
        }

        public void Start(TimeSpan? pauseTime = default) => _worker.Start(pauseTime is { } p && p != TimeSpan.Zero ? (int)p.TotalSeconds : _options.InitialDelayInSeconds);

        public void Stop() => _worker.Stop();

        public void UpdateData(SnmpSettings data)
        {
            lock (_states)
            {
                _settings = data;
                SaveStorage(false);
            }
            _logger.Information($"SNMP settings: {data?.DeviceData?.Length ?? 0} devices, {data?.Alerts?.Length ?? 0} alerts");
            _worker.Force();
        }

        public void SaveStorage(bool useLocker = true)
        {
            if (useLocker) Monitor.Enter(_states);
            try
            {
                var storage = _storageManager.GetDefaultStorageId();
                _storageManager.SetData(storage, SettingsKey, _settings, false);
                _storageManager.SetData(storage, StatesKey, _states, false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                if (useLocker) Monitor.Exit(_states);
            }
        }

        private ProcessWorkerActionResult Scan()
        {
            var settings = _settings;
            var alerts = new List<LiveAlertData>();
            foreach (var device in settings?.DeviceData ?? [])
            {
                var auth = device.AuthData;
                var deviceAlerts = (settings.Alerts ?? []).Where(x => x.SnmpDeviceTypeId == auth.SnmpDeviceTypeId).ToArray();
                var oids = deviceAlerts.SelectMany(x => (x.Oids ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).Distinct().ToArray();
                var info = SnmpHelper.GetDeviceInfo(auth.SnmpDeviceGuid, auth.Endpoint, auth.SnmpAuthData, oids.Where(x => !x.EndsWith('#')).ToArray(), false, 5000, true, false, _logger);
                var variables = info.Variables.ToList();
                if (info.Online && !info.Unauthorized && oids.Any(x => x.EndsWith('#')))
                {
                    variables.AddRange(SnmpHelper.GetDeviceOids(auth.Endpoint, auth.SnmpAuthData, oids.Where(x => x.EndsWith('#')).ToArray(), false, 5000, true, false, _logger));
                }
                var newState = new SnmpStateData { Online = info.Online, Unauthorized = info.Unauthorized };
                SnmpStateData oldState;
                lock (_states)
                {
                    _states.TryGetValue(auth.SnmpDeviceGuid, out oldState);
                    _states[auth.SnmpDeviceGuid] = newState;
                }
                foreach (var alert in deviceAlerts)
                {
                    var data = alert.Detector?.TrimStart().StartsWith('{') == true ? JObject.Parse(alert.Detector) : null;
                    var name = data?["Type"]?.ToString() ?? alert.Detector;
                    if (name == null || !Detectors.TryGetValue(name, out var create))
                    {
                        _logger.Warning($"SNMP alert {alert.Name}: unknown detector {alert.Detector}");
                        continue;
                    }
                    using var detector = create();
                    foreach (var raised in detector.Detect(data, device.Name, device.Type, auth, alert.Title, oldState, newState, alert.Oids ?? string.Empty, variables))
                    {
                        _logger.Information($"SNMP alert {raised}");
                        alerts.Add(new LiveAlertData
                        {
                            Hash = raised.Hash, AlertId = alert.AlertTypeGuid.ToString(), Type = alert.Name, State = raised.State, Title = raised.Title,
                            Message = raised.Message, Data = JsonConvert.SerializeObject(variables), BeginUtcTime = DateTime.UtcNow,
                        });
                    }
                }
            }
            SaveStorage();
            LastAlerts = alerts.ToArray();
            if (alerts.Count > 0)
            {
                _bufferService.UpdateData(_taskDataFactory.Create(Guid.Empty, SnmpPluginData, new PluginTaskResult(alerts), false, out _));
            }
            return new ProcessWorkerActionResult();
        }

        public void Dispose() => _worker.Dispose();
    }
}
