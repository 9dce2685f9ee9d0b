/*
 * Extends the Control task-report registration model with owner, task and report GUIDs, each
 * Guid.Empty until it is assigned.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYRORIO.Control.Models;

namespace CYRORIO.Agent.Models
{
    public class RawRegisterTaskReportData: Control.Models.RegisterTaskReportData
    {
        public Guid OwnerId { get; set; }
        public Guid TaskGuid { get; set; }
        public Guid TaskReportGuid { get; set; }
    }
}
