/*
 * Decides whether the alert settings delivered with an incoming command differ from the ones
 * currently held, with one call at a time. It reads the settings JSON and its server modification
 * time from the command's external context and deserializes the JSON. It then compares the time,
 * ignoring case, with SettingsAlerts.SettingsTime, and the raw JSON text with
 * SettingsAlerts.Settings re-serialized. It returns true only when new settings were found;
 * missing values and exceptions return false with both outputs null.
 */
using System;
using CYRORIO.Alert.Models.NotificationSettings;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Root;

namespace CYRORIO.Plugins.AlertCommon
{
    public class CyrorioAlertNotificationManager : Common
    {
        public CyrorioAlertNotificationManager(Common parent) : base(parent) { }

        /// <summary>
        /// Static, so the lock is shared across all instances and serializes every GetSettings call
        /// in the process.
        /// </summary>
        static readonly object _GetSettingsLocker = new();

        /// <summary>
        /// Special function. Reads current local settings and request server settings time.
        /// </summary>
        /// <param name="command">Incoming command.</param>
        /// <param name="settings">Settings that incoming command delivered.</param>
        /// <param name="serverSettingsTimetime">Time of current server settings.</param>
        /// <returns>FALSE - in case of error, or in case if local and server settings are exact same!</returns>
        public bool GetSettings(Command command, out CyrorioAlertNotification? settings, out string? serverSettingsTimetime)
        {
            lock (_GetSettingsLocker)
            {
                try
                {
                    Information("[ALERT SETTINGS] Read...");
                    string? IncomingSettings = command!.ExternalContext!.GetSettingValue("AlertSettings");
                    Information("[ALERT SETTINGS TIME] Read...");
                    serverSettingsTimetime = command.ExternalContext.GetSettingValue("AlertSettingsLastModifiedUtcTime");
                    Information($"[ALERT SETTINGS TIME] Value: [{serverSettingsTimetime}]");

                    // If either value is absent, control falls through to the null outputs and
                    // false.
                    if (IncomingSettings is not null &&
                        serverSettingsTimetime is not null)
                    {
                        Information($"[ALERT SETTINGS] Buffer: {IncomingSettings}");
                        settings = Deserialize<CyrorioAlertNotification>(IncomingSettings);
                        Information("[ALERT SETTINGS] Read...Done");
                        var JsonCurrentSettings = Serialize(SettingsAlerts.Settings);

                        // Plain string equality on JSON text, so identical settings serialized
                        // with different formatting or property order count as new.
                        if (serverSettingsTimetime.Equals(SettingsAlerts.SettingsTime, StringComparison.InvariantCultureIgnoreCase) &&
                            IncomingSettings == JsonCurrentSettings)
                        {
                            Information($"[ALERT SETTINGS][WARNING] Incoming settings == Current Settings");
                            // Unlike the failure path, settings and the time keep their read
                            // values here.
                            return false;
                        }
                        Information($"[ALERT SETTINGS][WARNING][NEW]" +
                            $"{NL}{NL}" +
                            $" Current Time: {serverSettingsTimetime} {NL}" +
                            $" New Settings Time: {NL}" +
                            $" Settings: {Serialize(settings)}{NL}{NL}");
                        return true;
                    }

                    Information($"[ALERT SETTINGS] NULL");
                }
                catch (Exception exc)
                {
                    // Read, deserialize and serialize failures are logged and swallowed, ending
                    // with null outputs and false.
                    Error(exc);
                };
                settings = null;
                serverSettingsTimetime = null;
                return false;
            }
        }
    }
}
