using CYRORIO.Agent.Services.GroupTasks.Models;
using System;
using System.Collections.Generic;

namespace CYRORIO.Agent.Services.GroupTasks
{
    /// <summary>
    /// Сервис для управления группой задач.
    /// </summary>
    public interface IGroupTaskService : IDisposable
    {
        /// <summary>
        /// Инициализирует сервис групп задач.
        /// </summary>
        void Init();

        /// <summary>
        /// Запускает сервис групп задач, заданный интервал групп задач.
        /// </summary>
        /// <param name="pauseTime">Таймаут. Время через которое сервис выполнит обновление данных</param>
        void Start(TimeSpan? pauseTime = default);

        /// <summary>
        /// Останавливает сервис групп задач, прекращая группы задач.
        /// </summary>
        void Stop();

        /// <summary>
        /// Обновляет данные с группами задач для выполнения.
        /// </summary>
        /// <param name="data">Новые данные с группами задач.</param>
        /// <param name="groupTaskGuidForceMode">Идентификатор группы задач для принудительного выполнения</param>
        void UpdateData(IEnumerable<GroupTaskWrapper> data, Guid? groupTaskGuidForceMode);

        /// <summary>
        /// Сохраняет данные в хранилище
        /// </summary>
        /// <param name="useLocker">Использовать блокировку сохранения</param>
        void SaveStorage(bool useLocker = true);

        /// <summary>
        /// Выполняет принудительное выполнение группы задач
        /// </summary>
        /// <param name="groupTaskGuid">Идентификатор группы задач</param>
        void Force(Guid groupTaskGuid);
    }
}
