/*
 * Names the custom endpoint entries a discovery document can carry, and the default relative paths
 * for the grant lookup, grant listing, revocation and one-time token endpoints.
 */
namespace SELLARIO.Identity.Common.Protocol
{
    public static class DiscoveryConstants
    {
        /// <summary>
        /// The Param strings are entry names, separate from the Default values, which are paths
        /// without a leading slash.
        /// </summary>
        public const string GrantGetEndpointParam = "sellario_get_grant_endpoint";
        public const string GrantListEndpointParam = "sellario_list_grants_endpoint";
        public const string GrantRevocationEndpointParam = "sellario_revocation_endpoint";
        public const string CreateOneTimeTokenEndpointParam = "sellario_one_time_token";

        public static readonly string DefaultGrantGetEndpoint = "connect/sellario/getGrant";
        public static readonly string DefaultGrantListEndpoint = "connect/sellario/listGrants";
        public static readonly string DefaultGrantRevocationEndpoint = "connect/sellario/revocation";
        public static readonly string DefaultCreateOneTimeTokenEndpoint = "connect/sellario/oneTimeAuthToken";
    }
}
