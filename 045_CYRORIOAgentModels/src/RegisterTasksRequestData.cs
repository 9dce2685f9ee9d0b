/*
 * Batch of task registrations, each pairing a group task GUID and task GUID with its data; Tasks
 * starts empty.
 */
using System;
using CYRORIO.Control.Models;

namespace CYRORIO.Agent.Models;


public class RegisterTasksRequestData : BaseRequestData
{
    public RegisterTaskDataWrapper[] Tasks { get; set; } = new RegisterTaskDataWrapper[0];

    public class RegisterTaskDataWrapper
    {
        public Guid GroupTaskGuid { get; set; }
        public Guid TaskGuid { get; set; }
        public RegisterTaskData Data { get; set; } = null!;
    }
}
