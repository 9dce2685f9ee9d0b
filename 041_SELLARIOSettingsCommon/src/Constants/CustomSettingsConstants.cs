/*
 * Fixed identifiers, names and metadata keys for custom settings, plus static helpers that build
 * profile-related ids and names by plain string concatenation. The helpers do no checks, so a null
 * argument concatenates as empty and yields only the fixed part.
 */
using System;

namespace SELLARIO.Settings.Common.Constants
{
    public class CustomSettingsConstants
    {
        public const string ProfileSettingsType = "profile";

        public const string GlobalSettingsId = "global";

        public const string CompanSettingsIdPrefix = "company";

        public const string ProfileNameMetadataKey = "profile-name";

        public const string ProfileAllComputersMetadataKey = "profile-all-computers";

        public const string ProfileOsTypeMetadataKey = "profile-ostype";

        public const string ProfilePlatformTypeMetadataKey = "profile-platformtype";

        public const string ProfileSubadminIdMetadataKey = "profile-subadmin-id";

        public const string ComputerSettingsName = "computer";

        public const string CustomSettingsName = "custom";

        public const string CompanySettingsName = "company";

        public const string GlobalSettingsName = "global";

        /// <summary>
        /// Example: "profile" gives "profile_profiles".
        /// </summary>
        public static string GetProfilesSettingsId(string settingsType)
        {
            return settingsType + "_profiles";
        }

        /// <summary>
        /// Formats the Guid in its default lowercase hyphenated form, then reuses the string
        /// overload so both overloads produce the same name.
        /// </summary>
        public static string GetProfilesSettingsName(Guid profileId)
        {
            return GetProfilesSettingsName(profileId.ToString());
        }

        public static string GetProfilesSettingsName(string profileId)
        {
            return profileId + ".profile";
        }

        /// <summary>
        /// Example: "profile" gives "all_profile".
        /// </summary>
        public static string GetAllProfileLinkId(string settingsType)
        {
            return "all_" + settingsType;
        }
    }
}
