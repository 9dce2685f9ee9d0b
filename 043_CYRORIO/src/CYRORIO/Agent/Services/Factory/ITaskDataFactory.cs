using CYRORIO.Agent.Models;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using System;

namespace CYRORIO.Agent.Services.Factory
{
    /// <summary>
    /// Фабрика <see cref="TaskData"/>
    /// </summary>
    public interface ITaskDataFactory
    {

        /// <summary>
        /// Создает объект (<see cref="TaskData"/>) данных задачи, отправляемый на сервер
        /// </summary>
        /// <param name="taskGuid">Глобальный идентификатор задачи</param>
        /// <param name="pluginData">Данные плагина</param>
        /// <param name="result">Результат выполнения задачи</param>
        /// <param name="checkChanges">Проверять измененния</param>
        /// <param name="hasChanges">true - изменения присутствуют, false - нет</param>
        /// <returns>Объект TaskData</returns>
        public TaskData Create(Guid taskGuid, PluginData pluginData, IPluginTaskResult result, bool checkChanges, out bool hasChanges);

        /// <summary>
        /// Заново считает хэши в таблице предыдущих данных.
        /// </summary>
        public void ResetHashes();
    }
}
