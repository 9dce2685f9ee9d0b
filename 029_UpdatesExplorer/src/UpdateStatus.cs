using CYRORIO.Root;
using System;
using System.Collections.Generic;

namespace UpdatesExplorer
{       
    public class DownloadProgressDescriptor
    {
        public int CurrentUpdateIndex { get; set; }
        public int UpdatesCount { get; set; }
        public decimal TotalBytesDownloaded { get; set; }
        public decimal TotalBytesToDownload { get; set; }
    }

    public class InstallationProgressDescriptor
    {
        public int CurrentUpdateIndex { get; set; }
        public int UpdatesCount { get; set; }
        public decimal CurrentUpdatePercentComplete { get; set; }
    }

    public class UpdateStatus
    {

        /// <summary>
        /// Create new status copy
        /// </summary>
        public static UpdateStatus Create(string[] updatesKBList, UpdateStatus? old)
        {
            return new UpdateStatus()
            {
                UpdatesKBList = updatesKBList,
                LastTablesUpdate = old?.LastTablesUpdate,
                LastUnInstallCall = old?.LastUnInstallCall,
                ScheduleOn = old?.ScheduleOn,
                ScheduleRepeat = old?.ScheduleRepeat,
                ScheduleInterval = old?.ScheduleInterval,
                ScheduleWeek = old?.ScheduleWeek
            };
        }

        public UpdateStatus()
        { 

        }
        
        /// <summary>
        /// Array of KB numbers of updates we are installing
        /// </summary>
        public string[]? UpdatesKBList { get; set; }

        /// <summary>
        /// Time of updating the status, UTC
        /// </summary>
        public DateTime StatusUpdateTimeUtc { get; set; } = DateTime.UtcNow; 

        /// <summary>
        /// Время последнего вызова скачки с установкой обновлений
        /// </summary>
        public DateTime? LastDownloadAndUpdateCall { get; set; }

        /// <summary>
        /// Время последнего вызова деинсталляции
        /// </summary>
        public DateTime? LastUnInstallCall { get; set; }

        /// <summary>
        /// Время последнего обновления карты обновлений
        /// </summary>
        public DateTime? LastTablesUpdate { get; set; }

        /// <summary>
        /// Какую инфу о % положить для скачивания?
        /// </summary>
        public DownloadProgressDescriptor DownloadProgressDescriptor { get; set; } = new DownloadProgressDescriptor();

        /// <summary>
        /// Какую инфу о % положить для установки?
        /// </summary>
        public InstallationProgressDescriptor InstallationProgressDescriptor { get; set; } = new InstallationProgressDescriptor();

        public InstallationProgressDescriptor UnInstallationProgressDescriptor { get; set; } = new InstallationProgressDescriptor();

        /// <summary>
        /// Статус скачки
        /// </summary>
        public Status? DownloadStatus { get; set; } = Status.WaitingForLaunch;

        /// <summary>
        /// The Clear methods reset a status to WaitingForLaunch and empty its error text, which the
        /// Is*Error checks read as "no error".
        /// </summary>
        public void ClearDownloadStatus()
        {
            DownloadStatus = Status.WaitingForLaunch;
            DownloadError = string.Empty;
        }

        /// <summary>
        /// Статус установки
        /// </summary>
        public Status? InstallationStatus { get; set; } = Status.WaitingForLaunch;

        public void ClearInstallationStatus()
        {
            InstallationStatus = Status.WaitingForLaunch;
            InstallationError = string.Empty;
        }

        /// <summary>
        /// Статус деинсталляции
        /// </summary>
        public Status? UnInstallationStatus { get; set; } = Status.WaitingForLaunch;

        public void ClearUnInstallationStatus()
        {
            UnInstallationStatus = Status.WaitingForLaunch;
            UnInstallationError = string.Empty;
        }

        /// <summary>
        /// Статус поиска
        /// </summary>
        public Status? SearchStatus { get; set; } = Status.WaitingForLaunch;

        public void ClearSearchStatus()
        {
            SearchStatus = Status.WaitingForLaunch;
            SearchError = string.Empty;
        }

        /// <summary>
        /// Ошибка скачки
        /// </summary>
        public string DownloadError { get; set; } = string.Empty;

        /// <summary>
        /// An error is any non-empty text, so whitespace alone still counts.
        /// </summary>
        public bool IsDownloadError() => !string.IsNullOrEmpty(DownloadError);

        /// <summary>
        /// Ошибка установки
        /// </summary>
        public string InstallationError { get; set; } = string.Empty;

        public bool IsInstallationError() => !string.IsNullOrEmpty(InstallationError);

        /// <summary>
        /// Ошибка деинсталляции
        /// </summary>
        public string UnInstallationError { get; set; } = string.Empty;


        public bool IsUnInstallationError() => !string.IsNullOrEmpty(UnInstallationError);

        /// <summary>
        /// Ошибка поиска
        /// </summary>
        public string SearchError { get; set; } = string.Empty;

        public bool IsSearchError() => !string.IsNullOrEmpty(SearchError);

        /// <summary>
        /// Ошибка инспекции
        /// </summary>
        public string HistoryError { get; set; } = string.Empty;

        public bool IsHistoryError() => !string.IsNullOrEmpty(HistoryError);

        public void ClearHistoryError()
        {
            HistoryError = string.Empty;
        }

        /// <summary>
        /// Будет ли происходить запуск по расписанию?
        /// </summary>
        public bool? ScheduleOn { get; set; } = false;

        public bool? ScheduleRepeat { get; set; } = false;

        /// <summary>
        /// Когда установка была завершена, требовалась ли перезагрузка?
        /// </summary>
        public bool? RebootRequired { get; set; } = false;

        /// <summary>
        /// Расписание на повторения
        /// </summary>
        public TimeSpan? ScheduleInterval { get; set; }

        public List<DateTime>? ScheduleWeek { get; set; }

        /// <summary>
        /// Задача начата и еще не завершена
        /// </summary>
        public bool Processing { get; set; } = false; 
    }
}
