/*
 * Reads alert settings, post-action scripts and a last-modified time string from a command's
 * external context, deserializes them, and reports whether they should be applied by comparing
 * that time with SettingsAlerts.SettingsTime. GetSettings runs under one static lock shared by all
 * instances, so calls from different managers do not overlap. UpdateSettingsIfNeeds builds a
 * manager per call and passes any new values to SettingsAlerts.SetSettingsSimple.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using CYRORIO.Alert.Models.NotificationSettings;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugins.CommonDefines;

namespace CYRORIO.Root;
public class SettingsManager : Common
{
    public SettingsManager(Common parent) : base(parent)
    {
    }

    private static object _GetSettingsLocker = new object();

    public bool GetSettings(Command command, out CyrorioAlertNotification? settings,
        out CyrorioAlertPostActionScript postActions, out string? serverSettingsTimetime)
    {
        lock (_GetSettingsLocker)
        {
            try
            {
                string alertSettings = command.ExternalContext.GetSettingValue("AlertSettings");
                serverSettingsTimetime = command.ExternalContext.GetSettingValue("AlertSettingsLastModifiedUtcTime");
                string alertSettingsPostActionScripts = command.ExternalContext.GetSettingValue("AlertSettingsPostActionScripts");
                // Settings are only considered when the settings text is non-empty and a time
                // string exists; otherwise execution falls through to null outputs and false.
                if (!string.IsNullOrEmpty(alertSettings) && serverSettingsTimetime != null)
                {
                    settings = this.Deserialize<CyrorioAlertNotification>(alertSettings);
                    postActions = null;
                    if (!string.IsNullOrEmpty(alertSettingsPostActionScripts))
                    {
                        try
                        {
                            postActions = this.Deserialize<CyrorioAlertPostActionScript>(alertSettingsPostActionScripts);
                        }
                        catch (Exception e)
                        {
                            // A post-action script that fails to deserialize is logged and left
                            // null, without blocking the main settings.
                            Error("Can not deserialize Post Actions",e);
                        }
                    }
                    
                    // Equal times, ignoring case, mean nothing changed: false is returned, though
                    // settings and postActions stay filled.
                    if (serverSettingsTimetime.Equals(SettingsAlerts.SettingsTime, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }

                    Information($"[ALERT SETTINGS][WARNING][NEW]{NL}{NL} Current Time: {serverSettingsTimetime} {NL} New Settings Time: {NL} Settings: {alertSettings}{NL}{NL}", false);
                    return true;
                }
                
                Information("[ALERT SETTINGS] NULL", false);
            }
            catch (Exception e)
            {
                // Any failure, such as settings text that cannot be deserialized, is logged and
                // ends in null outputs and false.
                Error(e);
            }

            settings = null;
            postActions = null;
            serverSettingsTimetime = null;
            return false;
        }
    }


    public static bool UpdateSettingsIfNeeds(Common parent,Command command)
    {
        if (new SettingsManager(parent).GetSettings(command,
                out CyrorioAlertNotification settings, out CyrorioAlertPostActionScript postActions, out string newTime))
        {
            if (!SettingsAlerts.SetSettingsSimple(settings,postActions,newTime))
            {
                return false;
            }
        }
        // True covers both no change and a successful update; only a rejected update gives false.
        return true;
    }
    
  
    
}
