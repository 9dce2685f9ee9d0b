/*
 * Extends the message channel so responses also carry an HID value and are labelled ResponseEx.
 * Progress and exception messages are unchanged.
 */
using System;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Utils;

namespace CYRORIO.DataProvider.Services.Context;

public class ResponseEx : Response
{
    public string HID { get; set; }
}

public class AsyncMessageChannelEx : AsyncMessageChannel
{
    public AsyncMessageChannelEx(ICommand command, IPluginTaskContext context, IPrivateData privateData, LoggerWrapper logger) : base(command, context,
        privateData, logger)
    {
    }

    public override void SendResponse(object data)
    {
        try
        {
            // GetHid(false) runs on every response, and a failure there is logged and rethrown
            // like a send failure.
            var response = new ResponseEx
            {
                Command = _command.Command,
                Data = data,
                HID = MSP360Data.GetHid(false)
            };
            RawRegisterMessage(_command.Command.AsyncID, response.GetType().Name, JsonUtil.SerializeObject(response));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "RegisterResponse");
            throw;
        }
    }
}
