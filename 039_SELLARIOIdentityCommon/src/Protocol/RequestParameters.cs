namespace SELLARIO.Identity.Common.Protocol
{
    /// <summary>
    /// Request field names. Some constants share one value, so they read the same field.
    /// </summary>
    public static class RequestParameters
    {
        //
        // Summary:
        //     client_id
        public const string ClientId = "client_id";
        public const string UserIP = "userip";
        /// <summary>
        /// Same value, "scheme", as AuthorizationScheme below.
        /// </summary>
        public const string ExternalScheme = "scheme";

        // external OIDC parameters
        public const string AuthCode = "code";
        public const string PkceCode = "pkce";
        public const string RedirectUri = "redirect_uri";
        public const string ExternalToken = "token";

        /// <summary>
        /// ExternalToken, SellarioToken, OneTimeAuthToken and AuthorizationToken all equal "token".
        /// Each flow reads it from one field.
        /// </summary>
        public const string SellarioToken = "token";

        public const string OneTimeAuthToken = "token";
        public const string LoginUserId = "login_user_id";

        // SELLARIO service to service parameters
        public const string SellarioServiceName = "service_name";

        // Ad admin parameters
        public const string AdIdentity = "ad_identity";
        public const string AdToken = "ad_token";

        // Username / password login
        public const string UserName = "username";
        public const string Password = "password";

        // Online (web) access parameers
        public const string OwnerId = "owner_id";
        public const string Hid = "hid";
        public const string DeviceId = "device_id";
        /// <summary>
        /// Same value as SellarioServiceName above.
        /// </summary>
        public const string ServiceName = "service_name"; // App Backup etc

        // Standard OAUTH2 headers
        // Authorisation header
        public const string AuthorizationScheme = "scheme";
        public const string AuthorizationToken = "token";

        //
        // Summary:
        //     scope
        public const string Scope = "scope";
    }
}
