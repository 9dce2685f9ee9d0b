using System.Collections.Concurrent;
using Newtonsoft.Json;
using CYRORIO.Control.Models.Enums;

namespace CYRORIO.Agent.Services.GroupTasks.Models;

public class GroupTaskData
{
    public Guid GroupTaskGuid { get; set; }
    
    /// <summary>
    /// Guid задачи, которая будет выполняться
    /// </summary>
    public Guid TaskGuid { get; set; }
    
    /// <summary>
    /// Источник запуска
    /// </summary>
    public SourceMode SourceMode { get; set; }
    
    /// <summary>
    /// Выполнять принудительно
    /// </summary>
    public bool Forced { get; set; } // Выполнять принудительно (без флага Команды)
    
    /// <summary>
    /// Дата, когда необходимо запустить запланированную задачу
    /// </summary>
    public DateTimeOffset DateStart { get; set; }

    /// <summary>
    /// Дата, когда запустится следующая запланированная задача. Обновляется при переходе к следующей команде
    /// </summary>
    public DateTimeOffset? DateNext { get; set; }

    /// <summary>
    /// Дата, когда задача была закрыта
    /// </summary>
    public DateTimeOffset? DateEnd { get; set; }

    /// <summary>
    /// Дата, когда задача была отправлена на сервер
    /// </summary>
    public DateTimeOffset? DateSent { get; set; }
    
    // Очередь отчетов, так как нужно отправлять на сервер, а соединения может и не быть
    public List<GroupTaskReportData> Reports { get; set; } = [];

    public string? CommandHash { get; internal set; }

    public GroupTaskReportData? GetLastMessageReport()
    {
        // Only reports with a non-blank message count, so a report carrying just actions or
        // progress never becomes the "last message" one.
        return Reports.LastOrDefault(b => !String.IsNullOrWhiteSpace(b.Message));
    }

    public TaskActions GetActions()
    {
        // Takes the newest report whose actions are not None, so an empty report never clears
        // actions set earlier; no such report gives None.
        var actions = Reports.LastOrDefault(b => b.Actions != TaskActions.Nope);
        return actions?.Actions ?? TaskActions.Nope;
    }

    public bool IsCompleted()
    {
        var report = GetLastMessageReport();
        // Completion follows only the last message report; with no such report the task counts as
        // not completed.
        return report?.Completed ?? false;
    }

    public void AbortTask(string errorText)
    {
        var lastReport = GetLastMessageReport();
        var actions = GetActions();
        var date = DateTimeOffset.Now;
        var report = new GroupTaskReportData()
        {
            TaskGuid = TaskGuid,
            DateReport = date,
            Message = errorText,
            Error = errorText,
            Progress = lastReport?.Progress ?? 0,
            State = TaskState.Failure,
            Actions = actions,
            
            Completed = true
        };
        // The failure report is queued like any other and reaches the server only when a
        // connection allows; DateEnd shares its timestamp.
        Reports.Add(report);
        DateEnd = date;
    }
}
