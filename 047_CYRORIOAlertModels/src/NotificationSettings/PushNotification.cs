/*
 * Holds a single push-notification switch, and Clone copies it into a new instance.
 */
namespace CYRORIO.Alert.Models.NotificationSettings
{
    public class PushNotification
    {
        public bool Enabled { get; set; }
        public PushNotification Clone()
        {
            return new PushNotification
            {
                Enabled = Enabled,
            };
        }
    }
}
