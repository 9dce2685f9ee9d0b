/*
 * Request data for a one-time token: user id, expiration time and super admin login.
 */
using System;

namespace SELLARIO.Identity.Common.Protocol.Dto.Authentication
{
    public sealed class OneTimeTokenRequest
    {
        public string UserId { get; set; }

        public DateTime ExpirationTime { get; set; }

        public string SuperAdminLogin { get; set; }
    }
}
