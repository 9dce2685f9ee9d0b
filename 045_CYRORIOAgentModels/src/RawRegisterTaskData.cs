/*
 * Extends the Control task-registration model with owner, group task and task GUIDs, each
 * Guid.Empty until it is set.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYRORIO.Control.Models;

namespace CYRORIO.Agent.Models
{
    public class RawRegisterTaskData: Control.Models.RegisterTaskData
    {
        public Guid OwnerId { get; set; }
        public Guid GroupTaskGuid { get; set; }
        public Guid TaskGuid { get; set; }
    }
}
