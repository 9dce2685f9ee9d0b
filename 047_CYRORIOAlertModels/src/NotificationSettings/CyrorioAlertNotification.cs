/*
 * Holds per-alert notification settings with email and push recipients, and validates the email
 * side of them. Each alert kind is a property whose type derives from
 * CyrorioAlertNotificationBase. GetNotifications finds those properties by reflection. Validate
 * uses that list only to decide whether an empty recipient list matters, which is when some alert
 * is enabled. It then checks each recipient address on its own, so one bad entry yields its own
 * result without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CYRORIO.Alert.Models.NotificationSettings.Alerts;

namespace CYRORIO.Alert.Models.NotificationSettings
{
    public class CyrorioAlertNotification : IValidatableObject
    {
        /// <summary>
        /// Obsolete only makes code that uses these properties get a compiler warning. Required
        /// still applies, so a null value fails annotation validation.
        /// </summary>
        [Required]
        [Obsolete("for agent >= 2.2")]
        public CyrorioNotificationRecipient Recipient { get; set; }

        [Required]
        [Obsolete("for agent >= 2.2")]
        public CyrorioPushNotificationRecipient PushRecipient { get; set; }

        [Required]
        [Obsolete("for agent >= 2.2")]
        public PushNotification PushNotification { get; set; } = new PushNotification();

        /// <summary>
        /// Every alert-kind property derives from CyrorioAlertNotificationBase and so is picked up by
        /// GetNotifications; a new alert kind added here is included automatically.
        /// </summary>
        [Required]
        public HighCpuUsageNotification HighCpuUsage { get; set; } = new HighCpuUsageNotification();

        [Required]
        public HighMemoryUsageNotification HighMemoryUsage { get; set; } = new HighMemoryUsageNotification();

        [Required]
        public NoAntivirusNotification NoAntivirus { get; set; } = new NoAntivirusNotification();

        [Required]
        public LowDiskSpaceNotification LowDiskSpace { get; set; } = new LowDiskSpaceNotification();

        [Required]
        public NotUpdatedNotification NotUpdated { get; set; } = new NotUpdatedNotification();

        [Required]
        public WrongSystemTimeNotification WrongSystemTime { get; set; } = new WrongSystemTimeNotification();

        [Required]
        public SmartNotHealthyNotification SmartNotHealthy { get; set; } = new SmartNotHealthyNotification();

        [Required]
        public ConnectionLossNotification ConnectionLoss { get; set; } = new ConnectionLossNotification();

        [Required]
        public HighTemperatureNotification HighTemperature { get; set; } = new HighTemperatureNotification();

        [Required]
        public SoftwareChangesNotification SoftwareChanges { get; set; } = new SoftwareChangesNotification();

        [Required]
        public HardwareChangesNotification HardwareChanges { get; set; } = new HardwareChangesNotification();

        [Required]
        public SnmpDeviceNotification SnmpDevice { get; set; } = new SnmpDeviceNotification();

        [Required]
        public ServiceStateNotification ServiceState { get; set; } = new ServiceStateNotification();

        public CyrorioAlertNotification()
        {
        }

        /// <summary>
        /// Only the email recipient is set, with type None, and PushRecipient stays null. Because
        /// the type is None, Validate never reports an empty list for this recipient.
        /// </summary>
        public CyrorioAlertNotification(
            IList<string> emails
        )
        {
            Recipient = new CyrorioNotificationRecipient(CyrorioNotificationRecipientType.None, emails);
        }

        public CyrorioAlertNotification(
            IList<string> emails,
            IList<string> pushResipients
        )
        {
            Recipient = new CyrorioNotificationRecipient(CyrorioNotificationRecipientType.None, emails);
            // Push recipients get the Administrators type while email recipients get None, so the
            // two lists start with different recipient types.
            PushRecipient = new CyrorioPushNotificationRecipient(CyrorioNotificationRecipientType.Administrators,
                pushResipients);
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // The empty-list error needs all three conditions: type SpecifiedEmails, no emails
            // (null or empty), and at least one enabled alert. A null Recipient skips both checks
            // through the null-conditional access.
            if (Recipient?.Type == CyrorioNotificationRecipientType.SpecifiedEmails
                && (Recipient.Emails == null || !Recipient.Emails.Any())
                && GetNotifications().Any(z => z.Enabled))
            {
                // The localized RECIPIENT text is passed as the member name, so the error is tied
                // to that text rather than to a property name.
                yield return new ValidationResult(LocalizedMessages.Default.RECIPIENT_LIST_IS_EMPTY, new[]
                {
                    LocalizedMessages.Default.RECIPIENT,
                });
            }

            if (Recipient?.Emails != null)
            {
                foreach (var email in Recipient.Emails)
                {
                    var address = email.Trim();
                    // A blank entry such as "  " yields one result here. The MailAddress call
                    // below then throws, but the catch sets result to the same empty string, so no
                    // second result is yielded for it.
                    if (string.IsNullOrEmpty(address))
                    {
                        yield return new ValidationResult(LocalizedMessages.Default.EMAIL_VALUE_FORMAT +
                                                          address +
                                                          LocalizedMessages.Default.EMPTY_WHITESPACE_AREA);
                    }

                    string result = string.Empty;
                    try
                    {
                        var emailAddress = new MailAddress(address).Address;
                        if (emailAddress != address)
                        {
                            result = address;
                        }
                    }
                    catch
                    {
                        result = address;
                    }

                    if (!string.IsNullOrEmpty(result))
                    {
                        yield return new ValidationResult(LocalizedMessages.Default.EMAIL_VALUE_FORMAT +
                                                          address +
                                                          LocalizedMessages.Default.EMPTY_WHITESPACE_AREA);
                    }
                }
            }
        }

        /// <summary>
        /// Reflects over the public properties whose type derives from CyrorioAlertNotificationBase; a
        /// property set to null yields a null entry, which callers such as Validate do not guard
        /// against.
        /// </summary>
        public IEnumerable<CyrorioAlertNotificationBase> GetNotifications()
        {
            // IsSubclassOf leaves out a property typed exactly as CyrorioAlertNotificationBase.
            // The query runs lazily and reads the property values again each time it is
            // enumerated.
            return GetType().GetProperties()
                .Where(z => z.PropertyType.IsSubclassOf(typeof(CyrorioAlertNotificationBase)))
                .Select(z => (CyrorioAlertNotificationBase)z.GetValue(this));
        }
    }
}
