/*
 * Profile metadata contract implemented by ProfileData. Name and AllComputers are satisfied by the
 * members ProfileData inherits from ProfileBaseData.
 */
using System;
using SELLARIO.Settings.Models.Enums;

namespace SELLARIO.Settings.Models.Profiles
{
    public interface IProfileMetaData
    {
        Guid ProfileId { get; set; }

        string Name { get; set; }

        Guid? SubadminId { get; set; }

        DateTime LastModifiedUtc { get; set; }

        string CreatedBy { get; set; }

        bool AllComputers { get; set; }

        OsType OsType { get; set; }

        OsPlatformType PlatformType { get; set; }
    }
}
