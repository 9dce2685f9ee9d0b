/*
 * Route names, hint types and special values for the custom endpoints under connect/sellario.
 * These endpoints get, list and revoke grants and handle one-time auth tokens.
 */
namespace SELLARIO.Identity.Common.Protocol
{
    public static class ProtocolExtensionConstants
    {
        /// <summary>
        /// Prefix for the endpoint names below, e.g. "connect/sellario/revocation".
        /// </summary>
        public const string RouteNamespace = "connect/sellario";
        public const string SellarioGetEndpoint = "getGrant";
        public const string SellarioListEndpoint = "listGrants";
        public const string SellarioRevocationEndpoint = "revocation";
        public const string SellarioOneTimeTokenEndpoint = "oneTimeAuthToken";

        // Hint types
        public const string ObjectHintSubject = "subject";
        /// <summary>
        /// Hint values state which kind of identifier a request gives: a subject, a device, a grant
        /// id or a hid.
        /// </summary>
        public const string ObjectHintDevice = "device";
        public const string ObjectHintGrantId = "grant_id";
        public const string ObjectHintHid = "hid";

        public const string ClientIdAll = "$all";
        public const string OnlineAccessHidStub = "online-access";

        /// <summary>
        /// Prefix joined to a claim name; for example, claim_ plus role gives claim_role.
        /// </summary>
        public const string CustomClaimPrefix = "claim_";
    }
}
