using CYRORIO.DataProvider.Services.AsyncCall;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Stat.Models.Interfaces;

namespace CYRORIO.DataProvider;

/// <summary>A DataProvider-style command handler: its return value becomes the result data.</summary>
public delegate object CommandHandler(Command command, Response response);

public interface ICommand
{
    Command Command { get; set; }
    bool IsSchedule { get; }
    bool IsAsyncExecutionRequired { get; }
    string ID { get; }
}

public interface IPrivateData
{
    PrivateData PrivateData { get; set; }
}

/// <summary>Marks a service whose public [PluginCommand] methods handle commands.</summary>
public interface IPluginCommandHandler
{
}

public interface IPersistentStorage
{
    Guid StorageId { get; }
    T GetValueOrDefault<T>(string key) where T : class;
    void SetValue<T>(string key, T value) where T : class;
}

public interface IHistoricalDataProvider
{
    Task<(object data, Guid guid)> GetRetrospectiveResult(IEnumerable<ISupportDataDeleted> data, CancellationToken ct);
    void UpdateSnapshot(Guid? storageGuid, DateTime timestamp, string data);
}

public interface IRetrospectiveSnapshotMerger<T>
{
    IReadOnlyCollection<T> Merge(IEnumerable<T> old, IEnumerable<T> @new);
}

public interface ITaskCache
{
    Task<T> AddOrGetExisting<T>(string key, Func<Task<T>> valueFactory, TimeSpan evictionTimeout);
}

public interface IScopedCommandProcessor
{
    Task<PluginTaskResult> GetResultAsync(CancellationToken cancellationToken);
}

public interface IPluginTaskResultBuilder
{
    Task<PluginTaskResult> BuildPluginTaskResult(ICommandHandler handler, CancellationToken cancellationToken);
}

public interface ICommandHandler
{
    CommandHandlerAsync CreateInvocationDelegate(IReadOnlyCollection<Parameter> parameters);
    bool IsActive { get; }
    bool IsPowerShell { get; }
    Type AsyncCallStrategy { get; }
    string ConcurrencyGroup { get; }
}

/// <summary>
/// What a command touches. Write, External and SystemChange include Active, so their concurrency
/// groups and schedule enforcement apply.
/// </summary>
[Flags]
public enum SideEffect
{
    None = 0,
    Active = 1,
    PowerShell = 2,
    Read = 4,
    Internal = 8,
    Write = Active | 16,
    External = Active | 32,
    SystemChange = Active | 64
}

public enum CommandExecutionStatusState
{
    Running,
    Succeeded,
    Failed,
    Cancelled
}
