/*
 * Reports a command's final success or failure to the host context under its task ID. Each outcome
 * is logged, and any error from the context is logged and then rethrown.
 */
using System;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.DataProvider.Services.Context;

public class AsyncResultChannel : IAsyncResultChannel
{
    protected readonly ICommand _command;
    protected readonly IPluginTaskContext _context;
    protected readonly LoggerWrapper _logger;

    public AsyncResultChannel(ICommand command, IPluginTaskContext context, LoggerWrapper logger)
    {
        _command = command;
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Passed to the context as its last argument, and true whenever a command object was supplied.
    /// </summary>
    private bool IsCommandActive => _command != null;

    public virtual void SendSuccessMessage(string message)
    {
        try
        {
            // Success uses the fixed caption "Operation completed" and is logged at debug level.
            // Failure sends the error and result text with "Operation failure" and is logged as a
            // warning.
            _context.RegisterSuccessResult(_command.Command.TaskID, message, "Operation completed", IsCommandActive);
            _logger.LogDebug($"RegisterSuccessResult<taskGuid:{_command.Command.TaskID}>: message:'{message}'");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "RegisterSuccessResult");
            throw;
        }
    }

    public virtual void SendFailureMessage(string error, string result)
    {
        try
        {
            _context.RegisterFailureResult(_command.Command.TaskID, error, result, "Operation failure", IsCommandActive);
            _logger.LogWarning($"RegisterFailureResult<taskGuid:{_command.Command.TaskID}>: error:'{error}' result:'{result}'");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "RegisterFailureResult");
            throw;
        }
    }
}
