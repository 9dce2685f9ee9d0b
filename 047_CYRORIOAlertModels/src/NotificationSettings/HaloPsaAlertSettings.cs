/*
 * Settings that hold one body pattern string, marked required for data annotation validation.
 */
using System.ComponentModel.DataAnnotations;

namespace CYRORIO.Alert.Models.NotificationSettings;

public class HaloPsaAlertSettings
{
    [Required]
    public string BodyPattern { get; set; }
}
