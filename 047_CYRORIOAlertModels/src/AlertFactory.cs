/*
 * Turns alert JSON, or an already deserialized AlertBase, into the concrete alert class that its
 * Type string names. The string overload deserializes into AlertBase and passes the result to the
 * object overload. That overload parses Type into AlertType and calls AlertBase.CreateFromBase
 * with the matching alert class and its nested DetailData type. When Type does not parse, or names
 * no listed case, the caller gets the base object back unchanged.
 */
using System;
using CYRORIO.Alert.Models.Base;
using CYRORIO.Alert.Models.Data;
using Newtonsoft.Json;

namespace CYRORIO.Alert.Models
{
    public static class AlertFactory
    {
        /// <summary>
        /// Reads the JSON only as the base shape first, so that its Type can choose the concrete
        /// class in the overload below.
        /// </summary>
        public static AlertBase CreateAlert(string value)
        {
            return CreateAlert(JsonConvert.DeserializeObject<AlertBase>(value));
        }

        public static AlertBase CreateAlert(AlertBase alert)
        {
            // Enum.TryParse here is case-sensitive and also accepts numeric text. "HighCpuUsage"
            // parses and "highcpuusage" does not. "999" parses to an undefined value, which
            // reaches the default arm.
            if (!Enum.TryParse(alert.Type, out AlertType enumType))
            {
                // The same instance is returned here, not a new object.
                return alert;
            }

            // Each case pairs an alert class with its own DetailData type. A new AlertType value
            // falls to the default arm and stays untyped until a case is added here. ServiceState
            // maps to AlertServiceState, so case names need not match class names.
            return enumType switch
            {
                AlertType.HighCpuUsage => AlertBase.CreateFromBase<AlertHighCpuUsage,
                    AlertHighCpuUsage.DetailData>(alert),
                AlertType.HighMemoryUsage => AlertBase.CreateFromBase<AlertHighMemoryUsage,
                    AlertHighMemoryUsage.DetailData>(alert),
                AlertType.LowDiskSpace => AlertBase.CreateFromBase<AlertLowDiskSpace,
                    AlertLowDiskSpace.DetailData>(alert),
                AlertType.NoAntivirus => AlertBase.CreateFromBase<AlertNoAntivirus,
                    AlertNoAntivirus.DetailData>(alert),
                AlertType.AntivirusActivity => AlertBase.CreateFromBase<AlertAntivirusActivity,
                    AlertAntivirusActivity.DetailData>(alert),
                AlertType.NotUpdated => AlertBase.CreateFromBase<AlertNotUpdated, AlertNotUpdated.DetailData>(alert),
                AlertType.SmartNotHealthy => AlertBase.CreateFromBase<AlertSmartNotHealthy,
                    AlertSmartNotHealthy.DetailData>(alert),
                AlertType.WrongSystemTime => AlertBase.CreateFromBase<AlertWrongSystemTime,
                    AlertWrongSystemTime.DetailData>(alert),
                AlertType.ConnectionLoss => AlertBase.CreateFromBase<AlertConnectionLoss, AlertConnectionLoss.DetailData>(alert),
                AlertType.HighTemperature => AlertBase.CreateFromBase<AlertHighTemperature,
                    AlertHighTemperature.DetailData>(alert),
                AlertType.SoftwareChanges => AlertBase.CreateFromBase<AlertSoftwareChanges,
                    AlertSoftwareChanges.DetailData>(alert),
                AlertType.HardwareChanges => AlertBase.CreateFromBase<AlertHardwareChanges,
                    AlertHardwareChanges.DetailData>(alert),
                AlertType.SnmpDevice => AlertBase.CreateFromBase<AlertSnmpDevice, AlertSnmpDevice.DetailData>(alert),
                AlertType.ServiceState => AlertBase.CreateFromBase<AlertServiceState,
                    AlertServiceState.DetailData>(alert),
                _ => alert
            };
        }
    }
}
