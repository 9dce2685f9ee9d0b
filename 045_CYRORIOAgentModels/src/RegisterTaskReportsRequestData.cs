/*
 * Batch of task reports, each tying a report GUID to its task GUID and payload; Reports starts as
 * an empty array, not null.
 */
using System;
using CYRORIO.Control.Models;

namespace CYRORIO.Agent.Models;


public class RegisterTaskReportsRequestData : BaseRequestData
{
    public RegisterTaskReportDataWrapper[] Reports { get; set; } = new RegisterTaskReportDataWrapper[0];

    public class RegisterTaskReportDataWrapper
    {
        public Guid TaskGuid { get; set; }
        public Guid TaskReportGuid { get; set; }
        public RegisterTaskReportData Data { get; set; } = null!;
    }
}
