/*
 * Update request for a header alert profile, with the same members and checks as the create
 * request. PostActions defaults to a new instance, so omitting it passes Required but sending null
 * does not.
 */
using CYRORIO.Alert.Models.NotificationSettings;
using System.ComponentModel.DataAnnotations;

namespace SELLARIO.Settings.Models.Profiles
{
    public class UpdateHeaderAlertProfile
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
