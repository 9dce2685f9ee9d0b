/*
 * Carries an issued token along with the user id, expiration time and super admin login, the
 * fields of OneTimeTokenRequest plus Token.
 */
using System;

namespace SELLARIO.Identity.Common.Protocol.Dto.Authentication
{
    public sealed class OneTimeTokenResponse
    {
        public string Token { get; set; }

        public string UserId { get; set; }

        public DateTime ExpirationTime { get; set; }

        public string SuperAdminLogin { get; set; }
    }
}
