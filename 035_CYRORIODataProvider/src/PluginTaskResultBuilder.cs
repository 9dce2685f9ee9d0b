/*
 * Runs a command handler and wraps its output in a PluginTaskResult that carries the audit
 * message. Async commands run the handler directly and return its raw output. Synchronous commands
 * without parameters go through the task cache, keyed by the builder's type name plus the command
 * ID, so overlapping identical calls share one run. Scheduled runs may be reshaped by the optional
 * historical data provider. Non-scheduled runs wrap the data in a Response that echoes the
 * command.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.DataProvider.Services;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Stat.Models.Interfaces;

namespace CYRORIO.DataProvider;

public class PluginTaskResultBuilder : IPluginTaskResultBuilder
{
    private readonly ICommand _command;
    private readonly IAudit _audit;
    private readonly ITaskCache _taskCache;
    private readonly LoggerWrapper _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IHistoricalDataProvider _historicalDataProvider;

    public PluginTaskResultBuilder(ICommand command, IAudit audit, ITaskCache taskCache, IServiceProvider serviceProvider, LoggerWrapper logger,
        IHistoricalDataProvider historicalDataProvider = null)
    {
        _command = command;
        _audit = audit;
        _taskCache = taskCache;
        _serviceProvider = serviceProvider;
        _logger = logger;
        _historicalDataProvider = historicalDataProvider;
    }

    public async Task<PluginTaskResult> BuildPluginTaskResult(ICommandHandler handler, CancellationToken cancellationToken)
    {
        // The delegate is created once and used by both the async path and the local BuildResult.
        var invocationDelegate = handler.CreateInvocationDelegate(_command.Command.Parameters);
        if (!_command.IsAsyncExecutionRequired)
        {
            // Only parameterless commands are cached, because the key holds no parameter values.
            // The zero timeout makes the entry expire as soon as the run finishes, so the cache
            // only merges calls that overlap in time.
            if (_command.Command.Parameters.Count == 0)
                return await _taskCache.AddOrGetExisting<PluginTaskResult>(GetType().Name + "::" + _command.ID,
                    BuildResult,
                    TimeSpan.FromSeconds(0));

            return await BuildResult();
        }

        // Progress reports go only to the log, tagged with the command ID and the async ID.
        return new PluginTaskResult(await invocationDelegate(
            new ProgressLight<string>(x => _logger.LogInformation($"PROGRESS of <(CommandID:{_command.ID}; AsyncID:{_command.Command.AsyncID})>: {x}")),
            cancellationToken))
        {
            AuditText = _audit.GetAuditMessage()
        };

        async Task<PluginTaskResult> BuildResult()
        {
            var data = await invocationDelegate(
                new ProgressLight<string>(x =>
                    _logger.LogInformation($"PROGRESS of <(CommandID:{_command.ID}; AsyncID:{_command.Command.AsyncID})>: {x}")), cancellationToken);

            if (_command.IsSchedule)
            {
                // Historical processing needs both a provider, which is optional in the
                // constructor, and data that is a sequence of ISupportDataDeleted. A failure there
                // is logged, and the plain data is returned instead.
                if (_historicalDataProvider != null && data is IEnumerable<ISupportDataDeleted> dataWithDeletedData)
                    try
                    {
                        var (retrospectiveData, storageGuid) = await _historicalDataProvider.GetRetrospectiveResult(dataWithDeletedData, cancellationToken);
                        return new PluginTaskResult(retrospectiveData)
                        {
                            StorageGuid = storageGuid,
                            AuditText = _audit.GetAuditMessage()
                        };
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "HistoricalDataProvider failed");
                    }

                return new PluginTaskResult(data)
                {
                    AuditText = _audit.GetAuditMessage()
                };
            }

            // Non-scheduled results are wrapped in a Response that puts the originating command
            // next to the data.
            return new PluginTaskResult(new Plugin.Commands.Model.Response
            {
                Command = _command.Command,
                Data = data
            })
            {
                AuditText = _audit.GetAuditMessage()
            };
        }
    }
}
