/*
 * Grant type names as string constants, matched exactly against a request's grant type. Implicit,
 * authorization code, client credentials, password, hybrid and the device code URN follow standard
 * OAuth or OpenID Connect naming. The rest are custom to this system.
 */
namespace SELLARIO.Identity.Common.Authorization
{
    public static class GrantFlows
    {
        //
        // Summary:
        //     "implicit" flow
        public const string Implicit = "implicit";
        //
        // Summary:
        //     "client_credentials" grant
        public const string ClientCredentials = "client_credentials";
        //
        // Summary:
        //     "authorization_code" grant
        public const string AuthorizationCode = "authorization_code";
        //
        // Summary:
        //     "hybrid" grant
        public const string Hybrid = "hybrid";
        public const string Password = "password";
        /// <summary>
        /// Unlike the other values this is a full URN, the form the OAuth device authorization
        /// grant uses for its grant type.
        /// </summary>
        public const string DeviceFlow = "urn:ietf:params:oauth:grant-type:device_code";
        public const string OneTimeAuthToken = "one_time_auth_token";
        public const string ExternalOidcProvider = "external_oidc_provider";
        public const string InternalOidcProvider = "internal_oidc_provider";
        public const string SellarioAdminLogin = "sellario_admin_login";
        public const string AppLogin = "app_login";
    }
}
