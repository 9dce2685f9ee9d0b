using CYRORIO.Agent.Services.Base;
using System;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Checkers
{
    /// <summary>
    /// Сервис обновления агента
    /// </summary>
    public interface ICheckUpdateService : IUpdateServiceBase, IDisposable
    {
        /// <summary>
        /// Выполняет задачу проверки  обновлений приложения
        /// </summary>
        /// <param name="useCache">Использовать кэш</param>
        /// <param name="throwException">Выбрасывать исключения</param>
        Task<bool> TryCheckUpdateAsync(bool useCache, bool throwException);
    }
}
