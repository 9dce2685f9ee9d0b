/*
 * SNMPv3 credentials: a security level, authentication and privacy methods with their passphrases,
 * and a security name. All of these use snake_case JSON names, and the enums are written as names.
 * The constructor fixes Version to V3, and ToString hides both passphrases.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CYRORIO.Utils.Network.Enums;
namespace CYRORIO.Utils.Network.Models
{
    public class SnmpV3AuthData : SnmpAuthDataCommon<SnmpV3AuthData>
    {
        public SnmpV3AuthData()
        {
            Version = Lextm.SharpSnmpLib.VersionCode.V3;
        }

        [JsonProperty("security_level")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SnmpV3SecurityLevel SecurityLevel { get; set; }

        [JsonProperty("auth_method")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SnmpV3AuthMethod AuthMethod { get; set; }

        [JsonProperty("auth_passphrase")]
        public string AuthPassphrase { get; set; }

        [JsonProperty("privacy_method")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SnmpV3PrivacyMethod PrivacyMethod { get; set; }

        [JsonProperty("privacy_passphrase")]
        public string PrivacyPassphrase { get; set; }

        [JsonProperty("security_name")]
        public string SecurityName { get; set; }

        public override int CompareTo(SnmpV3AuthData other)
        {
            // Ordering uses the unmasked passphrases, so two credentials that print alike can
            // still compare unequal when only a passphrase differs.
            return Describe(AuthPassphrase, PrivacyPassphrase).CompareTo(other?.Describe(other.AuthPassphrase, other.PrivacyPassphrase));
        }

        public override string ToString()
        {
            return Describe(Mask(AuthPassphrase), Mask(PrivacyPassphrase));
        }

        private string Describe(string authPassphrase, string privacyPassphrase)
        {
            // The base text supplies the version and context; the caller decides whether the
            // passphrases arrive masked or raw.
            return $"{base.ToString()} SecurityLevel={SecurityLevel} AuthMethod={AuthMethod} AuthPassphrase={authPassphrase} PrivacyMethod={PrivacyMethod} PrivacyPassphrase{privacyPassphrase} SecurityName={SecurityName} ContextName={ContextName}";
        }

        private static string Mask(string value)
        {
            // A null or empty value is kept as it is, so a missing passphrase stays visible; any
            // other value becomes "***".
            return string.IsNullOrEmpty(value) ? value : "***";
        }
    }
}
