using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Models;
using System;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services
{
    /// <summary>
    /// Определяет методы для управления агентом CYRORIO, обрабатывающим задачи плагинов и обменивающимся данными с сервером.
    /// </summary>
    public interface IAgentService : IDisposable
    {
        /// <summary>
        /// Запускает работу агента и инициализирует все необходимые компоненты, такие как заданные задачи, чаты,
        /// авторизация и обновление данных.
        /// </summary>
        /// <param name="proxyConfig">Параметры свойств прокси-сервера.</param>
        /// <param name="pluginFilterName">Фильтр по имени плагина. Запросы по измененным данным и измененным задачам фильтруются по имени плагина.<br />
        /// Если фильтр не задан или равен <see langword="null" />, то запросы без фильтрации<br /></param>
        void Start(ProxyConfig proxyConfig, string pluginFilterName = null);

        /// <summary>
        /// Останавливает агент и отменяет все запущенные задачи.
        /// </summary>
        void Stop();

        /// <summary>
        /// Приостанавливает работу агента на заданное время.
        /// </summary>
        /// <param name="time">Время приостановки.</param>
        void Pause(TimeSpan time);

        /// <summary>
        /// Возобновляет приостановленную ранее работу агента.
        /// </summary>
        void Continue();

        /// <summary>
        /// Получает информацию о статусе работы агента и количестве запущенных задач.
        /// </summary>
        /// <returns>Статус работы агента</returns>
        GetServiceInfoResultData GetServiceInfo();

        /// <summary>
        /// Отправляет сообщение на сервер в заданный канал.
        /// </summary>
        /// <param name="channelId">Идентификатор канала.</param>
        /// <param name="message">Сообщение для отправки.</param>
        /// <param name="data">Дополнительные данные</param>
        Task SendAsync(string channelId, string message, string data);
    }
}
