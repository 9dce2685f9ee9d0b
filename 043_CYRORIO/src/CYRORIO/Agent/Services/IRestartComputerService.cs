using CYRORIO.Agent.Models;
using System;

namespace CYRORIO.Agent.Services
{
    /// <summary>
    /// Определяет методы для управления сервисом перезагрузки компьютера.
    /// </summary>
    public interface IRestartComputerService : IDisposable
    {
        /// <summary>
        /// Инициализирует сервис перезагрузки компьютера.
        /// </summary>
        void Init();

        /// <summary>
        /// Регистрирует задачу перезагрузки компьютера по расписанию. 
        /// </summary>
        /// <param name="schedule">Параметры расписание перезагрузки компьютера</param>
        void Register(RestartComputerScheduleData schedule);

        /// <summary>
        /// Отменяет ранее созданную задачу перезагрузки компьютера с заданным кодом.
        /// </summary>
        /// <param name="code">Код сервиса</param>
        void Unregister(string code);
    }
}
