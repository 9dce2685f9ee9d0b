// SNMP commands that CommandService runs: the registration base of the scan/discovery/login commands, broadcast
// discovery, and the state/info/OID reads of known devices (through Helpers/SnmpHelper and 036 NetworkAssistant).
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Extensions;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Models.Commands.Snmp;
using CYRORIO.Agent.Services;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Agent.Shared.Models;
using CYRORIO.Utils;
using CYRORIO.Utils.Constants;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Network;
using CYRORIO.Utils.Network.Models;
using CYRORIO.Utils.Helpers.Zip;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYRORIO.Agent.Commands;

public abstract class CommandSnmpRegisterDeviceBase
{
    protected readonly IAgentTaskManager _agentTaskManager;
    protected readonly ISettingsService _settingsService;
    protected readonly IHttpClientFactory _clientFactory;
    protected readonly ILogger _logger;

    protected CommandSnmpRegisterDeviceBase(IAgentTaskManager agentTaskManager, ISettingsService settingsService, IHttpClientFactory clientFactory, ILogger logger)
    {
        _agentTaskManager = agentTaskManager;
        _settingsService = settingsService;
        _clientFactory = clientFactory;
        _logger = logger;
    }

    /// <summary>The devices as the server registers them. WMI queries against the devices need Windows; elsewhere they are logged and skipped.</summary>
    protected SnmpDeviceData[] GetSnmpDeviceData(SnmpDevice[] devices, string wmiUserName, string wmiPassword, DiscoverySnmpDevicesWmiQuery[] wmiQueries, CancellationToken cancellationToken)
    {
        if (wmiQueries?.Length > 0)
        {
            _logger.Warning($"{wmiQueries.Length} WMI queries for SNMP devices skipped: WMI is not available on this system");
        }
        return devices.Select(x => new SnmpDeviceData { Endpoint = x.Endpoint, Variables = x.Variables, DiscoveryOptions = x.DiscoveryOptions }).ToArray();
    }

    protected async Task RegisterSnmpDataAsync(Guid? searchGuid, SnmpDeviceData[] devices)
    {
        var request = new RegisterSnmpData { SearchGuid = searchGuid, Devices = JsonConvert.SerializeObject(devices) };
        RequestDataHelper.PrepareData(request, _settingsService.GetOwnerId(), _settingsService.IsNetworkAgent(), _settingsService.GetSELLARIOStageKey(), _logger);
        using var client = _clientFactory.CreateClientWithRequestId(string.Empty, request.Computer.HID);
        var response = await client.PostAsync<RegisterSnmpData, ErrorResponseData>(_settingsService.GetApiClientEndpoint() + ApiUrls.SnmpRegister, request);
        if (response == null || response.Error)
        {
            throw new ProblemException(response?.ErrorCode ?? 0, response?.ErrorText ?? "No answer to the SNMP registration", AppHelper.GetComputerName(), ProblemPriority.Low);
        }
    }

    protected static SnmpAuthDataBase ToAuthData(JObject authData) =>
        SnmpHelper.IsV3(authData[SnmpHelper.VERSION_PROPERTY_NAME]!.ToString()) ? authData.ToObject<SnmpV3AuthData>() : authData.ToObject<SnmpAuthData>();
}

/// <summary>SNMP devices that answer a broadcast on the agent's networks, one broadcast per option and community.</summary>
public class CommandDiscoverySnmpDevices : CommandSnmpRegisterDeviceBase
{
    private readonly IAgentService _agentService;

    public CommandDiscoverySnmpDevices(IAgentService agentService, IAgentTaskManager agentTaskManager, ISettingsService settingsService, IHttpClientFactory clientFactory, ILogger logger)
        : base(agentTaskManager, settingsService, clientFactory, logger)
    {
        _agentService = agentService;
    }

    public void Execute(DiscoverySnmpDevicesRequestClientData data, string channelId, CancellationToken cancellationToken = default) =>
        SnmpCommandRunner.Run(_agentService, _agentTaskManager, _logger, $"Discovery of SNMP devices ({data.SearchGuid})", data.SubadminId, channelId, async token =>
        {
            var options = new List<SnmpDiscoveryOptions>();
            foreach (var option in data.Options)
            {
                var authData = ToAuthData(option.SnmpAuthData);
                var communities = authData is SnmpAuthData v2 ? (string.IsNullOrWhiteSpace(v2.Community) ? SnmpConstants.CommunityPublic : v2.Community)
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : new string[] { null };
                foreach (var community in communities)
                {
                    var auth = ToAuthData(option.SnmpAuthData);
                    if (auth is SnmpAuthData withCommunity) withCommunity.Community = community;
                    options.AddRange(NetworkAssistant.GetBroadcastAddresses().Select(x => new SnmpDiscoveryOptions { BroadcastEndpoint = $"{x}:{option.Port}", SnmpAuthData = auth }));
                }
            }
            var devices = await NetworkAssistant.SnmpDiscoveryDevicesAsync(options.ToArray(), data.Oids, data.IntervalMs);
            await RegisterSnmpDataAsync(data.SearchGuid, GetSnmpDeviceData(devices, data.WmiUserName, data.WmiPassword, data.WmiQueries, token));
            return new DiscoverySnmpDevicesRequestClientResult { SearchGuid = data.SearchGuid };
        }, ex => new DiscoverySnmpDevicesRequestClientResult { SearchGuid = data.SearchGuid, Error = true, ErrorText = ex.Message }, cancellationToken);
}

/// <summary>Online / unauthorized / uptime of known devices, answered on the channel.</summary>
public class CommandGetSnmpDeviceState(IAgentService agentService, IAgentTaskManager agentTaskManager, ILogger logger)
{
    public void Execute(GetSnmpDeviceStateRequestClientData data, string channelId, CancellationToken cancellationToken) =>
        SnmpCommandRunner.Run<object>(agentService, agentTaskManager, logger, "Get SNMP device state", data.SubadminId, channelId,
            _ => Task.FromResult<object>(data.Devices.Select(x => SnmpHelper.GetDeviceState(x.SnmpDeviceGuid, x.Endpoint, x.SnmpAuthData, data.TimeoutMs, false, false, logger)).ToArray()),
            ex => new ErrorResponseData { Error = true, ErrorText = ex.Message }, cancellationToken);
}

/// <summary>The given OIDs (or all of MIB-2) of known devices, answered on the channel.</summary>
public class CommandGetSnmpDeviceInfo(IAgentService agentService, IAgentTaskManager agentTaskManager, ILogger logger)
{
    public void Execute(GetSnmpDeviceInfoRequestClientData data, string channelId, CancellationToken cancellationToken) =>
        SnmpCommandRunner.Run<object>(agentService, agentTaskManager, logger, "Get SNMP device info", data.SubadminId, channelId,
            _ => Task.FromResult<object>(data.Devices.Select(x => SnmpHelper.GetDeviceInfo(x.SnmpDeviceGuid, x.Endpoint, x.SnmpAuthData, data.Oids, data.AllData, data.TimeoutMs, false, false, logger)).ToArray()),
            ex => new ErrorResponseData { Error = true, ErrorText = ex.Message }, cancellationToken);
}

/// <summary>The OIDs of one device (tables for OIDs ending in '#'), zipped as JSON in the direct answer.</summary>
public class CommandGetSnmpDeviceOids(IAgentService agentService, IAgentTaskManager agentTaskManager, ILogger logger)
{
    public GetSnmpDeviceOidsRequestClientResult Execute(GetSnmpDeviceOidsRequestClientData data, CancellationToken cancellationToken)
    {
        try
        {
            var variables = SnmpHelper.GetDeviceOids(data.Endpoint, data.SnmpAuthData, data.Oids, data.AllData, data.TimeoutMs, false, true, logger);
            return new GetSnmpDeviceOidsRequestClientResult { ZipData = ZipHelper.CreateZipData(new[] { new DataZipEntry($"{data.SnmpDeviceGuid}.json", JsonConvert.SerializeObject(variables)) }) };
        }
        catch (Exception ex)
        {
            logger.Error(ex);
            return new GetSnmpDeviceOidsRequestClientResult { Error = true, ErrorText = ex.Message };
        }
    }
}

/// <summary>Background runs of the SNMP commands.</summary>
internal static class SnmpCommandRunner
{
    /// <summary>Runs the work in the background under an agent task; its answer (or error) goes to the channel.</summary>
    internal static void Run<TResult>(IAgentService agentService, IAgentTaskManager agentTaskManager, ILogger logger, string name, Guid? subadminId,
        string channelId, Func<CancellationToken, Task<TResult>> work, Func<Exception, TResult> onError, CancellationToken cancellationToken)
    {
        var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var agentTask = new AgentTaskDescriptor
        {
            Code = name, Name = name, Status = AgentTaskStatusCodes.Started, ChannelId = channelId, SubadminId = subadminId, DependOnSubadmin = true,
        };
        agentTaskManager.Register(agentTask, cts);
        _ = Task.Run(async () =>
        {
            TResult result;
            try
            {
                result = await work(cts.Token);
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                result = onError(exception);
            }
            finally
            {
                agentTaskManager.Unregister(agentTask.AgentTaskGuid);
            }
            if (!cts.IsCancellationRequested)
            {
                await agentService.SendAsync(channelId, $"{MSP360Data.GetHid(true)}/{Guid.NewGuid()}", JsonConvert.SerializeObject(result));
            }
        });
    }

}
