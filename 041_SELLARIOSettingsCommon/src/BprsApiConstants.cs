/*
 * String constants for the BPRS API: three route prefixes for the app, provider and internal
 * audiences, the relative endpoint segments that follow them, and group names that repeat each
 * prefix without its leading "api/" segment.
 */
namespace SELLARIO.Settings.Common
{
    public static class BprsApiConstants
    {
        public const string ApiAppRoute = "api/app/bprs";

        public const string ApiProviderRoute = "api/provider/bprs";

        public const string ApiInternalRoute = "api/internal/bprs";

        public const string RecoveryPublicKey = "recoverypublickey";

        /// <summary>
        /// Web variants add "/web" to the base key segment, for example "recoverypublickey/web".
        /// </summary>
        public const string RecoveryPublicKeyWeb = "recoverypublickey/web";

        public const string MspPublicKey = "msppublickey";

        public const string MspPublicKeyWeb = "msppublickey/web";

        public const string MspEncrypt = "mspencrypt";

        public const string MspDecrypt = "mspdecrypt";

        public const string Encrypt = "encrypt";

        public const string Decrypt = "decrypt";

        public const string CreateMspKeys = "createmspkeys";

        public const string ProviderGroupName = "provider/bprs";

        public const string InternalGroupName = "internal/bprs";

        public const string AppGroupName = "app/bprs";
    }
}
