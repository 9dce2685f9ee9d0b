/*
 * Collects the claim type strings that token producers and readers must spell alike;
 * PrincipalExtensions looks claims up by these values. The set mixes standard JWT and OpenID
 * Connect short names such as sub, iss and exp with custom types for admin, partner, device and
 * session context.
 */
namespace SELLARIO.Identity.Common.Authorization
{
    public static class ClaimNames
    {
        public const string SubjectId = "sub";
        public const string Issuer = "iss";
        public const string Audience = "aud";
        public const string Scope = "scope";
        public const string AuthTime = "auth_time";
        public const string ExpirationTime = "exp";
        public const string IssuedAtTime = "iat";
        public const string NotBeforeTime = "nbf";
        public const string Name = "name";
        public const string Email = "email";
        /// <summary>
        /// GetRoles reads claims of this type directly, while the role checks in
        /// PrincipalExtensions go through ClaimsPrincipal.IsInRole, which matches each identity's
        /// RoleClaimType instead.
        /// </summary>
        public const string Role = "role";
        public const string IdentityProvider = "idp";
        public const string SessionId = "sid";
        public const string ClientId = "client_id";
        public const string AuthMethod = "amr";
        /// <summary>
        /// Permissions.Extensions writes and matches the literal "prm" rather than this constant,
        /// so a change here must also be made there.
        /// </summary>
        public const string Permission = "prm";
        public const string SuperAdminId = "super_admin_id";
        public const string OwnerId = "owner_id";
        public const string SubAdminId = "sub_admin_id";
        public const string PartnerId = "partner_id";
        public const string DisplayName = "display_name";
        public const string IsTestUser = "is_test_user";
        public const string IsRaUser = "is_ra_user";
        public const string AuthScheme = "scheme";
        public const string ServiceName = "service_name";
        public const string IsReadOnly = "is_readonly";
        public const string CompanyId = "company_id";
        public const string Hid = "hid";
        public const string DeviceId = "device_id";
        public const string IpAddress = "ip_address";
        public const string UserAgent = "user_agent";
        public const string RefreshTokenLifeTime = "refresh_token_life_time";
        public const string Id = "id";
        public const string Mail = "mail";
        public const string Meta = "meta";
    }
}
