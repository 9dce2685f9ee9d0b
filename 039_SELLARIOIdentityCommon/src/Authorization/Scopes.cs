/*
 * Scope names that a client can request or a token can carry, compared as exact strings. openid
 * and offline_access are the standard OpenID Connect values, the second asking for a refresh
 * token. The rest name APIs and applications of this system.
 */
namespace SELLARIO.Identity.Common.Authorization
{
    public static class Scopes
    {
        public const string OpenId = "openid";
        public const string OfflineAccess = "offline_access";
        public const string SellarioProviderApi = "sellario_provider_api";
        public const string SellarioProviderMobileApi = "sellario_provider_mobile_api";
        public const string SellarioRemoteAcccess = "sellario_rm_access";
        public const string SellarioInternalApi = "sellario_internal_api";
        public const string SellarioIdentityApi = "sellario_identity_api";
        public const string SuperAdminApi = "super_admin_api";
        public const string ApplicationBackup = "app_backup";
        public const string ApplicationCyrorio = "app_cyrorio";
        public const string ApplicationRd = "app_rd";
        public const string FeedbackApi = "feedback_api";
    }
}
