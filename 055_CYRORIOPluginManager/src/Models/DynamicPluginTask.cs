/*
 * Adapts a task object whose type is known only at runtime to IPluginTask, so the manager can
 * drive it like a compiled task. Every member forwards to the same-named member of the wrapped
 * object through dynamic binding, and each result is converted to the interface's return type. A
 * missing member or an incompatible return value is not caught at compile time; it fails only when
 * that member is called.
 */
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.Plugin.Manager.Models
{
    public class DynamicPluginTask : IPluginTask
    {
        /// <summary>
        /// Nothing checks the wrapped object for null or for the members called below, so a null or
        /// mismatched object surfaces only on first use.
        /// </summary>
        private readonly dynamic _task;
        public DynamicPluginTask(dynamic task)
        {
            _task = task;
        }
        /// <summary>
        /// Builds a fresh PluginData on every read from four members of the wrapped object's own
        /// PluginData, passing 3000 as the last argument whatever the wrapped object holds.
        /// </summary>
        public PluginData PluginData => new((Guid)_task.PluginData.Id, (string)_task.PluginData.Name, (Version)_task.PluginData.Version, (string)_task.PluginData.Description, 3000);
        public Type GetTaskType()
        {
            // For dynamically loaded tasks, return the actual dynamic type
            return _task.GetType();
        }
        public void SetTaskGuid(Guid value)
        {
            _task.SetTaskGuid(value);
        }
        public Guid GetTaskGuid()
        {
            return (Guid)_task.GetTaskGuid();
        }
        public bool GetAsyncMode()
        {
            return (bool)_task.GetAsyncMode();
        }
        public void SetScheduleMode(bool value)
        {
            _task.SetScheduleMode(value);
        }
        public bool GetScheduleMode()
        {
            return (bool)_task.GetScheduleMode();
        }
        public async Task Run(string[] args = null, CancellationToken cancellationToken = default)
        {
            // The await is bound at runtime, so whatever the wrapped Run returns must be
            // awaitable; args, including a null, and the token pass through unchanged.
            await _task.Run(args, cancellationToken);
        }
        public async Task ReportDataWritten(Guid resultGuid, DateTime resultTime, Guid? storageGuid, string data, CancellationToken cancellationToken = default)
        {
            await _task.ReportDataWritten(resultGuid, resultTime, storageGuid, data, cancellationToken);
        }
        public object GetResultAsObject()
        {
            return _task.GetResultAsObject();
        }
        public object TakeMessageAsObject()
        {
            return _task.TakeMessageAsObject();
        }
        public bool GetResultActual()
        {
            return (bool)_task.GetResultActual();
        }
        public bool IsCommandTask()
        {
            return (bool)_task.IsCommandTask();
        }
        public string GetCommandTaskName()
        {
            return (string)_task.GetCommandTaskName();
        }
        public bool IsScheduleTask()
        {
            return (bool)_task.IsScheduleTask();
        }
        public int GetScheduleTaskDelayTimeInSeconds()
        {
            return (int)_task.GetScheduleTaskDelayTimeInSeconds();
        }
        public int GetScheduleTaskDeadLineInSeconds()
        {
            return (int)_task.GetScheduleTaskDeadLineInSeconds();
        }
        public bool GetScheduleTaskAddStatData()
        {
            return (bool)_task.GetScheduleTaskAddStatData();
        }
        public bool GetScheduleTaskUseFastQueue()
        {
            return (bool)_task.GetScheduleTaskUseFastQueue();
        }
        public bool GetScheduleTaskAlwaysForcedSend()
        {
            return (bool)_task.GetScheduleTaskAlwaysForcedSend();
        }
    }
}
