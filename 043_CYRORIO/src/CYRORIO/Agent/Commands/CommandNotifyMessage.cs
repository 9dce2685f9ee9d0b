/*
 * Forwards a notify message to the notify service with true as its second argument and awaits the
 * call.
 */
using CYRORIO.Agent.Models.Commands;
using CYRORIO.Agent.Services.Support;

namespace CYRORIO.Agent.Commands;

public static class CommandNotifyMessage
{
    public static async Task ExecuteAsync(INotifyService notifyService, NotifyMessageData data)
    {
        await notifyService.Notify(data, true);
    }
}
