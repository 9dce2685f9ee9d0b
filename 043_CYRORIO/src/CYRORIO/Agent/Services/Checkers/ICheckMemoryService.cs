using System;

namespace CYRORIO.Agent.Services.Checkers
{
    /// <summary>
    /// Интерфейс сервиса проверки памяти
    /// </summary>
    public interface ICheckMemoryService
    {
        /// <summary>
        /// Запускает сервис 
        /// </summary>
        /// <param name="pauseTime">Таймаут. Время через которое сервис выполнит обновление данных</param>
        void Start(TimeSpan? pauseTime = default);

        /// <summary>
        /// Останавливает сервис 
        /// </summary>
        void Stop();

        /// <summary>
        /// Перезапускает сервис
        /// </summary>
        /// <param name="pauseTime">Таймаут. Время через которое сервис выполнит обновление данных</param>
        void Restart(TimeSpan? pauseTime = default);

        /// <summary>
        /// Проверяет изменения в памяти
        /// </summary>
        /// <returns>True - данные изменились</returns>
        bool CheckMemory();
    }
}
