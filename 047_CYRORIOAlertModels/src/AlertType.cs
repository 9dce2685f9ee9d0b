/*
 * Enumerates the alert kinds with fixed integer values, each tagged with a Description attribute
 * holding its display label. The labels are not unique, and None carries the generic label
 * "Alert".
 */
using System.ComponentModel;

namespace CYRORIO.Alert.Models
{
    public enum AlertType
    {
        [Description("Alert")]
        None = 0,
        [Description("CPU Usage")]
        HighCpuUsage = 1,
        [Description("Memory Usage")]
        HighMemoryUsage = 2,
        [Description("Disk Usage")]
        LowDiskSpace = 3,
        [Description("System Time")]
        WrongSystemTime = 4,
        [Description("S.M.A.R.T.")]
        SmartNotHealthy = 5,
        /// <summary>
        /// NoAntivirus and AntivirusActivity share one description, so a label read back from the
        /// attribute cannot tell these two values apart.
        /// </summary>
        [Description("Antivirus issues")]
        NoAntivirus = 6,
        [Description("Antivirus issues")]
        AntivirusActivity = 7,
        [Description("Windows update")]
        NotUpdated = 8,
        [Description("Connection Loss")]
        ConnectionLoss = 9,
        [Description("High Temperature")]
        HighTemperature = 10,
        [Description("Software changes")]
        SoftwareChanges = 11,
        [Description("Hardware changes")]
        HardwareChanges = 12,
        [Description("SNMP device")]
        SnmpDevice = 13,
        [Description("Service state")]
        ServiceState = 14,
    }
}
