/*
 * Bundles notification recipients, the push setting, ConnectWise settings and optional script ids
 * for each OS.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CYRORIO.Alert.Models.NotificationSettings.ConnectWiseAlerts;

namespace CYRORIO.Alert.Models.NotificationSettings
{
    public class PostActionScript
    {
        [Required] public CyrorioNotificationRecipient Recipient { get; set; }
        [Required] public CyrorioPushNotificationRecipient PushRecipient { get; set; }
        /// <summary>
        /// Only PushNotification starts non-null, so the other three [Required] members fail
        /// validation until they are assigned.
        /// </summary>
        [Required] public PushNotification PushNotification { get; set; } = new();
        [Required] public ConnectWiseAlertSettingsBase ConnectWise { get; set; }
        /// <summary>
        /// The script ids carry no validation attribute and may stay null.
        /// </summary>
        public Guid? WindowsScriptGuid { get; set; }
        public Guid? MacOsScriptGuid { get; set; }
        public Guid? LinuxScriptGuid { get; set; }
    }
}
