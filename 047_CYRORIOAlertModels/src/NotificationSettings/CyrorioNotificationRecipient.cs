/*
 * Holds the recipient type and email list that CyrorioAlertNotification.Validate checks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace CYRORIO.Alert.Models.NotificationSettings
{
    public class CyrorioNotificationRecipient
    {
        public CyrorioNotificationRecipientType Type { get; set; }
        public IList<string> Emails { get; set; }

        public CyrorioNotificationRecipient()
        {
        }
        
        public CyrorioNotificationRecipient(
            CyrorioNotificationRecipientType type,
            IList<string> emails
        )
        {
            Type = type;
            Emails = emails;
        }
        
        public CyrorioNotificationRecipient Clone()
        {
            // The clone gets the same list reference, not a copy, so adding or removing an email
            // through either object changes both.
            return new CyrorioNotificationRecipient(Type, Emails);
        }
    }
}
