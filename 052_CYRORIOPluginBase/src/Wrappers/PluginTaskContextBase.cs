using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Extensions;
using System.Collections.Generic;
using System;
using System.Net.Http;

namespace CYRORIO.Plugin.Base.Wrappers
{
	/// <summary>
	/// Contextual data for plugin tasks
	/// </summary>
	public abstract class PluginTaskContextBase
	{
        /// <summary>
        /// Store
        /// </summary>
        private static readonly Dictionary<string, object> Store = new Dictionary<string, object>();

        /// <summary>
        /// Set task is loaded
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="value">is loaded</param>
        public static void SetIsLoaded(Type taskType, bool value)
        {
            // Keys use only taskType.Name, so two task types with the same simple name in
            // different namespaces share one entry and overwrite each other's state.
            SetValue($"{Keys.TaskIsLoaded}:{taskType.Name}", value);
        }

        /// <summary>
        /// Get task is loaded
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <returns>is loaded</returns>
        public static bool GetIsLoaded(Type taskType)
        {
            // A missing key gives null, which the nullable cast turns into false, so a task that
            // was never marked is reported as not loaded.
            return (bool?)GetValue($"{Keys.TaskIsLoaded}:{taskType.Name}") ?? false;
        }

		/// <summary>
		/// Set logger
		/// </summary>
		/// <param name="taskType">Task type</param>
		/// <param name="value">Logger value</param>
        public static void SetLogger(Type taskType, ILogger value)
        {
            SetValue($"{Keys.TaskLogger}:{taskType.Name}", value);
        }

        /// <summary>
        /// Get logger
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <returns>Logger</returns>
        public static ILogger GetLogger(Type taskType)
        {
            // Returns null when no logger was set for this task type; callers must check before
            // logging.
            return (ILogger)GetValue($"{Keys.TaskLogger}:{taskType.Name}");
        }

        /// <summary>
        /// Set storage manager
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="value">Storage manager value</param>
        public static void SetStorageManager(Type taskType, IStorageManager value)
        {
            SetValue($"{Keys.TaskStorageManager}:{taskType.Name}", value);
        }

        /// <summary>
        /// Get storage manager
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <returns>Storage manager</returns>
        public static IStorageManager GetStorageManager(Type taskType)
        {
            // Returns null until a storage manager is registered for this task type name.
            return (IStorageManager)GetValue($"{Keys.TaskStorageManager}:{taskType.Name}");
        }

        /// <summary>
        /// Set scheduler task manager
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="value">Scheduler task manager value</param>
        public static void SetScheduleTaskManager(Type taskType, IScheduleTaskManager value)
        {
            SetValue($"{Keys.TaskScheduler}:{taskType.Name}", value);
        }

        /// <summary>
        /// Get scheduler task manager
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <returns>Scheduler task manager</returns>
        public static IScheduleTaskManager GetScheduleTaskManager(Type taskType)
        {
            // Returns null until a scheduler is registered; the key uses TaskScheduler, not a name
            // matching the method.
            return (IScheduleTaskManager)GetValue($"{Keys.TaskScheduler}:{taskType.Name}");
        }

        /// <summary>
        /// Set report registrator
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="value">Report registrator</param>
        public static void SetReportRegistrator(Type taskType, IReportRegistrator value)
        {
            SetValue($"{Keys.TaskReportRegistrator}:{taskType.Name}", value);
        }

        /// <summary>
        /// Get report registrator
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <returns>Report registrator</returns>
        public static IReportRegistrator GetReportRegistrator(Type taskType)
        {
            // Returns null when nothing is registered, which the Register methods below rely on to
            // skip reporting silently.
            return (IReportRegistrator)GetValue($"{Keys.TaskReportRegistrator}:{taskType.Name}");
        }

        /// <summary>
        /// Set commander registrator
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="value">Commander registrator</param>
        public static void SetCommanderRegistrator(Type taskType, ICommanderRegistrator value)
        {
            SetValue($"{Keys.TaskCommander}:{taskType.Name}", value);
        }

        /// <summary>
        /// Get commander registrator
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <returns>Commander registrator</returns>
        public static ICommanderRegistrator GetCommanderRegistrator(Type taskType)
        {
            // Returns null when no commander was registered for this task type name.
            return (ICommanderRegistrator)GetValue($"{Keys.TaskCommander}:{taskType.Name}");
        }

        /// <summary>
        /// Set http client factory
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="value">http client factory</param>
        public static void SetHttpClientFactory(Type taskType, IHttpClientFactory value)
        {
            SetValue($"{Keys.TaskHttpClientFactory}:{taskType.Name}", value);
        }

        /// <summary>
        /// Get http client factory
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <returns>Http client factory value</returns>
        public static IHttpClientFactory GetHttpClientFactory(Type taskType)
        {
            // Returns null until a factory is set for this task type name.
            return (IHttpClientFactory)GetValue($"{Keys.TaskHttpClientFactory}:{taskType.Name}");
        }

        /// <summary>
        /// Register message
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="message">Message</param>
        /// <param name="progress">Progress indicator</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        /// <param name="channelMessage">Channel message</param>
        /// <param name="channelData">Channel data</param>
        public static void RegisterMessage(Type taskType, Guid taskGuid, string message, byte progress = 0, bool actions = false,
            string channelId = null, string channelMessage = null, string channelData = null)
        {
            // The registrator is looked up on every call, so replacing it later takes effect for
            // the next message.
            var registrator = GetReportRegistrator(taskType);
            // When no registrator is set the message is dropped without an error or log entry.
            registrator?.RegisterMessage(new ReportMessage(taskGuid, message, progress, actions, channelId, channelMessage, channelData));
        }

        /// <summary>
        /// Register message
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Problem exception</param>
        /// <param name="progress">Progress indicator</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        public static void RegisterMessage(Type taskType, Guid taskGuid, ProblemException exception, byte progress = 0, bool actions = false, string channelId = null)
        {
            // The "problem" channel message marks the payload as serialized ProblemException
            // details, so receivers can tell it apart from a raw "exception" payload.
            RegisterMessage(taskType, taskGuid, $"Error: {exception.GetMessage()}", progress, actions,
                channelId, "problem", JsonConvert.SerializeObject(exception.CreateDetails(true)));
        }

        /// <summary>
        /// Register message
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Exception</param>
        /// <param name="progress">Progress indicator</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        public static void RegisterMessage(Type taskType, Guid taskGuid, Exception exception, byte progress = 0, bool actions = false, string channelId = null)
        {
            // The whole exception object is serialized with Newtonsoft defaults, so the payload
            // includes its stack trace and inner exceptions.
            RegisterMessage(taskType, taskGuid, $"Error: {exception.GetMessage()}", progress, actions,
                channelId, "exception", JsonConvert.SerializeObject(exception));
        }

        /// <summary>
        /// Register message
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="channelId">Channel identifier</param>
        /// <param name="channelMessage">Channel message</param>
        /// <param name="channelData">Channel data</param>
        public static void RegisterChannelMessage(Type taskType, Guid taskGuid, string channelId, string channelMessage, string channelData = null)
        {
            // No registrator means the channel message is silently discarded.
            var registrator = GetReportRegistrator(taskType);
            registrator?.RegisterChannelMessage(new ReportChannelMessage(taskGuid, channelId, channelMessage, channelData));
        }

        /// <summary>
        /// Register message
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Problem exception</param>
        /// <param name="channelId">Channel identifier</param>
        public static void RegisterChannelMessage(Type taskType, Guid taskGuid, ProblemException exception, string channelId)
        {
            // Same "problem" tag and detail payload as the progress-message overload, but with no
            // text message or progress.
            RegisterChannelMessage(taskType, taskGuid, channelId, "problem", JsonConvert.SerializeObject(exception.CreateDetails(true)));
        }

        /// <summary>
        /// Register message
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Exception</param>
        /// <param name="channelId">Channel identifier</param>
        public static void RegisterChannelMessage(Type taskType, Guid taskGuid, Exception exception, string channelId)
        {
            // Serializes the full exception under the "exception" tag, matching the overload used
            // for progress messages.
            RegisterChannelMessage(taskType, taskGuid, channelId, "exception", JsonConvert.SerializeObject(exception));
        }

        /// <summary>
        /// Register success result
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="result">Success result</param>
        /// <param name="message">Message</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        /// <param name="channelMessage">Channel message</param>
        /// <param name="channelData">Channel data</param>
        public static void RegisterSuccessResult(Type taskType, Guid taskGuid, string result, string message = "Operation completed", bool actions = false,
            string channelId = null, string channelMessage = null, string channelData = null)
        {
            var registrator = GetReportRegistrator(taskType);
            // Success is dropped silently when no report registrator is set for the task type.
            registrator?.RegisterSuccessResult(new ReportSuccessResult(taskGuid, result, message, actions, channelId, channelMessage, channelData));
        }

        /// <summary>
        /// Register failure result
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="error">Error message</param>
        /// <param name="result">Error result</param>
        /// <param name="message">Message</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        /// <param name="channelMessage">Channel message</param>
        /// <param name="channelData">Channel data</param>
        public static void RegisterFailureResult(Type taskType, Guid taskGuid, string error, string result, string message = "Operation failure", bool actions = false,
            string channelId = null, string channelMessage = null, string channelData = null)
        {
            var registrator = GetReportRegistrator(taskType);
            // Failure is dropped silently when no report registrator is set for the task type.
            registrator?.RegisterFailureResult(new ReportFailureResult(taskGuid, error, result, message, actions, channelId, channelMessage, channelData));
        }

        /// <summary>
        /// Register failure result
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Problem exception</param>
        /// <param name="result">Error result</param>
        /// <param name="message">Message</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        public static void RegisterFailureResult(Type taskType, Guid taskGuid, ProblemException exception, string result, string message = "Operation failure", bool actions = false,
            string channelId = null)
        {
            // The error text gets an "Error: " prefix while the details go to the "problem"
            // channel, so the text and the structured data travel together.
            RegisterFailureResult(taskType, taskGuid, $"Error: {exception.GetMessage()}", result, message, actions,
                channelId, "problem", JsonConvert.SerializeObject(exception.CreateDetails(true)));
        }

        /// <summary>
        /// Register failure result
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="taskGuid">Task guid</param>
        /// <param name="exception">Exception</param>
        /// <param name="result">Error result</param>
        /// <param name="message">Message</param>
        /// <param name="actions">Are actions required</param>
        /// <param name="channelId">Channel identifier</param>
        public static void RegisterFailureResult(Type taskType, Guid taskGuid, Exception exception, string result, string message = "Operation failure", bool actions = false,
            string channelId = null)
        {
            // Same layout as the ProblemException overload but with the raw serialized exception
            // under "exception".
            RegisterFailureResult(taskType, taskGuid, $"Error: {exception.GetMessage()}", result, message, actions,
                channelId, "exception", JsonConvert.SerializeObject(exception));
        }

        /// <summary>
        /// Register plugin command
        /// </summary>
        /// <param name="taskType">Task type</param>
        /// <param name="commandId">Command identifier</param>
        /// <param name="data">Command data</param>
        public static void RegisterPluginCommand(Type taskType, string commandId, string data)
        {
            var registrator = GetCommanderRegistrator(taskType);
            // Without a commander registrator the command is discarded silently.
            registrator?.RegisterPluginCommand(commandId, data);
        }

        /// <summary>
        /// Get setting value
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>Setting value</returns>
        protected static object GetValue(string key)
        {
            // Store is static and shared by every task and thread, so each read and write takes
            // this lock.
            lock (Store)
            {
                if (Store.ContainsKey(key))
                {
                    return Store[key];
                }
            }

            // A missing key and a key stored with a null value both return null, so callers cannot
            // tell them apart.
            return null;
        }

        /// <summary>
        /// Set settings value
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        protected static void SetValue(string key, object value)
        {
            lock (Store)
            {
                // The indexer adds or overwrites, so a repeated Set replaces the earlier value
                // without an error.
                Store[key] = value;
            }
        }
    }
}
