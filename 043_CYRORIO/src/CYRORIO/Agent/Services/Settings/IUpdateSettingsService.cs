using CYRORIO.Agent.Models.Commands.Enums;
using CYRORIO.Agent.Services.Base;
using System;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Settings
{
    /// <summary>
    /// Сервис обновления настроек из основного сервиса
    /// </summary>
    public interface IUpdateSettingsService : IUpdateSettingsServiceBase
    {
        /// <summary>
        /// События обновления данных
        /// </summary>
        event EventHandler<SettingsChangedEventArgs> SettingsChanged;

        /// <summary>
        /// Выполняет запрос обновления настроек с заданным типом обновления
        /// </summary>
        /// <param name="type">Тип обновления настроек</param>
        /// <param name="groupTaskGuidForceMode">Идентификатор группы задач для принудительного выполнения</param>
        /// <returns>Обновление настроек выполнено</returns>
        Task<bool> TryUpdateSettingsAsync(SettingsType type = SettingsType.Base, Guid? groupTaskGuidForceMode = default);

    }
}
