/*
 * Reads identity facts from a ClaimsPrincipal. String getters return the value of the first
 * matching claim, or null when it is absent. Time getters parse Unix seconds into DateTimeOffset.
 * Role and scope checks compare whole claim values exactly. IsExpired builds on GetExpirationTime,
 * and IsAllScopesAllowed and IsInAllRoles build on GetScopes and GetRoles.
 */
using SELLARIO.Identity.Common.Authorization;
using System;
using System.Linq;
using System.Security.Claims;

namespace SELLARIO.Identity.Common.Authorization
{
    public static class PrincipalExtensions
    {
        /// <summary>
        /// FindFirst takes the first claim of the type across all identities, so later duplicates
        /// are ignored; a missing claim gives null rather than an exception.
        /// </summary>
        public static string GetSubjectId(this ClaimsPrincipal principal) => principal.FindFirst(ClaimNames.SubjectId)?.Value;

        public static string GetOwnerId(this ClaimsPrincipal principal) => principal.FindFirst(ClaimNames.OwnerId)?.Value;

        public static string GetSubAdminId(this ClaimsPrincipal principal) => principal.FindFirst(ClaimNames.SubAdminId)?.Value;

        public static string GetSuperAdminId(this ClaimsPrincipal principal) => principal.FindFirst(ClaimNames.SuperAdminId)?.Value;

        public static string GetPartnerId(this ClaimsPrincipal principal) => principal.FindFirst(ClaimNames.PartnerId)?.Value;

        public static string GetDeviceId(this ClaimsPrincipal principal) => principal.FindFirst(ClaimNames.DeviceId)?.Value;

        public static string GetIpAddress(this ClaimsPrincipal principal) => principal.FindFirst(ClaimNames.IpAddress)?.Value;

        public static string GetServiceName(this ClaimsPrincipal principal) => principal.FindFirst(ClaimNames.ServiceName)?.Value;

        public static string GetEmail(this ClaimsPrincipal principal) => principal.FindFirst(ClaimNames.Email)?.Value;

        public static string GetAuthMethod(this ClaimsPrincipal principal) => principal.FindFirst(ClaimNames.AuthMethod)?.Value;

        public static DateTimeOffset? GetAuthTime(this ClaimsPrincipal principal)
        {
            // TryParse fails on a null or non-numeric value, so a missing or malformed claim gives
            // null; for example, "0" yields the Unix epoch. A parsed number outside the range
            // DateTimeOffset can hold makes FromUnixTimeSeconds throw ArgumentOutOfRangeException.
            if (long.TryParse(principal.FindFirst(ClaimNames.AuthTime)?.Value, out var v))
            {
                return DateTimeOffset.FromUnixTimeSeconds(v);
            }

            return null;
        }

        public static DateTimeOffset? GetExpirationTime(this ClaimsPrincipal principal)
        {
            if (long.TryParse(principal.FindFirst(ClaimNames.ExpirationTime)?.Value, out var v))
            {
                return DateTimeOffset.FromUnixTimeSeconds(v);
            }

            return null;
        }

        /// <summary>
        /// IsInRole matches each identity's RoleClaimType, which need not be the "role" type read
        /// by GetRoles, so these checks and IsInAllRoles can disagree for the same principal.
        /// </summary>
        public static bool IsSuperAdmin(this ClaimsPrincipal principal) => principal.IsInRole("super_admin");

        public static bool IsProvider(this ClaimsPrincipal principal) => principal.IsInRole("provider");

        public static bool IsSubAdmin(this ClaimsPrincipal principal) => principal.IsInRole("sub_admin");

        public static bool IsPartner(this ClaimsPrincipal principal) => principal.IsInRole("partner");

        public static bool IsApplicationUser(this ClaimsPrincipal principal) => principal.IsInRole("application_user");

        public static bool IsTestUser(this ClaimsPrincipal principal)
        {
            // bool.TryParse accepts "true" or "false" in any letter case; an absent or other value
            // leaves result false.
            bool.TryParse(principal.FindFirst(ClaimNames.IsTestUser)?.Value, out var result);

            return result;
        }

        public static bool IsExpired(this ClaimsPrincipal principal)
        {
            var expTime = principal.GetExpirationTime();
            // A principal without a parsable exp claim is never reported as expired; at the exact
            // expiry second it already counts as expired.
            return expTime.HasValue && DateTimeOffset.UtcNow >= expTime.Value;
        }

        public static bool IsAllScopesAllowed(this ClaimsPrincipal principal, params string[] requiredScopes)
        {
            // A null array means nothing is required and returns true, and All also returns true
            // for an empty array.
            if (requiredScopes == null)
            {
                return true;
            }

            var grantedScopes = principal.GetScopes();
            // Matching is exact and case-sensitive per claim value, so a single scope claim
            // holding "a b" does not satisfy a required "a".
            return requiredScopes.All(rs => grantedScopes.Contains(rs));
        }

        public static bool IsInAllRoles(this ClaimsPrincipal principal, params string[] requiredRoles)
        {
            if (requiredRoles == null)
            {
                return true;
            }

            var roles = principal.GetRoles();
            return requiredRoles.All(rr => roles.Contains(rr));
        }

        public static string[] GetRoles(this ClaimsPrincipal principal)
        {
            var claims = principal.FindAll(ClaimNames.Role);

            return claims?.Select(c => c.Value).ToArray();
        }

        public static string[] GetScopes(this ClaimsPrincipal principal)
        {
            var claims = principal.FindAll(ClaimNames.Scope);

            return claims?.Select(c => c.Value).ToArray();
        }
    }
}
