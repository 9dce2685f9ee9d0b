/*
 * Pings one or more IP address ranges in the background and sends the addresses found back over a
 * channel as JSON. Execute registers the scan as an in-progress agent task. It then wraps the
 * caller's token in a second linked source. When the request carries a search guid, that source is
 * stored in a static map so the static Cancel can stop the scan by guid. Ranges are pinged one
 * after another into a single list. Errors are sent on the same result prefix, and a cancelled
 * scan sends nothing.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Models.Commands.Snmp;
using CYRORIO.Agent.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Network;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Commands
{
    public class CommandScanIpAddresses
    {
        /// <summary>
        /// Shared by all instances and keyed by search guid; an entry lives only while its scan
        /// runs.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, CancellationTokenSource> CachedSearches = new ConcurrentDictionary<Guid, CancellationTokenSource>();

        private readonly IAgentService agentService;
        private readonly IAgentTaskManager agentTaskManager;
        private readonly ILogger logger;

        public CommandScanIpAddresses(IAgentService agentService, IAgentTaskManager agentTaskManager, ILogger logger)
        {
            this.agentService = agentService;
            this.agentTaskManager = agentTaskManager;
            this.logger = logger;
        }

        public void Execute(ScanIpAddressesRequestClientData data, string channelId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var results = new List<string>();

            logger.Information($"Got scan ip request with {data.Options?.Length} options");

            // This source goes to the task manager; cancelling it also cancels the scan token
            // derived from it below.
            var cancelToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            cancellationToken = cancelToken.Token;

            var processTask = new AgentTaskDescriptor
            {
                AgentCustomGuid = null,
                Code = AgentTaskNames.ScanIpAddressesAgentTaskCode,
                Name = $"Scan {data.Options.Length} IP addresses",
                Description = null,
                Data = null,
                Status = AgentTaskStatuses.InProgress,
                Progress = 0,
                ChannelId = channelId,
                SubadminId = data.SubadminId,
                DependOnSubadmin = true
            };

            agentTaskManager.Register(processTask, cancelToken);

            // Second link: cancelling it through Cancel stops the scan but leaves the registered
            // source untouched.
            var processCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            cancellationToken = processCancellationTokenSource.Token;

            if (data.SearchGuid != null)
            {
                // If the guid is already present, TryAdd keeps the existing entry and this source
                // is not stored.
                CachedSearches.TryAdd(data.SearchGuid.Value, processCancellationTokenSource);
            }

            Task.Run(async () =>
            {
                try
                {
                    // Ranges run in order, each awaited before the next, so only this task writes
                    // to the results list.
                    foreach (var options in data.Options)
                    {
                        var ips = await NetworkAssistant.PingRangeAsync(options.StartAddress, options.EndAddress, 1, data.TimeoutMs, cancellationToken);

                        results.AddRange(ips);
                    }

                    // A cancelled scan sends no result, even if every range finished pinging.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        await agentService.SendAsync(channelId, MSP360Data.GetHid(true) + PipePrefixes.IPSCANRESULT + "|", JsonConvert.SerializeObject(results));
                    }
                }
                catch (OperationCanceledException)
                {
                    // ignore
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    // Failures go out on the same prefix as results, with an ErrorResponseData
                    // body carrying the exception message.
                    await agentService.SendAsync(channelId, MSP360Data.GetHid(true) + PipePrefixes.IPSCANRESULT + "|", JsonConvert.SerializeObject(new ErrorResponseData { Error = true, ErrorText = ex.Message }));
                }
                finally
                {
                    // Runs on success, cancellation and error alike, so neither the guid entry nor
                    // the task registration outlives the scan.
                    if (data.SearchGuid != null)
                    {
                        CachedSearches.TryRemove(data.SearchGuid.Value, out var _);
                    }

                    agentTaskManager.Unregister(processTask.AgentTaskGuid);
                }
            }, cancellationToken);

        }


        /// <summary>
        /// Throws for an unknown guid. That includes scans that have already finished, because
        /// their entry is removed on completion.
        /// </summary>
        public static void Cancel(Guid searchGuid)
        {
            if (CachedSearches.TryGetValue(searchGuid, out var cts))
            {
                cts.Cancel();
            }
            else 
            {
                throw new Exception("Search not found");
            }
        }
    }
}
