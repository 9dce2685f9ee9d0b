using CYRORIO.Agent.Models;
using CYRORIO.Control.Models;
using System;
using System.Collections.Concurrent;

namespace CYRORIO.Agent.Services
{
    /// <summary>
    /// Определяет методы для управления сервисом сканирования SNMP-устройств.
    /// </summary>
    public interface ISnmpScannerService : IDisposable
    {
        /// <summary>
        /// Инициализирует сервис сканирования SNMP. 
        /// </summary>
        void Init();

        /// <summary>
        /// Запускает сервис сканирования SNMP, заданный интервал сканирования устройств.
        /// </summary>
        /// <param name="pauseTime">Таймаут. Время через которое сервис выполнит обновление данных</param>
        void Start(TimeSpan? pauseTime = default);

        /// <summary>
        /// Останавливает сервис сканирования SNMP, прекращая сканирование устройств.
        /// </summary>
        void Stop();

        /// <summary>
        /// Обновляет данные с устройствами для сканирования.
        /// </summary>
        /// <param name="data">Новые данные с устройствами.</param>
        void UpdateData(SnmpSettings data);

        /// <summary>
        /// Сохраняет данные в хранилище
        /// </summary>
        /// <param name="useLocker">Использовать блокировку сохранения</param>
        void SaveStorage(bool useLocker = true);
    }
}
