/*
 * Company target identified by CompanyGuid. Equality and GetIdValue both rest on that Guid and
 * ignore Disabled. A null argument compares false, and the id text uses Guid's default hyphenated
 * format.
 */
using System;

namespace SELLARIO.Settings.Models.Profiles
{
    public class ProfileCompanyBaseData : IEquatable<ProfileCompanyBaseData>, IGetIdValue, ISupportDisabled
    {

        public Guid CompanyGuid { get; set; }

        public bool Disabled { get; set; }

        public bool Equals(ProfileCompanyBaseData other)
        {
            return CompanyGuid.Equals(other?.CompanyGuid);
        }

        public string GetIdValue()
        {
            return CompanyGuid.ToString();
        }
    }
}
