/*
 * Error code strings for protocol error responses, meant to be compared exactly. Most take the
 * standard OAuth 2.0 code names, such as invalid_grant or access_denied, so ordinary clients can
 * match them. no_data is specific to this system and has no standard counterpart.
 */
namespace SELLARIO.Identity.Common.Protocol
{
    public static class ProtocolErrors
    {
        public const string InvalidRequest = "invalid_request";
        public const string UnauthorizedClient = "unauthorized_client";
        public const string UnsupportedResponceType = "unsupported_responce_type";
        public const string InvalidScope = "invalid_scope";

        public const string InvalidClient = "invalid_client";
        public const string InvalidGrant = "invalid_grant";
        public const string InvalidToken = "invalid_token";
        public const string UnsupportedGrantType = "unsupported_grant_type";
        public const string UnsupportedTokenType = "unsupported_token_type";

        public const string InsufficientScope = "insufficient_scope";

        public const string AccessDenied = "access_denied";
        public const string ServerError = "server_error";
        public const string NoData = "no_data";
    }
}
