// SNMP command types CommandService and the present SNMP commands name (issue 9 writes their work): here only what
// the compile needs; their work reports that it is not written yet.
using CYRORIO.Agent.Models.Commands.Snmp;
using CYRORIO.Agent.Services;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Agent.Shared.Models;
using CYRORIO.Utils.Network.Models;
using Microsoft.Extensions.Logging;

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

    protected SnmpDeviceData[] GetSnmpDeviceData(SnmpDevice[] devices, string wmiUserName, string wmiPassword, DiscoverySnmpDevicesWmiQuery[] wmiQueries, CancellationToken cancellationToken) =>
        throw new NotSupportedException("SNMP device data: not written yet (issue 9)");

    protected Task RegisterSnmpDataAsync(Guid? searchGuid, SnmpDeviceData[] devices) =>
        throw new NotSupportedException("SNMP device registration: not written yet (issue 9)");
}

public class CommandDiscoverySnmpDevices : CommandSnmpRegisterDeviceBase
{
    public CommandDiscoverySnmpDevices(IAgentService agentService, IAgentTaskManager agentTaskManager, ISettingsService settingsService, IHttpClientFactory clientFactory, ILogger logger)
        : base(agentTaskManager, settingsService, clientFactory, logger) { }

    public void Execute(DiscoverySnmpDevicesRequestClientData data, string channelId, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("SNMP discovery: not written yet (issue 9)");
}

public class CommandGetSnmpDeviceState(IAgentService agentService, IAgentTaskManager agentTaskManager, ILogger logger)
{
    public void Execute(GetSnmpDeviceStateRequestClientData data, string channelId, CancellationToken cancellationToken) =>
        throw new NotSupportedException("SNMP device state: not written yet (issue 9)");
}

public class CommandGetSnmpDeviceInfo(IAgentService agentService, IAgentTaskManager agentTaskManager, ILogger logger)
{
    public void Execute(GetSnmpDeviceInfoRequestClientData data, string channelId, CancellationToken cancellationToken) =>
        throw new NotSupportedException("SNMP device info: not written yet (issue 9)");
}

public class CommandGetSnmpDeviceOids(IAgentService agentService, IAgentTaskManager agentTaskManager, ILogger logger)
{
    public GetSnmpDeviceOidsRequestClientResult Execute(GetSnmpDeviceOidsRequestClientData data, CancellationToken cancellationToken) =>
        throw new NotSupportedException("SNMP device OIDs: not written yet (issue 9)");
}
