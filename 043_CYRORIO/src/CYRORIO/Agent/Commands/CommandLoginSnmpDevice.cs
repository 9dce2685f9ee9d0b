/*
 * Handles an SNMP device login request: each requested endpoint becomes one or more single-address
 * scan options built from its auth data, all options go into one scan, and the replies are turned
 * into device data and registered. The endpoints found, each paired with its request's device
 * GUID, are then sent back on the caller's channel. Any failure other than cancellation is
 * reported on that channel as an error response instead.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Models.Commands.Snmp;
using CYRORIO.Agent.Services;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Network.Models;
using System.Net;
using static CYRORIO.Utils.Constants.ConstantsAgent;

namespace CYRORIO.Agent.Commands;

public class CommandLoginSnmpDevice : CommandSnmpRegisterDeviceBase
{
    /// <summary>
    /// Used only to send the reply or the error back to the requesting channel.
    /// </summary>
    private readonly IAgentService _agentService;

    public CommandLoginSnmpDevice(IAgentService agentService, IAgentTaskManager agentTaskManager, ISettingsService settingsService, IHttpClientFactory clientFactory, ILogger logger)
        : base(agentTaskManager, settingsService, clientFactory, logger)
    {
        _agentService = agentService;
    }

    public void Execute(LoginSnmpDeviceRequestClientData data, string channelId, CancellationToken cancellationToken = default)
    {
        _logger.Information($"[RPC][Client-Command][LoginSnmpDevice] IN, devices count: {data?.Devices?.Length}");

        // The task is not awaited, so Execute returns before the scan starts. If the token is
        // already cancelled when Task.Run is called, the body never runs.
        var task = Task.Run(async () =>
        {
            try
            {
                _logger.Debug($"[RPC][Client-Command][LoginSnmpDevice] Preparing scan arguments");
                var scanOptions = new List<SnmpScanOptions>();

                var devices = data.Devices;
                foreach (var device in devices)
                {
                    // An endpoint without a port parses with port 0. An unparsable endpoint
                    // throws, and the whole request fails through the general catch.
                    var ip = IPEndPoint.Parse(device.Endpoint);
                    // try get as v3
                    if (SnmpHelper.IsV3(device.SnmpAuthData[SnmpHelper.VERSION_PROPERTY_NAME].ToString()))
                    {
                        var authData = device.SnmpAuthData.ToObject<SnmpV3AuthData>();
                        scanOptions.Add(new SnmpScanOptions()
                        {
                            StartAddress = $"{ip.Address}",
                            EndAddress = $"{ip.Address}",
                            Port = ip.Port,
                            SnmpAuthData = authData
                        });
                        _logger.Debug($"[RPC][Client-Command][LoginSnmpDevice] Scan target: {device.Endpoint}, version: {authData.Version}, user: {authData.SecurityName}");
                    }
                    else // v1/v2
                    {
                        var authData = device.SnmpAuthData.ToObject<SnmpAuthData>();
                        // A blank community falls back to the default. Otherwise "public, private"
                        // splits into two trimmed names and yields two scan options for the same
                        // address, while ",," yields none.
                        var communities = (string.IsNullOrWhiteSpace(authData.Community) ? SNMP_COMMUNITY_DEFAULT : authData.Community).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                        foreach (var communityString in communities)
                        {
                            // The auth data is deserialised again for each community so that every
                            // scan option owns its own auth object. Reusing one instance would
                            // leave every option with the last community.
                            authData = device.SnmpAuthData.ToObject<SnmpAuthData>();
                            authData.Community = communityString;

                            scanOptions.Add(new SnmpScanOptions()
                            {
                                StartAddress = $"{ip.Address}",
                                EndAddress = $"{ip.Address}",
                                Port = ip.Port,
                                SnmpAuthData = authData
                            });
                            _logger.Debug($"[RPC][Client-Command][LoginSnmpDevice] Scan target: {device.Endpoint}, version: {authData.Version}, community: ***");
                        }
                    }
                }

                var snmpDevices = await CYRORIO.Utils.Network.NetworkAssistant.SnmpScanDevicesAsync(scanOptions.ToArray(), null, data.TimeoutMs, cancellationToken);
                var devicesData = GetSnmpDeviceData(snmpDevices, null, null, null, cancellationToken);
                // Checked after the scan so that a cancelled request registers nothing and sends
                // no reply.
                if (cancellationToken.IsCancellationRequested) return;

                _logger.Debug($"[RPC][Client-Command][LoginSnmpDevice] Scan device result devices count: {devicesData.Length}");
                await RegisterSnmpDataAsync(null, devicesData);

                await _agentService.SendAsync(channelId, $"{MSP360Data.GetHid(true)}{SERVER_CONTROLLER_METHOD_LOGIN_SNMP_DEVICE}", JsonConvert.SerializeObject(new LoginSnmpDeviceRequestClientResult()
                {
                    Endpoints = devicesData.Select(d => new LoginSnmpDeviceRequestClientResult.LoginSnmpDeviceClientResult()
                    {
                        Endpoint = d.Endpoint,
                        SnmpDeviceGuid = data.Devices.First(x => x.Endpoint == d.Endpoint).SnmpDeviceGuid
                    }).ToArray()
                }));
                devicesData = null;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _logger.Error(ex, includeCallerInfo: true);
                await _agentService.SendAsync(channelId, $"{MSP360Data.GetHid(true)}{SERVER_CONTROLLER_METHOD_LOGIN_SNMP_DEVICE}", JsonConvert.SerializeObject(new ErrorResponseData()
                {
                    Error = true,
                    ErrorText = ex.Message
                }));
            }

        }, cancellationToken);
    }
}
