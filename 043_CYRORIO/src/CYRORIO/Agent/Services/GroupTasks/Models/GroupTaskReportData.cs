/*
 * One entry in a group task's report queue; the owning task takes progress and completion from its
 * latest entry whose Message is not blank.
 */
using CYRORIO.Control.Models.Enums;

namespace CYRORIO.Agent.Services.GroupTasks.Models;

public class GroupTaskReportData
{
    public Guid TaskGuid { get; set; }
    public DateTimeOffset DateReport { get; set; }
    public string? Message { get; set; }
    public byte Progress { get; set; }
    public TaskState State { get; set; }
    public TaskActions Actions { get; set; }
    public string? Result { get; set; }
    public string? Error { get; set; }
    /// <summary>
    /// Counts as the task finishing only when set on that latest entry with a message.
    /// </summary>
    public bool Completed { get; set; }
    public DateTimeOffset? DateSent { get; set; }
}
