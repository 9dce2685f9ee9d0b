/*
 * Create request for a header alert profile, with the DataAnnotations Required checks on every
 * member. PostActions starts as a new instance, so a payload that omits it still passes Required;
 * an explicit null does not.
 */
using System.ComponentModel.DataAnnotations;
using CYRORIO.Alert.Models.NotificationSettings;

namespace SELLARIO.Settings.Models.Profiles
{
    public class RegisterHeaderAlertProfile
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public AlertNotificationApplyToData ApplyTo { get; set; }

        [Required]
        public CyrorioAlertNotification Notifications { get; set; }

        [Required]
        public CyrorioAlertPostAction PostActions { get; set; } = new CyrorioAlertPostAction();
    }
}
