using CYRORIO.Agent.Models;
using System;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Buffer
{
    /// <summary>
    /// Определяет методы для управления буфером данных между плагинами и основным сервером.
    /// </summary>
    public interface IBufferService : IDisposable
    {        
        /// <summary>
        /// Отправляет данные из данных задачи в буфер на сервере.
        /// </summary>
        /// <param name="taskData">Данные задачи.</param>                
        void UpdateData(TaskData taskData);

        /// <summary>
        /// Принудительно отправляет данные в буфер, игнорирую интервал обработки
        /// </summary>  
        void Force();

        /// <summary>
        /// Создает хендлер буфера
        /// </summary>  
        void CreateHandler();

        /// <summary>
        /// Удаляет хендлер буфера
        /// </summary>  
        Task DeleteHandler();
    }
}
