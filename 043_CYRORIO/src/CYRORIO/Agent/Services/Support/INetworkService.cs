using System;

namespace CYRORIO.Agent.Services.Support
{
    /// <summary>
    /// Определяет методы для отслеживания состояния сетевых интерфейсов.
    /// </summary>
    public interface INetworkService
    {        
        /// <summary>
        /// Запускает отслеживания, заданный интервал данных.
        /// </summary>
        /// <param name="pauseTime">Таймаут. Время через которое сервис выполнит обновление данных</param>
        void Start(TimeSpan? pauseTime = default);

        /// <summary>
        /// Останавливает сервис отслеживания
        /// </summary>
        void Stop(); 

        /// <summary>
        /// Перезапускает сервис отслеживания
        /// </summary>
        /// <param name="pauseTime">Таймаут. Время через которое сервис выполнит обновление данных</param>
        void Restart(TimeSpan? pauseTime = default);           
        
    }
}
