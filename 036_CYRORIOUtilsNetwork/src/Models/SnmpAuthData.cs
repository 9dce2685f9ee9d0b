/*
 * SNMP v1/v2 credentials that hold a community string, defaulting to "public" and to version V2.
 * They are ordered by an unmasked description of that community.
 */
namespace CYRORIO.Utils.Network.Models
{
    public class SnmpAuthData : SnmpAuthDataCommon<SnmpAuthData>
    {
        public string Community { get; set; } = "public";

        public SnmpAuthData()
        {
            Version = Lextm.SharpSnmpLib.VersionCode.V2;
        }

        public override int CompareTo(SnmpAuthData other)
        {
            return Describe(Community).CompareTo(other?.Describe(other.Community));
        }

        public override string ToString()
        {
            // A non-empty community prints as "***", while null or empty prints as it is, so the
            // community value itself never appears in the text.
            return Describe(string.IsNullOrEmpty(Community) ? Community : "***");
        }

        private string Describe(string community)
        {
            return base.ToString() + " Community=" + community;
        }
    }
}
