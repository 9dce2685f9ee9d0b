using Microsoft.Extensions.Logging;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Utils.Exceptions;
using System;
using System.Net.Http;

namespace CYRORIO.Plugin.Base.Wrappers
{
    /// <summary>
    /// Instance facade over the static store: every call passes its fixed task type, so all
    /// contexts built for one type share the same values.
    /// </summary>
    public class PluginTaskContext : PluginTaskContextBase, IPluginTaskContext
    {
        /// <summary>
        /// Task type
        /// </summary>
        private readonly Type _taskType;

        /// <summary>
        /// A null taskType is accepted here but fails with a NullReferenceException at the first
        /// key build, which reads taskType.Name.
        /// </summary>
        public PluginTaskContext(Type taskType)
        {
            _taskType = taskType;
        }

        /// <summary>
        /// Set SELLARIO stage key
        /// </summary>
        /// <param name="value">SELLARIO stage key</param>
        public void SetSellarioStageKey(string value)
        {
            // This key has no task type suffix, so the value is global: any context that sets it
            // changes it for all tasks.
            SetValue(Keys.SellarioStageKey, value);
        }

        /// <summary>
        /// Get SELLARIO stage key
        /// </summary>
        /// <returns>SELLARIO stage key</returns>
        public string GetSellarioStageKey()
        {
            // The cast throws InvalidCastException if something other than a string was stored
            // under this key.
            return (string)GetValue(Keys.SellarioStageKey);
        }

        /// <summary>
        /// Get setting value
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>Setting value</returns>
        public string GetSettingValue(string key)
        {
            // Settings are keyed only by setting name, not by task type, so every task sees and
            // overwrites the same settings.
            return (string)GetValue($"{Keys.TaskSettingValue}:{key}");
        }

        /// <summary>
        /// Set settings value
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        public void SetSettingValue(string key, string value)
        {
            // Stores into the same global settings space that all contexts read, whatever their
            // task type.
            SetValue($"{Keys.TaskSettingValue}:{key}", value);
        }

        /// <summary>
        /// Set server UTC time
        /// </summary>
        /// <param name="value">UTC time</param>
        public void SetServerUtcTime(DateTime value)
        {
            // Forwards to a process-wide helper, so the time is shared by all tasks and is not
            // kept in Store.
            Utils.Helpers.TimeHelper.SetServerUtcTime(value);
        }

        /// <summary>
        /// Get server UTC time
        /// </summary>
        /// <returns>UTC time</returns>
        public DateTime GetServerUtcTime()
        {
            // Returns whatever the shared helper holds, which any task may have set.
            return Utils.Helpers.TimeHelper.GetServerUtcTime();
        }

        /// <summary>
        /// Set task is loaded
        /// </summary>
        /// <param name="value">is loaded</param>
        public void SetIsLoaded(bool value)
        {
            // Changes the loaded flag for every context that has the same task type name.
            SetIsLoaded(_taskType, value);
        }

        /// <summary>
        /// Get task is loaded
        /// </summary>
        /// <returns>is loaded</returns>
        public bool GetIsLoaded()
        {
            return GetIsLoaded(_taskType);
        }

        /// <summary>
        /// Set logger
        /// </summary>
        /// <param name="value">Logger value</param>
        public void SetLogger(ILogger value)
        {
            SetLogger(_taskType, value);
        }

        /// <summary>
        /// Get logger
        /// </summary>
        /// <returns>Logger</returns>
        public object GetLogger()
        {
            // Typed as object for the interface; callers cast back to ILogger and must handle
            // null.
            return GetLogger(_taskType);
        }

        /// <summary>
        /// Set storage manager
        /// </summary>
        /// <param name="value">Storage manager value</param>
        public void SetStorageManager(IStorageManager value)
        {
            SetStorageManager(_taskType, value);
        }

        /// <summary>
        /// Get storage manager
        /// </summary>
        /// <returns>Storage manager</returns>
        public object GetStorageManager()
        {
            // Null until a storage manager is set for this task type.
            return GetStorageManager(_taskType);
        }

        /// <summary>
        /// Set scheduler task manager
        /// </summary>
        /// <param name="value">Scheduler task manager value</param>
        public void SetScheduleTaskManager(IScheduleTaskManager value)
        {
            SetScheduleTaskManager(_taskType, value);
        }

        /// <summary>
        /// Get scheduler task manager
        /// </summary>
        /// <returns>Scheduler task manager</returns>
        public object GetScheduleTaskManager()
        {
            // Null until a scheduler is set for this task type.
            return GetScheduleTaskManager(_taskType);
        }

        /// <summary>
        /// Set report registrator
        /// </summary>
        /// <param name="value">Report registrator</param>
        public void SetReportRegistrator(IReportRegistrator value)
        {
            SetReportRegistrator(_taskType, value);
        }

        /// <summary>
        /// Get report registrator
        /// </summary>
        /// <returns>Report registrator</returns>
        public object GetReportRegistrator()
        {
            // Null until a report registrator is set, in which case reporting calls do nothing.
            return GetReportRegistrator(_taskType);
        }

        /// <summary>
        /// Set commander registrator
        /// </summary>
        /// <param name="value">Commander registrator</param>
        public void SetCommanderRegistrator(ICommanderRegistrator value)
        {
            SetCommanderRegistrator(_taskType, value);
        }

        /// <summary>
        /// Get commander registrator
        /// </summary>
        /// <returns>Commander registrator</returns>
        public object GetCommanderRegistrator()
        {
            // Null until a commander registrator is set, in which case commands are dropped.
            return GetCommanderRegistrator(_taskType);
        }

        /// <summary>
        /// Set http client factory
        /// </summary>
        /// <param name="value">http client factory</param>
        public void SetHttpClientFactory(IHttpClientFactory value)
        {
            SetHttpClientFactory(_taskType, value);
        }

        /// <summary>
        /// Get http client factory
        /// </summary>
        /// <returns>Http client factory value</returns>
        public object GetHttpClientFactory()
        {
            // Null until a factory is set for this task type.
            return GetHttpClientFactory(_taskType);
        }

        /// <summary>
        /// Register message
        /// </summary>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="message">Message</param>
        /// <param name="progress">Progress indicator</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        /// <param name="channelMessage">Channel message</param>
        /// <param name="channelData">Channel data</param>
        public void RegisterMessage(Guid taskGuid, string message, byte progress = 0, bool actions = false,
            string channelId = null, string channelMessage = null, string channelData = null)
        {
            RegisterMessage(_taskType, taskGuid, message, progress, actions, channelId, channelMessage, channelData);
        }

        /// <summary>
        /// Register message
        /// </summary>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Problem exception</param>
        /// <param name="progress">Progress indicator</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        public void RegisterMessage(Guid taskGuid, ProblemException exception, byte progress = 0, bool actions = false, string channelId = null)
        {
            // Overload resolution picks the ProblemException static variant, so the "problem"
            // details payload is kept.
            RegisterMessage(_taskType, taskGuid, exception, progress, actions, channelId);
        }

        /// <summary>
        /// Register message
        /// </summary>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Exception</param>
        /// <param name="progress">Progress indicator</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        public void RegisterMessage(Guid taskGuid, Exception exception, byte progress = 0, bool actions = false, string channelId = null)
        {
            // A ProblemException held in an Exception variable binds here and is sent as
            // "exception", not "problem".
            RegisterMessage(_taskType, taskGuid, exception, progress, actions, channelId);
        }

        /// <summary>
        /// Register channel message
        /// </summary>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="channelId">Channel identifier</param>
        /// <param name="channelMessage">Channel message</param>
        /// <param name="channelData">Channel data</param>
        public void RegisterChannelMessage(Guid taskGuid, string channelId, string channelMessage, string channelData = null)
        {
            RegisterChannelMessage(_taskType, taskGuid, channelId, channelMessage, channelData);
        }

        /// <summary>
        /// Register channel message
        /// </summary>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Problem exception</param>
        /// <param name="channelId">Channel identifier</param>
        public void RegisterChannelMessage(Guid taskGuid, ProblemException exception, string channelId)
        {
            RegisterChannelMessage(_taskType, taskGuid, exception, channelId);
        }

        /// <summary>
        /// Register channel message
        /// </summary>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Exception</param>
        /// <param name="channelId">Channel identifier</param>
        public void RegisterChannelMessage(Guid taskGuid, Exception exception, string channelId)
        {
            // Overload choice follows the static type, so a ProblemException typed as Exception
            // loses its structured details.
            RegisterChannelMessage(_taskType, taskGuid, exception, channelId);
        }

        /// <summary>
        /// Register success result
        /// </summary>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="result">Success result</param>
        /// <param name="message">Message</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        /// <param name="channelMessage">Channel message</param>
        /// <param name="channelData">Channel data</param>
        public void RegisterSuccessResult(Guid taskGuid, string result, string message = "Operation completed", bool actions = false,
            string channelId = null, string channelMessage = null, string channelData = null)
        {
            RegisterSuccessResult(_taskType, taskGuid, result, message, actions, channelId, channelMessage, channelData);
        }

        /// <summary>
        /// Register failure result
        /// </summary>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="error">Error message</param>
        /// <param name="result">Error result</param>
        /// <param name="message">Message</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        /// <param name="channelMessage">Channel message</param>
        /// <param name="channelData">Channel data</param>
        public void RegisterFailureResult(Guid taskGuid, string error, string result, string message = "Operation failure", bool actions = false,
            string channelId = null, string channelMessage = null, string channelData = null)
        {
            RegisterFailureResult(_taskType, taskGuid, error, result, message, actions, channelId, channelMessage, channelData);
        }

        /// <summary>
        /// Register failure result
        /// </summary>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Problem exception</param>
        /// <param name="result">Error result</param>
        /// <param name="message">Message</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        public void RegisterFailureResult(Guid taskGuid, ProblemException exception, string result, string message = "Operation failure", bool actions = false,
            string channelId = null)
        {
            RegisterFailureResult(_taskType, taskGuid, exception, result, message, actions, channelId);
        }

        /// <summary>
        /// Register failure result
        /// </summary>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Exception</param>
        /// <param name="result">Error result</param>
        /// <param name="message">Message</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        public void RegisterFailureResult(Guid taskGuid, Exception exception, string result, string message = "Operation failure", bool actions = false,
            string channelId = null)
        {
            // Overload choice follows the static type, the same as the Exception message overload.
            RegisterFailureResult(_taskType, taskGuid, exception, result, message, actions, channelId);
        }

        /// <summary>
        /// Register plugin command
        /// </summary>
        /// <param name="commandId">Command identifier</param>
        /// <param name="data">Command data</param>
        public void RegisterPluginCommand(string commandId, string data)
        {
            // Commands are routed by the task type's name, through whichever commander is
            // registered for it.
            RegisterPluginCommand(_taskType, commandId, data);
        }
    }

    /// <summary>
    /// The generic form fixes the task type at compile time and limits it to PluginTaskBase
    /// subclasses.
    /// </summary>
    public class PluginTaskContext<T> : PluginTaskContext
        where T : PluginTaskBase
    {
        /// <summary>
        /// A parameterless constructor allows new() constraints and creation by activators.
        /// </summary>
        public PluginTaskContext() 
            : base(typeof(T))
        {
        }
    }
}
