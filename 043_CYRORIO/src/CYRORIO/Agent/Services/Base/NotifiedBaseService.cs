/*
 * Gives derived services one way to send notifications: both Notify overloads end in the injected
 * notify service, and the three-argument form first packs type, title and detail into a message
 * object.
 */
using System;
using CYRORIO.Agent.Models.Commands;
using CYRORIO.Agent.Models.Commands.Enums;
using CYRORIO.Agent.Services.Support;

namespace CYRORIO.Agent.Services.Base
{
    public abstract class NotifiedBaseService
    {
        protected readonly INotifyService _notifyService;

        public NotifiedBaseService(INotifyService notifyService)
        {
            _notifyService = notifyService;
        }

        protected void Notify(NotifyMessageData message)
        {
            _notifyService.Notify(message);
        }

        protected void Notify(NotifyType type, string titile, string detail)
        {
            Notify(new NotifyMessageData() { Type = type, Title = titile, Detail = detail });
        }
    }
}
