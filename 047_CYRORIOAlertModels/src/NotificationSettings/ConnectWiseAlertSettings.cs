/*
 * Groups one ConnectWise settings object for each alert type, plus a body pattern string. Its
 * fourteen per-type properties cover the same fourteen AlertType values that AlertFactory maps to
 * concrete classes.
 */
using System.ComponentModel.DataAnnotations;
using CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts;

namespace CYRORIO.Alert.Models.NotificationSettings
{
    /// <summary>
    /// Every per-type property starts as a new instance, so [Required] fails on one only when a
    /// caller or deserializer sets it to null.
    /// </summary>
    public class ConnectWiseAlertSettings
    {
        [Required] public ConnectionLoss ConnectionLoss { get; set; } = new ConnectionLoss();
        [Required] public HardwareChanges HardwareChanges { get; set; } = new HardwareChanges();
        [Required] public HighCpuUsage HighCpuUsage { get; set; } = new HighCpuUsage();
        [Required] public HighMemoryUsage HighMemoryUsage { get; set; } = new HighMemoryUsage();
        [Required] public HighTemperature HighTemperature { get; set; } = new HighTemperature();
        [Required] public AntivirusActivity AntivirusActivity { get; set; } = new AntivirusActivity();
        [Required] public LowDiskSpace LowDiskSpace { get; set; } = new LowDiskSpace();
        [Required] public NoAntivirus NoAntivirus { get; set; } = new NoAntivirus();
        [Required] public NotUpdated NotUpdated { get; set; } = new NotUpdated();
        [Required] public ServiceState ServiceState { get; set; } = new ServiceState();
        [Required] public SmartNotHealthy SmartNotHealthy { get; set; } = new SmartNotHealthy();
        [Required] public SnmpDevice SnmpDevice { get; set; } = new SnmpDevice();
        [Required] public SoftwareChanges SoftwareChanges { get; set; } = new SoftwareChanges();
        [Required] public WrongSystemTime WrongSystemTime { get; set; } = new WrongSystemTime();
        /// <summary>
        /// BodyPattern has no default, so a freshly built object fails [Required] here until it is
        /// set. [Required] also rejects an empty or whitespace-only string.
        /// </summary>
        [Required] public string BodyPattern { get; set; }
    }
}
