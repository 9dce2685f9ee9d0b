/*
 * Base settings class with a single Enabled flag, marked required for data annotation validation.
 */
using System.ComponentModel.DataAnnotations;

namespace CYRORIO.Alert.Models.NotificationSettings;

public class TicketAlertSettingsBase
{
    [Required]
    public bool Enabled { get; set; }
}
