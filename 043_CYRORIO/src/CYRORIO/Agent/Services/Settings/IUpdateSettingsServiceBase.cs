using CYRORIO.Agent.Services.Base;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Settings
{
    /// <summary>
    /// Сервис обновления настроек
    /// </summary>
    public interface IUpdateSettingsServiceBase : IUpdateServiceBase
    {        
        /// <summary>
        /// Выполняет запрос обновления настроек
        /// </summary>
        /// <returns>Обновление настроек выполнено</returns>
        Task<bool> TryUpdateSettingsAsync();
    }
}
