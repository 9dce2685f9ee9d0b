using CYRORIO.Agent.Models;

using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Support
{
    /// <summary>
    /// Сервис скачивания ПО для обновления
    /// </summary>
    public interface ISoftwareService
    {
        /// <summary>
        /// Скачивает пакет ПО для обновления
        /// </summary>        
        /// <param name="path">Путь к получаемым данным для обновления</param>
        /// <param name="filePath">Путь к файлу с полными файлами обновления</param>
        /// <param name="temporary">true - создает временный файл в каталоге <see cref="Path.GetTempPath"/>, false - создает в каталоге исполняемой сборки</param>
        /// <param name="checkHash">Проверяет контрольную сумму скачиваемого пакета обновления</param>
        /// <param name="cancellationToken">Поддержка отмены операции</param>
        /// <returns>Занчения параметров: <see cref="DownloadResult.FilePath"/> - путь файла со скачанными данными, <see cref="DownloadResult.Headers"/> - заголовки запроса</returns>
        Task<DownloadResult> Download(string path, string filePath, bool temporary = true, bool checkHash = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Проверяет контрольную сумму заданного файла
        /// </summary>
        /// <param name="hash">Контрольная сумма исходного файла</param>
        /// <returns>true - контрольные суммы совпадают, false - не совпадают</returns>
        Task<bool> CheckSoftwareHash(string hash);

        /// <summary>Downloads to the temporary folder (defaultPath) or the agent's Downloads folder, in an optional sub-folder, under the URL's file name.</summary>
        Task<DownloadResult> Download(string path, CancellationToken cancellationToken = default, string subFolder = null, bool checkFileHash = false, bool defaultPath = true) =>
            Download(path, Path.Combine(defaultPath ? Path.GetTempPath() : Common.Helpers.AppHelper.CombineAppDataPath("Downloads"), subFolder ?? string.Empty, Path.GetFileName(new Uri(path).LocalPath)),
                true, checkFileHash, cancellationToken);


    }
}
