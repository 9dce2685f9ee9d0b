using System.Runtime.Caching;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.DataProvider.Services.AsyncCall;

public delegate Task<object> CommandHandlerAsync(IProgress<string> progress, CancellationToken ct);

public interface ICommandHandlerAdapterFactory
{
    CommandHandlerAsync CreateAdapter(CommandHandlerAsync payload);
}

public interface IAsyncOperationExecutionStrategy : ICommandHandlerAdapterFactory
{
}

public class SynchronousCallStrategy : IAsyncOperationExecutionStrategy
{
    private readonly LoggerWrapper _logger;

    public SynchronousCallStrategy(LoggerWrapper logger)
    {
        _logger = logger;
    }

    public CommandHandlerAsync CreateAdapter(CommandHandlerAsync payload) => payload;
}

/// <summary>Reports a failed async command as its failure result, then rethrows.</summary>
public class RegisterAsyncFailureResultCallStrategy : IAsyncOperationExecutionStrategy
{
    private readonly IAsyncResultChannel _channel;

    public RegisterAsyncFailureResultCallStrategy(IAsyncResultChannel channel)
    {
        _channel = channel;
    }

    public CommandHandlerAsync CreateAdapter(CommandHandlerAsync payload) => async (progress, ct) =>
    {
        try
        {
            return await payload(progress, ct);
        }
        catch (Exception ex)
        {
            _channel.SendFailureMessage(ex.Message);
            throw;
        }
    };
}

public class ChainAsyncCallStrategy : IAsyncOperationExecutionStrategy
{
    private readonly IAsyncOperationExecutionStrategy _first;
    private readonly IAsyncOperationExecutionStrategy _second;

    public ChainAsyncCallStrategy(IAsyncOperationExecutionStrategy first, IAsyncOperationExecutionStrategy second)
    {
        _first = first;
        _second = second;
    }

    public CommandHandlerAsync CreateAdapter(CommandHandlerAsync payload) => _first.CreateAdapter(_second.CreateAdapter(payload));
}

/// <summary>One command of a concurrency group at a time; a second one is refused, not queued.</summary>
public class ExclusiveAsyncCallStrategy : IAsyncOperationExecutionStrategy
{
    private readonly IAsyncOperationExecutionStrategy _inner;
    private readonly string _concurrencyGroup;
    private readonly ILock _lock;

    public ExclusiveAsyncCallStrategy(IAsyncOperationExecutionStrategy inner, string concurrencyGroup, ILock @lock)
    {
        _inner = inner;
        _concurrencyGroup = concurrencyGroup;
        _lock = @lock;
    }

    public CommandHandlerAsync CreateAdapter(CommandHandlerAsync payload)
    {
        var adapter = _inner.CreateAdapter(payload);
        return async (progress, ct) =>
        {
            if (!await _lock.TryLock(_concurrencyGroup))
                throw new InvalidOperationException($"Another command of the group '{_concurrencyGroup}' is running");
            try
            {
                return await adapter(progress, ct);
            }
            finally
            {
                _lock.Release(_concurrencyGroup);
            }
        };
    }
}

/// <summary>For commands that must not run asynchronously (the status commands).</summary>
public class ProhibitAsyncCallStrategy : IAsyncOperationExecutionStrategy
{
    public CommandHandlerAsync CreateAdapter(CommandHandlerAsync payload) =>
        (progress, ct) => throw new InvalidOperationException("The command can't be called asynchronously");
}

/// <summary>
/// Tracks the operation's status, runs it in the background apart from the command's token, answers
/// at once, and publishes the outcome through the async message channel.
/// </summary>
public class TrackAsyncOperationStatusAndPublishAsyncOperationResultWhenCompleted : IAsyncOperationExecutionStrategy
{
    private readonly TrackAsyncOperationStatus _tracker;
    private readonly IBackgroudTaskManager _backgroundTasks;
    private readonly IAsyncMessageChannel _channel;
    private readonly ICommand _command;

    public TrackAsyncOperationStatusAndPublishAsyncOperationResultWhenCompleted(LoggerWrapper logger, MemoryCache cache, IPersistentStorage storage,
        ICommand command, IBackgroudTaskManager backgroundTasks, IAsyncMessageChannel channel)
    {
        _tracker = new TrackAsyncOperationStatus(logger, cache, storage, command, TimeSpan.FromHours(1));
        _backgroundTasks = backgroundTasks;
        _channel = channel;
        _command = command;
    }

    public CommandHandlerAsync CreateAdapter(CommandHandlerAsync payload)
    {
        var tracked = _tracker.CreateAdapter(payload);
        return (progress, ct) =>
        {
            _backgroundTasks.Add(async token =>
            {
                try
                {
                    _channel.SendResponse(await tracked(progress, token));
                }
                catch (Exception ex)
                {
                    _channel.SendException(ex);
                }
            }, CancellationToken.None);
            return Task.FromResult<object>("AsyncID = " + _command.Command.AsyncID);
        };
    }
}
