using System.ComponentModel.DataAnnotations;

namespace CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts
{
    /// <summary>
    /// Shared base for the ticketing integration alert switches. Each subclass adds nothing, so its
    /// type alone tells which alert the switch belongs to.
    /// </summary>
    public class ConnectWiseAlertSettingsBase
    {
        /// <summary>
        /// If true, the alert will be enabled. If false, the alert will be disabled.
        /// </summary>
        [Required]
        public bool Enabled { get; set; }
    }
}
