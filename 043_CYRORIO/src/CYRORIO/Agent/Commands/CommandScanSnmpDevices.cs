/*
 * Runs an SNMP device scan in the background and reports its outcome as a message on the given
 * channel. Execute links the caller's token into one source, which it registers with the task
 * manager, and a second, inner source kept in a static map keyed by search GUID, so Cancel can
 * stop a running scan by that GUID. The background task turns each option into one scan option per
 * credential, scans, gathers device data, uploads it and sends a result. On failure it sends an
 * error result instead, unless cancellation was requested. The finally block removes the map entry
 * and unregisters the task.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Constants;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Models.Commands.Snmp;
using CYRORIO.Agent.Services;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Agent.Shared.Models;
using CYRORIO.Utils;
using CYRORIO.Utils.Constants;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Network;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Agent.Commands;

/// <summary>
///     The periodic SNMP device scan command.
/// </summary>
public class CommandScanSnmpDevices : CommandDiscoverySnmpDevices
{
    #region Properties

    /// <summary>
    /// Shared by all instances: it maps a search GUID to the inner token source of its running
    /// scan. Entries exist only for requests that carry a GUID, and TryAdd leaves an existing entry
    /// in place, so a second scan with the same GUID cannot be reached by Cancel.
    /// </summary>
    static readonly ConcurrentDictionary<Guid, CancellationTokenSource> CancellationTokenSources = new();
    readonly IAgentService _agentService;

    #endregion

    #region Methods

    /// <summary>
    ///     The constructor.
    /// </summary>
    /// <param name="agentService">The agent service instance.</param>
    /// <param name="agentTaskManager">The agent task dispatch wrapper instance.</param>
    /// <param name="settingsService">The settings service instance.</param>
    /// <param name="clientFactory">The HTTP clients factory instance.</param>
    /// <param name="logger">The logger instance.</param>
    public CommandScanSnmpDevices(IAgentService agentService,
        IAgentTaskManager agentTaskManager,
        ISettingsService settingsService,
        IHttpClientFactory clientFactory,
        ILogger logger)
        : base(agentService, agentTaskManager, settingsService, clientFactory, logger)
    {
        _agentService = agentService;
    }

    /// <summary>
    ///     The command executor.
    /// </summary>
    /// <param name="data">The command data.</param>
    /// <param name="channelId">The receiving channel id.</param>
    /// <param name="cancellationToken">The cancellation token instance.</param>
    public void Execute(ScanSnmpDevicesRequestClientData data, string channelId, CancellationToken cancellationToken = default)
    {
        _logger.Information($"Scan for SNMP devices in the network, {data.Options?.Length} hosts defined", null);

        // Configure the cancellation token.
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        // Reassigning the parameter means everything below sees both the caller's cancellation and
        // any cancellation of linkedCts, which is handed to the task manager below.
        cancellationToken = linkedCts.Token;

        // Configure the task ID.
        var agentTask = new AgentTaskDescriptor
        {
            AgentCustomGuid = data.SearchGuid,
            Code = AgentTaskCodes.SnmpDevicesScanning,
            Name = $"Scan for SNMP devices ({data.SearchGuid})",
            Description = null,
            Data = null,
            Status = AgentTaskStatusCodes.Started,
            Progress = 0,
            ChannelId = channelId,
            SubadminId = data.SubadminId,
            DependOnSubadmin = true
        };

        _agentTaskManager.Register(agentTask, linkedCts);

        // A second source layered on linkedCts: cancelling it through Cancel stops this scan
        // without cancelling the source held by the task manager, while cancelling either outer
        // source still reaches it.
        var progressCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        cancellationToken = progressCts.Token;

        if (data.SearchGuid != null)
        {
            CancellationTokenSources.TryAdd(data.SearchGuid.Value, progressCts);
        }

        // Execute returns right after starting this task, and the outcome arrives only as a
        // message on channelId. Because the token is passed to Task.Run, a cancellation before the
        // task starts means the body never runs.
        _ = Task.Run(async () =>
        {
            try
            {
                _logger.Debug("Compose authOptions.");

                List<SnmpScanOptions> authOptions = [];

                foreach (var x in data.Options)
                {
                    // The version field decides the credential shape: a v3 option becomes exactly
                    // one scan option with v3 auth data, and any other version becomes one scan
                    // option per community.
                    if (SnmpHelper.IsV3(x.SnmpAuthData["Version"].ToString()))
                    {
                        var authData = x.SnmpAuthData.ToObject<SnmpV3AuthData>();

                        authOptions.Add(new SnmpScanOptions
                        {
                            StartAddress = x.StartAddress,
                            EndAddress = x.EndAddress,
                            Port = x.Port,
                            SnmpAuthData = authData
                        });

                        _logger.Debug($"Added authOption for {x.StartAddress} - {x.EndAddress} with SNMP v{authData.Version}, username '{authData.SecurityName}'.");
                    }
                    else
                    {
                        var authData = x.SnmpAuthData.ToObject<SnmpAuthData>();

                        // The community field is a comma-separated list, and a blank value falls
                        // back to the public community constant. Entries are trimmed and empty
                        // ones dropped, so "public, private,," yields two scan options, "public"
                        // and "private".
                        foreach (var community in (string.IsNullOrWhiteSpace(authData.Community) ? SnmpConstants.CommunityPublic : authData.Community).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                        {
                            // Deserializing again for each community gives every scan option its
                            // own auth data object; reusing one object would leave all options
                            // holding the last community assigned.
                            authData = x.SnmpAuthData.ToObject<SnmpAuthData>();

                            authData.Community = community;

                            authOptions.Add(new SnmpScanOptions
                            {
                                StartAddress = x.StartAddress,
                                EndAddress = x.EndAddress,
                                Port = x.Port,
                                SnmpAuthData = authData
                            });

                            _logger.Debug($"Added authOption for {x.StartAddress} - {x.EndAddress} with SNMP v{authData.Version}, community '{authData.Community}'.");
                        }
                    }
                }

                var snmpDevices = await NetworkAssistant.SnmpScanDevicesAsync(authOptions.ToArray(), data.Oids, data.TimeoutMs, cancellationToken);

                var snmpDeviceData = GetSnmpDeviceData(snmpDevices, data.WmiUserName, data.WmiPassword, data.WmiQueries, cancellationToken);

                // A cancellation that arrives after the scan uploads nothing and sends no result;
                // only the finally cleanup runs.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                _logger.Debug($"Uploading {snmpDeviceData.Length} SNMP devices.");

                // The upload comes before the success message, so that message is sent only if
                // RegisterSnmpDataAsync completes without throwing; otherwise the error result is
                // sent instead.
                await RegisterSnmpDataAsync(data.SearchGuid, snmpDeviceData);

                // Process the command results.
                await _agentService.SendAsync(
                    channelId,
                    $"{MSP360Data.GetHid(true)}/{Guid.NewGuid()}",
                    JsonConvert.SerializeObject(new ScanSnmpDevicesRequestClientResult
                    {
                        SearchGuid = data.SearchGuid,
                    }));
            }
            catch (OperationCanceledException)
            {
                // Canceled.
            }
            catch (Exception exception)
            {
                // An exception raised while cancellation is pending is dropped without logging or
                // a result message.
                if (cancellationToken.IsCancellationRequested) return;

                _logger.Error(exception);

                // Process the command results.
                await _agentService.SendAsync(
                    channelId,
                    $"{MSP360Data.GetHid(true)}/{Guid.NewGuid()}",
                    JsonConvert.SerializeObject(new ScanSnmpDevicesRequestClientResult
                    {
                        SearchGuid = data.SearchGuid,
                        Error = true,
                        ErrorText = exception.Message
                    }));
            }
            finally
            {
                if (data.SearchGuid != null)
                {
                    // This runs whether the scan finished, failed or was cancelled, so a later
                    // Cancel for this GUID throws rather than touching a finished scan.
                    CancellationTokenSources.Remove(data.SearchGuid.Value, out _);
                }

                // Pairs with the Register call made before the task started.
                _agentTaskManager.Unregister(agentTask.AgentTaskGuid);
            }
        }, cancellationToken);
    }

    /// <summary>
    ///     Cancel an SNMP device scan in the background.
    /// </summary>
    /// <param name="searchGuid">The device search identifier.</param>
    /// <exception cref="Exception">Throws an exception in case the cancellation token is not found.</exception>
    public static void Cancel(Guid searchGuid)
    {
        // Only scans still in flight that were started with a GUID are in the map; for any other
        // GUID this throws.
        if (!CancellationTokenSources.TryGetValue(searchGuid, out CancellationTokenSource cts))
        {
            throw new Exception("Wmi device discovery cancellation token not found.");
        }

        // This cancels only the inner source, which ends the scan's token but leaves linkedCts
        // uncancelled.
        cts.Cancel();
    }

    #endregion
}
