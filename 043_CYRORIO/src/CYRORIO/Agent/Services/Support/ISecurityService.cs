using Microsoft.Extensions.DependencyInjection;

namespace CYRORIO.Agent.Services.Support
{
    /// <summary>
    /// Сервис политик безопасности агента
    /// </summary>
    public interface ISecurityService
    {
        /// <summary>
        /// Список доменов из белого списка
        /// </summary>
        public string[] UrlWhiteList { get; set; }
        
        /// <summary>
        /// Проверяет принадлежность url к доменам белого списка
        /// </summary>
        /// <param name="url">Путь на сервер Url</param>
        /// <param name="throwException">Выбрасывать исключения</param>
        /// <returns>True - Доступ предоставлен</returns>
        bool CheckUrlInWhiteList(string url, bool throwException = true);       
    }
}
