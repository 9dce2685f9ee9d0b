using CYRORIO.Agent.Enums;
using CYRORIO.Agent.Services;

using System;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Support
{
    /// <summary>
    /// Определяет методы для проверки соединения.
    /// </summary>	
    public interface IWaitConnectionService
    {
        /// <summary>
        /// Возвращает состояние ожидания доступности узла
        /// </summary>
        /// <param name="checkType">Тип проверки</param>
        /// <returns>True - ожидание продолжается</returns>
        bool IsWaitigFor(WaitConnectionService.CheckTypeEnum checkType);

        /// <summary>
        /// Проверяет соединение с сервером API по запросу <see cref="ApiClient"/> .
        /// </summary> 
        /// <param name="forceCheck">Принудительная проверка с учетом доступности узла</param>
        /// <param name="logDetail">Логировать детали</param>
        /// <param name="dataType">Тип данных из AgentDataType</param>
        /// <returns>True - сервер доступен</returns>
        Task<bool> CheckApiClient(bool forceCheck, bool logDetail, AgentDataType dataType = AgentDataType.StatData);

        /// <summary>
        /// Проверяет соединение с сервером SELLARIO по запросу <see cref="Setting.SellarioSetting"/> 
        /// </summary> 
        /// <param name="forceCheck">Принудительная проверка с учетом доступности узла</param>
        /// <param name="logDetail">Логировать детали</param>
        /// <returns>True - сервер доступен</returns>
        Task<bool> CheckSellario(bool forceCheck, bool logDetail);

        /// <summary>
        /// Проверяет соединение с сервером NODE по запросу <see cref="ApplicationSetting.FormFactorUrl"/> 
        /// </summary> 
        /// <param name="forceCheck">Принудительная проверка с учетом доступности узла</param>
        /// <param name="logDetail">Логировать детали</param>
        /// <returns>True - сервер доступен</returns>
        Task<bool> CheckNode(bool forceCheck, bool logDetail);

        /// <summary>
        /// Проверяет соединение с сервером настроек по  запросу <see cref="Uri"/>
        /// </summary> 
        /// <param name="forceCheck">Принудительная проверка с учетом доступности узла</param>
        /// <param name="logDetail">Логировать детали</param>
        /// <returns>True - сервер доступен</returns>
        Task<bool> CheckSettingsService(bool forceCheck, bool logDetail);

        /// <summary>
        /// Запускает проверку соединения 
        /// </summary>
        /// <param name="checkType">Метод проверки</param>
        void Start(WaitConnectionService.CheckTypeEnum checkType);

        /// <summary>
        /// Останавливает проверку соединения 
        /// </summary>        
        void StopChecks();

        /// <summary>
        /// Событие режим перехода в ожидание сервера ApiClient
        /// </summary>
        public event EventHandler OnApiClientConnected;

        /// <summary>
        /// Событие режим перехода в ожидание сервера NODE
        /// </summary>
        public event EventHandler OnNodeConnected;

        /// <summary>
        /// Событие режим перехода в ожидание сервера SELLARIO
        /// </summary>
        public event EventHandler OnSellarioConnected;

        /// <summary>
        /// Событие режим перехода в ожидание сервера SettingsService
        /// </summary>
        public event EventHandler OnSettingsServiceConnected;
    }
}
