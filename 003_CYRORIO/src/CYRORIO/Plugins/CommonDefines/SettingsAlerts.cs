/*
 * Holds the process-wide alert configuration and post-action scripts. It loads them from JSON
 * files when the class is first touched, and its filter methods let other code drop excluded
 * hardware, software, services and disks. The static constructor reads the settings, time and
 * post-action files whose paths come from CommonPaths, which also triggers creation of the agent
 * folders. Outcomes build up in ErrorMessage and ErrorExists, which GetInitResults and
 * SetNewAlerts return. SetNewAlerts replaces the values in memory and writes them to disk, while
 * SetSettingsSimple only replaces them in memory.
 */
using System.Text.Encodings.Web;
using System.Text.Json;

using static CYRORIO.Alert.Models.Data.AlertServiceState.DetailData;
using CYRORIO.Alert.Models.NotificationSettings;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Alert.Models.NotificationSettings.Alerts;
// ReSharper disable UnusedMember.Global

namespace CYRORIO.Plugins.CommonDefines;

[Serializable]
public static class SettingsAlerts
{
    /// <summary>
    /// Backing fields for the two properties below. Those properties create an empty default on
    /// first read and ignore null assignments, so neither property ever returns null.
    /// </summary>
    private static CyrorioAlertNotification? _Settings;
    private static CyrorioAlertPostActionScript? _PostActionScripts;
    public static CyrorioAlertNotification Settings
    {
        get
        { 
            if(_Settings == null)
                _Settings = new CyrorioAlertNotification();
            return _Settings; 
        
        }
        set
        {
            if(value != null)
                _Settings = value;
        }
    }

    public static CyrorioAlertPostActionScript PostActions
    {
        get
        {
            if(_PostActionScripts == null)
                _PostActionScripts = new CyrorioAlertPostActionScript();
            return _PostActionScripts;
        }
        set
        {
            if(value != null)
                _PostActionScripts = value;
        }
    }

    /// <summary>
    /// Null until it is loaded from the time file or assigned by SetSettingsSimple or SetNewAlerts.
    /// </summary>
    public static string SettingsTime { get; set; } = null!;
    /// <summary>
    /// Log-style text from the last load or save; some steps append to it and others overwrite it.
    /// </summary>
    public static string ErrorMessage { get; private set; } = string.Empty;
    public static bool ErrorExists { get; private set; } = false;

    /// <summary>
    /// Writes indented camelCase JSON and leaves characters such as non-ASCII letters unescaped.
    /// </summary>
    public static JsonSerializerOptions JsonSerializerOptions { get; private set; } = new()
    {
        WriteIndented = true, 
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase, 
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    private static object _SerializeLocker = new();

    /// <summary>
    /// Case-insensitive property matching lets the camelCase files written with the options above
    /// bind back to the model properties.
    /// </summary>
    public static JsonSerializerOptions JsonDeserializerOptions { get; private set; } = new()
    {
        PropertyNameCaseInsensitive = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    private static object _DeserializeLocker;

    static SettingsAlerts()
    {
         // Must be assigned before the Deserialize calls below, because locking on a null
         // reference throws.
         _DeserializeLocker = new object();

        try
        {
            if( File.Exists( CommonPaths.AlertSettingsFile ) )
            {
                // A file holding the JSON literal null deserializes to null, which the Settings
                // setter ignores, so the empty default remains.
                Settings = Deserialize<CyrorioAlertNotification>(File.ReadAllText( CommonPaths.AlertSettingsFile ));
                ErrorMessage = "[ALERT SETTINGS][LOADING] Success ";
            }

            if( File.Exists( CommonPaths.AlertSettingsTimeFile ) )
            {
                SettingsTime = File.ReadAllText( CommonPaths.AlertSettingsTimeFile );
                ErrorMessage += "[ALERT SETTINGS TIME][LOADING] Success ";
            }

            if( File.Exists( CommonPaths.AlertPostActionsFile ) )
            {
                PostActions = Deserialize<CyrorioAlertPostActionScript>(File.ReadAllText( CommonPaths.AlertPostActionsFile ));
                ErrorMessage = "[ALERT SETTINGS POSTACTIONS][LOADING] Success ";
            }
        }
        catch( Exception ex )
        {
            // Any read or parse failure skips the remaining loads; values already loaded are kept.
            ErrorExists = true;
            ErrorMessage += "[ALERT SETTINGS][LOADING][ERROR] " + ex.Message;
        }
    }

    /// <summary>
    /// Returns the flag and message left by the most recent load or save.
    /// </summary>
    public static (bool isError, string errorMessage) GetInitResults(CyrorioAlertNotification settings)
    {
        return (ErrorExists, ErrorMessage);
    }

    /// <summary>
    /// Replaces settings, post actions and time in memory without touching the files or the error
    /// state. It returns false and changes nothing when settings is null or time is null or empty.
    /// A null postActions keeps the current scripts because the setter ignores null.
    /// </summary>
    public static bool SetSettingsSimple(CyrorioAlertNotification? settings,  CyrorioAlertPostActionScript? postActions, string? time)
    {
        if(settings == null || string.IsNullOrEmpty(time))
            return false;

        Settings = settings;
        PostActions = postActions;
        SettingsTime = time;
        return true;
    }

    /// <summary>
    /// Validates, then replaces the in-memory values before writing, so a failed write leaves
    /// memory updated while the files keep their old content. Validation errors are appended to the
    /// previous message, but a successful settings write starts the message afresh.
    /// </summary>
    public static (bool isError, string errorMessage) SetNewAlerts(CyrorioAlertNotification? settings, CyrorioAlertPostActionScript? postActions, string? time)
    {
        ErrorExists = false;
        if(settings == null)
        {
            ErrorExists = true;
            ErrorMessage += "[ALERT SETTINGS][SAVING][ERROR] settings is NULL.  Settings is not changed!";
            return (ErrorExists, ErrorMessage);
        }

        if(string.IsNullOrEmpty(time))
        {
            ErrorExists = true;
            ErrorMessage += "[ALERT SETTINGS][SAVING][ERROR] time is NULL or EMPTY.  Settings is not changed!";
            return (ErrorExists, ErrorMessage);
        }

        Settings = settings;
        PostActions = postActions;
        SettingsTime = time;
        try
        {
            var settingsJson = Serialize(Settings);
            // Files are written in the order settings, time, post actions. An exception stops at
            // that step, so the files written before it are already updated.
            File.WriteAllText( CommonPaths.AlertSettingsFile, settingsJson );
            ErrorMessage = "[ALERT SETTINGS][SAVING] Success ";
            File.WriteAllText( CommonPaths.AlertSettingsTimeFile, time );
            ErrorMessage += "[ALERT SETTINGS TIME][SAVING] Success ";

            // The PostActions getter never returns null, so this file is written on every save;
            // when null was passed, it holds the previous scripts.
            if(PostActions != null)
            {
                var psJson = Serialize(PostActions);
                File.WriteAllText(CommonPaths.AlertPostActionsFile, psJson);
                ErrorMessage += "[ALERT SETTINGS POSTACTIONS][SAVING] Success ";
            }
        }
        catch( Exception ex )
        {
            ErrorExists = true;
            ErrorMessage += "[ALERT SETTINGS][SAVING][ERROR] " + ex.Message;
        }

        return (ErrorExists, ErrorMessage);
    }

    /// <summary>
    /// Keeps a device only when none of its name, class, device ID or manufacturer contains an
    /// exclusion string, ignoring case. skip stays true while nothing has matched, and a null field
    /// never matches. For example, with ExcludedNames ["usb"], "USB Hub" is dropped.
    /// </summary>
    public static List<PnpDeviceInfo> Filter(PnpDeviceInfo[] input)
    {
        var result = new List<PnpDeviceInfo>();

        foreach( var item in input )
        {
            var skip = true;

            foreach( var excl in Settings.HardwareChanges.ExcludedNames )
                if( item.Name?.Contains( excl, StringComparison.InvariantCultureIgnoreCase ) == true )
                {
                    skip = false;
                    break;
                }

            if( skip )
                foreach( var excl in Settings.HardwareChanges.ExcludedPNPClasses )
                    if( item.PNPClass?.Contains( excl, StringComparison.InvariantCultureIgnoreCase ) == true )
                    {
                        skip = false;
                        break;
                    }

            if( skip )
                foreach( var excl in Settings.HardwareChanges.ExcludedPNPDeviceIDs )
                    if( item.PNPDeviceID?.Contains( excl, StringComparison.InvariantCultureIgnoreCase ) == true )
                    {
                        skip = false;
                        break;
                    }

            if( skip )
                foreach( var excl in Settings.HardwareChanges.ExcludedManufacturer )
                    if( item.Manufacturer?.Contains( excl, StringComparison.InvariantCultureIgnoreCase ) == true )
                    {
                        skip = false;
                        break;
                    }

            if( skip )
                result.Add( item );
        }

        return result;
    }

    /// <summary>
    /// Same substring exclusion test, checking the name only.
    /// </summary>
    public static List<SoftwareInfo> FilterByName(SoftwareInfo[] input)
    {
        var result = new List<SoftwareInfo>();
        foreach( var item in input )
        {
            var skip = true;

            foreach( var excl in Settings.SoftwareChanges.ExcludedNames )
                if( item.Name?.Contains( excl, StringComparison.InvariantCultureIgnoreCase ) == true )
                {
                    skip = false;
                    break;
                }

            if( skip )
                result.Add( item );
        }

        return result;
    }

    /// <summary>
    /// Drops software whose name or vendor contains any exclusion string, ignoring case; the vendor
    /// is checked only when the name did not match.
    /// </summary>
    public static List<SoftwareInfo> Filter(SoftwareInfo[] input)
    {
        var result = new List<SoftwareInfo>();

        foreach( var item in input )
        {
            var skip = true;

            foreach( var excl in Settings.SoftwareChanges.ExcludedNames )
                if( item.Name?.Contains( excl, StringComparison.InvariantCultureIgnoreCase ) == true )
                {
                    skip = false;
                    break;
                }

            if( skip )
                foreach( var excl in Settings.SoftwareChanges.ExcludedVendor )
                    if( item.Vendor?.Contains( excl, StringComparison.InvariantCultureIgnoreCase ) == true )
                    {
                        skip = false;
                        break;
                    }

            if( skip )
                result.Add( item );
        }

        return result;
    }

    /// <summary>
    /// Works the opposite way from the filters above: it keeps only services listed in
    /// IncludeServices with Stop set, matched by exact name or display name, ignoring case. When
    /// ServiceState or IncludeServices is null, Any yields null and nothing is kept.
    /// </summary>
    public static List<ServiceStateInfo> Filter(ServiceStateInfo[] input)
    {
        var ss = Settings?.ServiceState;
        var result = new List<ServiceStateInfo>();

        foreach( var inputItem in input )
        {
            var byName = ss?.IncludeServices?.Any( incl =>
                incl.ServiceName.ToLowerInvariant().Equals( inputItem.Name.ToLowerInvariant() ) &&
                incl.Stop );
            var byFullName = ss?.IncludeServices?.Any( incl =>
                incl.ServiceDisplayName.ToLowerInvariant().Equals( inputItem.FullName.ToLowerInvariant() ) &&
                incl.Stop );
            if( byName == true || byFullName == true )
                result.Add( inputItem );
        }

        return result;
    }

    /// <summary>
    /// Returns false only when removable disks are excluded and a Removable drive has this name. It
    /// returns true in every other case, including an empty name or missing settings. Backslashes
    /// are trimmed from both ends of both names, so "E:\" matches "E:". The drives are enumerated
    /// again on every call.
    /// </summary>
    public static bool FilterRemovableDisk(string letterName)
    {
        bool result = true;

        if(string.IsNullOrEmpty(letterName))
            return result;

        if(Settings.LowDiskSpace == null)
            return result;

        if(Settings.LowDiskSpace.ExcludeRemovableDisks)
        {
            foreach( var itemDrive in System.IO.DriveInfo.GetDrives() )
            {
                if(itemDrive.Name.Trim('\\').Equals(letterName.Trim('\\'), StringComparison.InvariantCultureIgnoreCase) && 
                   itemDrive.DriveType == System.IO.DriveType.Removable)
                {
                    result = false;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns false only when boot volumes are excluded and the name, with backslashes trimmed,
    /// equals the root of the system folder. A null root never matches, so the volume is kept.
    /// </summary>
    public static bool FilterBootVolume(string letterName)
    {
        bool result = true;

        if(string.IsNullOrEmpty(letterName))
            return result;

        if(Settings.LowDiskSpace == null)
            return result;

        var systemDrive = 
            System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)); // C:\

        if(Settings.LowDiskSpace.ExcludeBootVolume)
        {
            if(letterName.Trim('\\').Equals(systemDrive?.Trim('\\'), StringComparison.InvariantCultureIgnoreCase))
            {
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Unlike the string overload, this is a substring test. It returns false when the label of any
    /// drive letter contains any excluded template, ignoring case. The break leaves only the inner
    /// loop, but result can never go back to true.
    /// </summary>
    public static bool FilterVolumeLabel(HddInfo input)
    {
        var result = true;

        foreach( var template in Settings.LowDiskSpace.ExcludedVolumeLabels )
            foreach( var letter in input.DriveLetters )
                if( letter.VolumeLabel?.Contains( template, StringComparison.InvariantCultureIgnoreCase ) == true )
                {
                    result = false;
                    break;
                }

        return result;
    }

    /// <summary>
    /// Exact comparison against the excluded mount points, ignoring case; an empty name is kept.
    /// </summary>
    public static bool FilterMountPoint(string mountPoint)
    {
        bool result = true;

        if(string.IsNullOrEmpty(mountPoint))
            return result;

        foreach(var excludedPoint in Settings.LowDiskSpace.ExcludedMountPoints)
            if(mountPoint.Equals(excludedPoint, StringComparison.InvariantCultureIgnoreCase))
            {
                result = false;
                break;
            }

        return result;
    }

    /// <summary>
    /// Exact match, not substring. HddExtensions applies it to both the volume label and the letter
    /// name. Missing settings or a missing list keep the volume.
    /// </summary>
    public static bool FilterVolumeLabel(string volumeName)
    {
        bool result = true;

        if(string.IsNullOrEmpty(volumeName))
            return result;

        if(Settings.LowDiskSpace == null || Settings.LowDiskSpace.ExcludedVolumeLabels == null)
            return result;

        foreach( var excluded in Settings.LowDiskSpace.ExcludedVolumeLabels )
            if( volumeName.Equals(excluded, StringComparison.InvariantCultureIgnoreCase) )
            {
                result = false;
                break;
            }

        return result;
    }

    /// <summary>
    /// Serialize and Deserialize use separate locks. A serialize call and a deserialize call can
    /// run at the same time, while calls of the same kind wait for each other.
    /// </summary>
    public static string Serialize(object obj)
    {
        lock(_SerializeLocker)
        {
            return JsonSerializer.Serialize(obj, JsonSerializerOptions);
        }
    }

    /// <summary>
    /// Returns default, which is null for reference types, when the text is the JSON literal null.
    /// Malformed JSON throws to the caller.
    /// </summary>
    public static T? Deserialize<T>(string json)
    {
        lock(_DeserializeLocker)
        {
            return JsonSerializer.Deserialize<T>(json, JsonDeserializerOptions);
        }
    }
}
