using System;

namespace CYRORIO.Agent.Services.Settings
{
    /// <summary>
    /// Сервис обновления настроек из основного сервиса
    /// </summary>
    public interface IUpdateAlertSettingsService : IUpdateSettingsServiceBase
    {
        /// <summary>
        /// Событие изменения настроек
        /// </summary>
        event EventHandler<AlertSettingsChangedEventArgs> AlertSettingsChanged;
    }
}
