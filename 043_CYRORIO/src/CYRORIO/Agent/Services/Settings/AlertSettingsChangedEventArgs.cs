/*
 * Carries changed alert settings as a string, the post-action value and an optional UTC
 * modification time to handlers of a settings-changed event.
 */
using CYRORIO.Alert.Models.NotificationSettings;
using System;

namespace CYRORIO.Agent.Services.Settings
{
    public class AlertSettingsChangedEventArgs : EventArgs
    {
        public AlertSettingsChangedEventArgs(string alertSettings, CyrorioAlertPostAction postActions, DateTime? lastModifiedUtcTime)
        {
            AlertSettings = alertSettings;
            LastModifiedUtcTime = lastModifiedUtcTime;
            PostActions = postActions;
        }

        public DateTime? LastModifiedUtcTime { get; set; }
        /// <summary>
        /// Only this value is fixed after construction; handlers can reassign the time and post
        /// actions.
        /// </summary>
        public string AlertSettings { get; private set; }
        public CyrorioAlertPostAction PostActions { get; set; }
    }
}
