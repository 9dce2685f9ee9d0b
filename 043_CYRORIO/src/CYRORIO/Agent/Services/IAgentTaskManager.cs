using CYRORIO.Agent.Models;
using System;
using System.Threading;

namespace CYRORIO.Agent.Services
{
    /// <summary>
    /// Коллекция <see cref="AgentTask"/> для управления задачами создавшими эти <see cref="AgentTask"/>
    /// </summary>
    public interface IAgentTaskManager
    {
        /// <summary>
        /// Регистрирует задачу в <see cref="IAgentTaskManager"/> 
        /// </summary>
        /// <param name="descriptor">Дескриптор задачи</param>
        /// <param name="cts">Source токена отмены операции</param>
        /// <returns>True - Задача успешно зарегистрирована</returns>
        public bool Register(AgentTaskDescriptor descriptor, CancellationTokenSource cts = default);

        /// <summary>
        /// Удаляет задачу из <see cref="IAgentTaskManager"/> 
        /// </summary>
        /// <param name="agentTaskGuid">Уникальный Id дескриптора</param>
        /// <returns>True - Успешно отменено</returns>
        public bool Unregister(Guid agentTaskGuid);

        /// <summary>
        /// Удаляет задачи из <see cref="IAgentTaskManager"/> 
        /// </summary>
        /// <param name="agentCustomGuid">Уникальный пользовательский Id дескриптора</param>
        /// <returns>True - Успешно отменено</returns>
        public bool UnregisterByCustomGuid(Guid agentCustomGuid);

        /// <summary>
        /// Возвращает дескриптор по его Id
        /// </summary>
        /// <param name="agentTaskGuid">Уникальный Id дескриптора</param>
        /// <returns>Дескриптор <see cref="AgentTaskDescriptor"/> задачи</returns>
        public AgentTaskDescriptor GetDescriptor(Guid agentTaskGuid);

        /// <summary>
        /// Возвращает дескрипторы по пользовательскому Id дескриптора
        /// </summary>
        /// <param name="agentCustomGuid">Уникальный пользовательский Id дескриптора</param>
        /// <returns>Массив дескрипторов <see cref="AgentTaskDescriptor"/> задач</returns>
        public AgentTaskDescriptor[] GetDescriptorsByCustomGuid(Guid agentCustomGuid);

        /// <summary>
        /// Возвращает все дескрипторы
        /// </summary>
        /// <returns>Массив дескрипторов <see cref="AgentTaskDescriptor"/> задач</returns>
        public AgentTaskDescriptor[] GetDescriptors();

        /// <summary>
        /// Отправляет запрос на отмену операции
        /// </summary>
        /// <param name="agentTaskGuid">Уникальный Id дескриптора</param>
        /// <returns>True - Успешно отменено</returns>
        public bool Cancel(Guid agentTaskGuid);

        /// <summary>
        /// Отправляет запрос на отмену операции
        /// </summary>
        /// <param name="agentCustomGuid">Уникальный пользовательский Id дескриптора</param>
        /// <returns>True - Успешно отменено</returns>
        public bool CancelByCustomGuid(Guid agentCustomGuid);
    }
}
