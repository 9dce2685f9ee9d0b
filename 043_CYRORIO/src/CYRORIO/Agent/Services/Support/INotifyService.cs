using CYRORIO.Agent.Models.Commands;
using System;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Support
{
    /// <summary>
    /// Определяет методы для уведомлений пользователя
    /// </summary>
    public interface INotifyService : IDisposable
    {
        /// <summary>
        /// Отправляет сообщение уведомления на устройство
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        /// <param name="force">Принудительная отправка уведомлений</param>
        Task Notify(NotifyMessageData message, bool force = false);

        /// <summary>
        /// Отправляет информационное сообщение на устройство
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        /// <param name="force">Принудительная отправка уведомлений</param>
        Task Info(string message, bool force = false);

        /// <summary>
        /// Отправляет предупреждающее сообщение на устройство
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        /// <param name="force">Принудительная отправка уведомлений</param>
        Task Warning(string message, bool force = false);
    }
}
