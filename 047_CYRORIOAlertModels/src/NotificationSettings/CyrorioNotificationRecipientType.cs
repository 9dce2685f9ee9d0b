/*
 * Flags enum of notification recipient groups where each member is its own bit, so groups combine
 * with bitwise OR; for example, Provider | Users gives 0x5.
 */
using System;

namespace CYRORIO.Alert.Models.NotificationSettings
{
    [Flags]
    public enum CyrorioNotificationRecipientType
    {
        None = 0x0,
        Provider = 0x1,
        Administrators = 0x2,
        Users = 0x4,
        SpecifiedEmails = 0x8,
    }
}
