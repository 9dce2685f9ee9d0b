/*
 * Computer target identified by Hid. Equality is an ordinal, case-sensitive comparison of Hid, so
 * two entries with null Hids are equal. A null argument compares false. GetIdValue returns Hid
 * unchanged, possibly null.
 */
using System;

namespace SELLARIO.Settings.Models.Profiles
{
    public class ProfileComputerBaseData : IEquatable<ProfileComputerBaseData>, IGetIdValue, ISupportDisabled
    {
        public string Hid { get; set; }

        public bool Disabled { get; set; }

        public bool Equals(ProfileComputerBaseData other)
        {
            if (other == null)
                return false;

            return Hid == other.Hid;
        }

        public string GetIdValue()
        {
            return Hid;
        }
    }
}
