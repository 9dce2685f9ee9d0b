/*
 * Declares the contract for a plugin task service: load plugins, then start, pause, continue or
 * stop them, invoke commands, and raise events for state changes, messages and task start and
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.Plugin.Manager.Enums;
using CYRORIO.Plugin.Manager.EventArgs;
using CYRORIO.Plugin.Manager.Models;

namespace CYRORIO.Plugin.Manager.Services
{
    public interface IPluginTaskService
    {
        PluginTaskServiceState State { get; }

        event EventHandler<PluginTaskServiceStateChangedArgs> StateChanged;

        event EventHandler<ReportMessageEventArgs> ReportMessage;

        event EventHandler<PluginCommandEventArgs> PluginCommand;

        event EventHandler<PluginTaskStartedEventArgs> TaskStarted;

        event EventHandler<PluginTaskCompletedEventArgs> TaskCompleted;

        /// <summary>
        /// Only the first three arguments are required: scheduleTaskSettings defaults to null and
        /// cancellationToken to an empty token.
        /// </summary>
        void LoadPlugins(
            string sellarioStageKey,
            string pluginDirectory,
            string filterName,
            IDictionary<string, ScheduleTaskSettings> scheduleTaskSettings = null,
            CancellationToken cancellationToken = default);

        string GetSettingValue(string key);
        void SetSettingValue(string key, string value);

        /// <summary>
        /// pauseTime is nullable and defaults to null, so a plain start passes no pause.
        /// </summary>
        Task StartAsync(TimeSpan? pauseTime = default);

        Task StopAsync();

        /// <summary>
        /// Unlike StartAsync, this requires an explicit duration.
        /// </summary>
        Task PauseAsync(TimeSpan time);

        Task ContinueAsync();

        Task<InvokeCommandResult> InvokeCommandAsync(InvokeCommandData data);

        /// <summary>
        /// storageGuid is nullable, so a result can be reported without a storage id.
        /// </summary>
        void ReportDataWritten(Guid taskGuid, Guid resultGuid, DateTime resultTime, Guid? storageGuid, string data);

        void Force(string pluginName);
        void ForceAll();
    }
}
