/*
 * Maps permissions to and from "prm" claims whose value is the category id and the permission id
 * joined by a colon; for example, SubAdminPermissions.Billing becomes "3:5". To read a claim, it
 * first looks up the trimmed value in a lazily built dictionary of all super admin and sub admin
 * permissions. Only if that fails does it parse a custom permission from the two numbers.
 * GetUserPermissions applies this to every permission claim of a principal and wraps the result in
 * a PermissionList, which the IsAllowed helpers query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Security.Claims;
using System.Security.Principal;

namespace SELLARIO.Identity.Common.Permissions
{
    public static class Extensions
    {
        #region Constants

        private const char Delimiter = ':';

        #endregion

        #region Fields

        /// <summary>
        /// Lazy defers building the lookup until the first claim is converted, and its default mode
        /// builds it once even when the first calls happen concurrently.
        /// </summary>
        private static readonly Lazy<Dictionary<string, Permission>> _permissions = new Lazy<Dictionary<string, Permission>>(CreatePermissionList);

        #endregion

        #region Methods

        public static Claim ToClaim(this Permission permission)
            => new Claim("prm", MakeClaimValue(permission));

        public static bool IsPermissionClaim(this Claim claim)
            => claim.Type.Equals("prm", StringComparison.OrdinalIgnoreCase);

        public static Permission ToPermission(this Claim claim)
        {
            if (IsPermissionClaim(claim))
            {
                // Surrounding whitespace is ignored; a null, empty or blank value throws
                // InvalidOperationException instead of yielding a permission.
                var s = claim.Value?.Trim();
                if (string.IsNullOrEmpty(s))
                {
                    throw new InvalidOperationException("Bad permission claim value");
                }

                if (_permissions.Value.TryGetValue(s, out var p))
                {
                    return p;
                }

                return CreateCustomPermissionFromClaim(s);
            }
            throw new ArgumentException("Claim is not a permission claim");
        }

        public static IPermissionList GetUserPermissions(this IPrincipal user)
        {
            if (user is ClaimsPrincipal claimsPrincipal)
            {
                // PermissionList copies the claims into its set, which runs each conversion at
                // once, so a single malformed permission claim makes the whole call throw.
                return new PermissionList(claimsPrincipal.Claims.Where(c => IsPermissionClaim(c)).Select(c => ToPermission(c)));
            }
            else
            {
                return PermissionList.Empty;
            }
        }

        public static bool IsAllowed(this IPrincipal user, Permission permission)
            => user.GetUserPermissions().IsAllowed(permission);

        /// <summary>
        /// Builds a super admin category permission from the raw id, for example 8 for
        /// PriceManager, and tests it against the principal's granted set.
        /// </summary>
        public static bool IsAllowedAsSuperAdmin(this ClaimsPrincipal user, long superAdminPermission)
            => user.GetUserPermissions().IsAllowed(new Permission(PermissionCategories.SuperAdmin, superAdminPermission, "superAdminPermission"));

        internal static string MakeClaimValue(Permission permission)
        {
            return string.Format(CultureInfo.InvariantCulture,
                "{0}{1}{2}",
                permission.Category.Id,
                Delimiter,
                permission.Id);

        }

        private static Permission CreateCustomPermissionFromClaim(string claimValue)
        {
            var splittedClaimValue = claimValue.Split(new[] { Delimiter }, StringSplitOptions.RemoveEmptyEntries)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .ToArray();

            // Empty segments are dropped, so "3::5" still parses as category 3 and id 5, and
            // segments after the second are ignored; both numbers must fit an int.
            if (splittedClaimValue.Length < 2
                || !int.TryParse(splittedClaimValue[0], out var category)
                || !int.TryParse(splittedClaimValue[1], out var permission))
            {
                throw new InvalidOperationException("Bad permission claim value format");
            }

            return new Permission(new PermissionCategory(category, category.ToString()), permission, permission.ToString());
        }

        private static Dictionary<string, Permission> CreatePermissionList()
        {
            var permissions = SuperAdminPermissions.GetAll().ToList();
            permissions.AddRange(SubAdminPermissions.GetAll());
            // Keys are claim values, so ToDictionary throws if two known permissions share both
            // category and id; the two sets differ by category, 0 versus 3.
            return permissions.ToDictionary(p => MakeClaimValue(p));
        }

        #endregion
    }
}
