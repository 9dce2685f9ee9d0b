using System;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services
{
    /// <summary>
    /// Определяет методы для управления сервисом регистрации
    /// </summary>
    public interface IRegisterService : IDisposable
    {
        /// <summary>
        /// Возвращает признак регистрации устройства
        /// </summary>
        bool IsRegistered { get; }

        /// <summary>
        /// Запускает периодический запрос регистрации в основном сервисе
        /// </summary>
        void Start();

        /// <summary>
        /// Останавливает периодический запрос регистрации в основном сервисе
        /// </summary>
        void Stop();

        /// <summary>
        /// Попытка регистрации в основном сервисе
        /// </summary>
        /// <param name="startServices">Запускать сервисы при успешной регистрации</param>
        /// <returns>Выполнено успешно</returns>
        Task<bool> TryRegisterAsync(bool startServices);
    }
}
