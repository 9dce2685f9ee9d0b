/*
 * Complete header alert profile as returned to callers. It holds identity, ownership scope, the
 * targets it applies to, notification and post-action settings from the CYRORIO alert models with
 * a flag summary of those actions, timestamps, storage metadata, and the Disabled and ReadOnly
 * switches.
 */
using CYRORIO.Alert.Models.NotificationSettings;
using System;
using SELLARIO.Settings.Models;
using SELLARIO.Settings.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SELLARIO.Settings.Models.Profiles
{
    public class HeaderAlertProfile
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Serialized as the member name, for example "Company", rather than as its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SettingsOwnership ProfileType { get; set; }

        public AlertNotificationApplyToData ApplyTo { get; set; }

        public CyrorioAlertNotification Notifications { get; set; }

        public CyrorioAlertPostAction PostActions { get; set; }

        public CyrorioAlertPostActionInfo PostActionsInfo { get; set; }

        public DateTime Created { get; set; }

        public DateTime LastModified { get; set; }

        public SettingsMetaDataBase SettingsMetaData { get; set; }

        public bool Disabled { get; set; }

        public bool ReadOnly { get; set; }
    }
}
