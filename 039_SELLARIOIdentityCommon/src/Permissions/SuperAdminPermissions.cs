/*
 * Declares the super admin permissions as shared instances in the SuperAdmin category. Each id is
 * a distinct power of two, so PermissionConvertHelper can store a set of them as one
 * SuperAdminPermissionFlags value. GetAll collects them by reflection for claim lookup and flag
 * conversion, so any new public static Permission field is included automatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PermissionCategories = SELLARIO.Identity.Common.Permissions.PermissionCategories;

namespace SELLARIO.Identity.Common.Permissions
{
    public static class SuperAdminPermissions
    {
        #region Fields

        /// <summary>
        /// Ids start at 1, not 0, because a zero id would pass the all-bits-set test for every
        /// stored value; the next free single bit is 131072.
        /// </summary>
        public static readonly Permission AllowedWrite = new Permission(PermissionCategories.SuperAdmin, 1, nameof(AllowedWrite));
        public static readonly Permission SuperadminsEditor = new Permission(PermissionCategories.SuperAdmin, 2, nameof(SuperadminsEditor));
        public static readonly Permission ShareItAcc = new Permission(PermissionCategories.SuperAdmin, 4, nameof(ShareItAcc));
        public static readonly Permission PriceManager = new Permission(PermissionCategories.SuperAdmin, 8, nameof(PriceManager));
        public static readonly Permission DeletePermission = new Permission(PermissionCategories.SuperAdmin, 16, nameof(DeletePermission));
        public static readonly Permission SELLARIOLogIn = new Permission(PermissionCategories.SuperAdmin, 32, nameof(SELLARIOLogIn));
        public static readonly Permission PartnersPageLogIn = new Permission(PermissionCategories.SuperAdmin, 64, nameof(PartnersPageLogIn));
        public static readonly Permission SingupDomainSettings = new Permission(PermissionCategories.SuperAdmin, 128, nameof(SingupDomainSettings));
        public static readonly Permission EditPartners = new Permission(PermissionCategories.SuperAdmin, 256, nameof(EditPartners));
        public static readonly Permission AssignPartnersProviders = new Permission(PermissionCategories.SuperAdmin, 512, nameof(AssignPartnersProviders));
        public static readonly Permission ManageLicenses = new Permission(PermissionCategories.SuperAdmin, 1024, nameof(ManageLicenses));
        public static readonly Permission ActionApproval = new Permission(PermissionCategories.SuperAdmin, 2048, nameof(ActionApproval));
        public static readonly Permission CreditRefund = new Permission(PermissionCategories.SuperAdmin, 4096, nameof(CreditRefund));
        public static readonly Permission AddNewProviderOrReseller = new Permission(PermissionCategories.SuperAdmin, 8192, nameof(AddNewProviderOrReseller));
        public static readonly Permission CashRefund = new Permission(PermissionCategories.SuperAdmin, 16384, nameof(CashRefund));
        public static readonly Permission ChangeMSPStatus = new Permission(PermissionCategories.SuperAdmin, 32768, nameof(ChangeMSPStatus));
        public static readonly Permission ChangeMSPMultiplier = new Permission(PermissionCategories.SuperAdmin, 65536, nameof(ChangeMSPMultiplier));

        /// <summary>
        /// This id has every bit except the sign bit set, so it overlaps every other id. Its claim
        /// value "0:9223372036854775807" is resolved by the lookup table, because the custom parser
        /// accepts only int-sized numbers.
        /// </summary>
        public static readonly Permission AllAllowed = new Permission(PermissionCategories.SuperAdmin, long.MaxValue, nameof(AllAllowed));

        #endregion

        #region Fields

        /// <summary>
        /// Lazy defers the reflection scan until the first GetAll call.
        /// </summary>
        private static readonly Lazy<IReadOnlyCollection<Permission>> _permissions = new Lazy<IReadOnlyCollection<Permission>>(BuildPermissionCache);

        #endregion

        #region Methods

        public static IReadOnlyCollection<Permission> GetAll() => _permissions.Value;

        /// <summary>
        /// Only public static fields of type Permission declared here are collected, AllAllowed
        /// included; the HashSet drops duplicates as Permission equality defines them.
        /// </summary>
        private static IReadOnlyCollection<Permission> BuildPermissionCache()
            => new HashSet<Permission>(typeof(SuperAdminPermissions)
                .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(p => p.FieldType == typeof(Permission))
                .Select(f => f.GetValue(null)).Cast<Permission>());

        #endregion
    }
}
