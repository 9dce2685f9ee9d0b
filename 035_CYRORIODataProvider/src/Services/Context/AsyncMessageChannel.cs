/*
 * Sends per-command messages to the host context on the command's async channel. Responses and
 * progress go as JSON text under their type name as the label, and exceptions go as
 * ProblemException objects. Every send logs and rethrows on failure. When the private data marks
 * the command as part of a group task, the message is logged but not registered.
 */
using System;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Utils.Exceptions;

namespace CYRORIO.DataProvider.Services.Context;

public class AsyncMessageChannel : IAsyncMessageChannel
{
    protected readonly ICommand _command;
    protected readonly IPrivateData _privateData;
    protected readonly IPluginTaskContext _context;
    protected readonly LoggerWrapper _logger;

    public AsyncMessageChannel(ICommand command, IPluginTaskContext context, IPrivateData privateData, LoggerWrapper logger)
    {
        _command = command;
        _privateData = privateData;
        _context = context;
        _logger = logger;
    }

    public virtual void SendResponse(object data)
    {
        try
        {
            // The label is the runtime type name, so Response here, and a subclass's name when
            // overridden.
            var response = new Response
            {
                Command = _command.Command,
                Data = data
            };
            RawRegisterMessage(_command.Command.AsyncID, response.GetType().Name, JsonUtil.SerializeObject(response));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "RegisterResponse");
            throw;
        }
    }

    public void SendProgress(object data)
    {
        try
        {
            // Progress messages always carry the fixed status "Progress".
            var progress = new Progress
            {
                Command = _command.Command,
                Status = "Progress",
                Data = data
            };
            RawRegisterMessage(_command.Command.AsyncID, progress.GetType().Name, JsonUtil.SerializeObject(progress));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "RegisterProgress");
            throw;
        }
    }

    public void SendException(Exception exception)
    {
        try
        {
            // The exception is converted by ExceptionHelper, so it gets a code and a Forbidden or
            // Conflict type before registering.
            RawRegisterMessage(_command.Command.AsyncID, ExceptionHelper.CreateProblemException(exception));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "RegisterException");
            throw;
        }
    }

    /// <summary>
    /// Callers pass the command's AsyncID as the channel id, and the task id always comes from the
    /// command.
    /// </summary>
    protected void RawRegisterMessage(string channelId, string message, string data)
    {
        // Null private data, or null inner data, counts as not grouped, so the message goes
        // through.
        if (_privateData?.PrivateData?.GroupTaskCommand ?? false)
        {
            _logger.LogInformation(
                $"RegisterChannelMessage<taskGuid:{_command.Command.TaskID} - SKIPPED due to GroupTaskCommand; channelId:{channelId}>: message:'{message}'; data:'{data}'");
            return;
        }

        _logger.LogInformation(
            $"RegisterChannelMessage<taskGuid:{_command.Command.TaskID};channelId:{channelId}>: message:'{message}'; data:'{data}'");
        _context.RegisterChannelMessage(_command.Command.TaskID, channelId, message, data);
    }

    /// <summary>
    /// Same group-task check as the text overload, but it hands the ProblemException object to the
    /// context instead of serialized data.
    /// </summary>
    protected void RawRegisterMessage(string channelId, ProblemException exception)
    {
        if (_privateData?.PrivateData?.GroupTaskCommand ?? false)
        {
            _logger.LogInformation(
                $"RegisterChannelMessage<taskGuid:{_command.Command.TaskID} - SKIPPED due to GroupTaskCommand; channelId:{channelId}>:{exception.Message}");
            return;
        }

        _logger.LogInformation($"RegisterChannelMessage<taskGuid:{_command.Command.TaskID};channelId:{channelId}>:{exception.Message}");
        _context.RegisterChannelMessage(_command.Command.TaskID, exception, channelId);
    }
}
