using CYRORIO.Agent.Helpers;
using System;

namespace CYRORIO.Agent.Services.Base
{
    /// <summary>
    /// Определяет методы для управления сервисом обновления данных, выполняющего кратковременные запросы на сервер 
    /// через заданный интервал.
    /// </summary>
    public interface IUpdateServiceBase : IDisposable
    {
        /// <summary>
        /// Имя сервиса
        /// </summary>
        string Description { get; }        

        /// <summary>
        /// Статус работы сервиса обновления
        /// </summary>
        /// <returns>True - Сервис запущен</returns>
        bool IsRunning { get; }        

        /// <summary>
        /// Запускает сервис обновления данных.
        /// </summary>
        /// <param name="pauseTime">Таймаут. Время через которое сервис выполнит обновление данных</param>
        void Start(TimeSpan? pauseTime = default);

        /// <summary>
        /// Останавливает сервис обновления данных.
        /// </summary>
        void Stop();

        /// <summary>
        /// Перезапускает сервис обновления данных.
        /// </summary>
        /// <param name="pauseTime">Таймаут. Время через которое сервис выполнит обновление данных</param>
        void Restart(TimeSpan? pauseTime = default);

        /// <summary>
        /// Событие на случай ошибки
        /// </summary>
        event EventHandler<Exception> OnError;
    }
}
