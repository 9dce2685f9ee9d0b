using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Support
{
    /// <summary>
    /// Сервис организации политик реагирования на ошибки, повторных вызовов https запросов ApiClient
    /// </summary>
    public interface IPollyService
    {
        /// <summary>
        /// Конфигурация политик для <see cref="HttpClient"/>
        /// </summary>
        /// <param name="builder">Конструктор</param>
        void ConfigureHttpClient(IHttpClientBuilder builder);

        /// <summary>
        /// Выполняет асинхронную задачу с заданной политикой обработки исключений
        /// </summary>
        /// <param name="policyKey">Уникальный ключ политики</param>
        /// <param name="action">Задача</param>
        /// <param name="useRetry">Использовать повторные вызовы</param>
        /// <param name="retryCount">Количество попыток повторного вызова</param>
        /// <returns>True - Метод выполнен успешно</returns>
        Task DoActionAsync(string policyKey, Func<Task> action, bool useRetry = false, int? retryCount = default);

        /// <summary>
        /// Выполняет асинхронную задачу с заданной политикой обработки исключений
        /// </summary>
        /// <typeparam name="T">Тип возвращаемого объекта</typeparam>
        /// <param name="policyKey">Уникальный ключ политики</param>
        /// <param name="action">Задача</param>
        /// <param name="useRetry">Использовать повторные вызовы</param>
        /// <param name="retryCount">Количество попыток повторного вызова</param>
        /// <returns>Возвращает объект заданного типа</returns>
        Task<T> DoFuncAsync<T>(string policyKey, Func<Task<T>> action, bool useRetry = false, int? retryCount = default);
    }
}
