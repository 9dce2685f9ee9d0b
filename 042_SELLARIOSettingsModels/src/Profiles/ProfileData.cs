/*
 * Stored profile returned to callers. It uses the named company and computer entries and adds the
 * IProfileMetaData fields: id, optional subadmin id, last modification time in UTC, creator and OS
 * targeting. The two enums are written as names.
 */
using SELLARIO.Settings.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace SELLARIO.Settings.Models.Profiles
{
    public class ProfileData : ProfileBaseData<ProfileCompany, ProfileComputer>, IProfileMetaData
    {
        public Guid ProfileId { get; set; }

        public Guid? SubadminId { get; set; }

        public DateTime LastModifiedUtc { get; set; }

        public string CreatedBy { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public OsType OsType { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public OsPlatformType PlatformType { get; set; }
    }
}
