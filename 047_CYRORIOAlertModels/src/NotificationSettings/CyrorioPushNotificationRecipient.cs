/*
 * Holds the push recipient type and user list, in the same shape as CyrorioNotificationRecipient.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace CYRORIO.Alert.Models.NotificationSettings
{
    public class CyrorioPushNotificationRecipient
    {
        public CyrorioNotificationRecipientType Type { get; set; }
        public IList<string> Users { get; set; }

        public CyrorioPushNotificationRecipient()
        {
        }

        public CyrorioPushNotificationRecipient(CyrorioNotificationRecipientType type, IList<string> users)
        {
            Type = type;
            Users = users;
        }

        public CyrorioPushNotificationRecipient Clone()
        {
            // Users is passed by reference, so the clone and the original share one list and see
            // each other's changes.
            return new CyrorioPushNotificationRecipient(Type, Users);
        }
    }
}
