using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Buffer
{
    /// <summary>
    /// Определяет методы для обработки данных, полученных из буфера.
    /// </summary>
    public interface IBufferHandeService
    {
        /// <summary>
        /// Обрабатывает массив строк, полученных из буфера асинхронно.
        /// </summary>
        /// <param name="messages">Массив строк с данными из буфера.</param>
        Task Handle(string[] messages);
    }
}
