/*
 * Issue report with optional message, extra data and user contact fields, all nullable.
 */
namespace CYRORIO.Agent.Models;


public class ReportIssueRequestData : BaseRequestData
{
    public string? Message { get; set; }
    public string? Data { get; set; }
    public string? UserEmail { get; set; }
    public string? UserName { get; set; }
}
