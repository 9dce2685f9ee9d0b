/*
 * Declares the sub admin permissions as shared instances in the SubAdmin category and exposes them
 * all through GetAll. Each id is both the character position in the stored string handled by
 * PermissionConvertHelper and the second number of the claim value; for example, Billing is
 * position 5 and claim "3:5". GetAll finds the permissions by reflection, so claim lookup and
 * storage conversion pick up any new public static Permission field with no further registration.
 */
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System;

namespace SELLARIO.Identity.Common.Permissions
{
    public static class SubAdminPermissions
    {
        #region Fields

        /// <summary>
        /// Ids start at 0 for the first character of the stored string and must be unique, because
        /// both lookup tables are keyed by id or claim value and throw on duplicates.
        /// </summary>
        public static readonly Permission Users = new Permission(PermissionCategories.SubAdmin, 0, nameof(Users));
        public static readonly Permission Package = new Permission(PermissionCategories.SubAdmin, 1, nameof(Package));
        public static readonly Permission Notification = new Permission(PermissionCategories.SubAdmin, 2, nameof(Notification));
        public static readonly Permission OnlineAccess = new Permission(PermissionCategories.SubAdmin, 3, nameof(OnlineAccess));
        public static readonly Permission Licenses = new Permission(PermissionCategories.SubAdmin, 4, nameof(Licenses));
        public static readonly Permission Billing = new Permission(PermissionCategories.SubAdmin, 5, nameof(Billing));
        public static readonly Permission Monitoring = new Permission(PermissionCategories.SubAdmin, 6, nameof(Monitoring));
        public static readonly Permission RemoteDeploy = new Permission(PermissionCategories.SubAdmin, 7, nameof(RemoteDeploy));
        public static readonly Permission RemoteManagement = new Permission(PermissionCategories.SubAdmin, 8, nameof(RemoteManagement));
        public static readonly Permission HelpMarketing = new Permission(PermissionCategories.SubAdmin, 9, nameof(HelpMarketing));
        public static readonly Permission AuditLog = new Permission(PermissionCategories.SubAdmin, 10, nameof(AuditLog));
        public static readonly Permission PSA = new Permission(PermissionCategories.SubAdmin, 11, nameof(PSA));
        public static readonly Permission Administrator = new Permission(PermissionCategories.SubAdmin, 12, nameof(Administrator));
        public static readonly Permission Rebranding = new Permission(PermissionCategories.SubAdmin, 13, nameof(Rebranding));
        public static readonly Permission Storage = new Permission(PermissionCategories.SubAdmin, 14, nameof(Storage));
        public static readonly Permission ADS = new Permission(PermissionCategories.SubAdmin, 15, nameof(ADS));
        public static readonly Permission LicenseBuy = new Permission(PermissionCategories.SubAdmin, 16, nameof(LicenseBuy));
        public static readonly Permission LicenseActivate = new Permission(PermissionCategories.SubAdmin, 17, nameof(LicenseActivate));
        public static readonly Permission StorageUsage = new Permission(PermissionCategories.SubAdmin, 18, nameof(StorageUsage));
        public static readonly Permission CapacityReport = new Permission(PermissionCategories.SubAdmin, 19, nameof(CapacityReport));
        public static readonly Permission GoogleApps = new Permission(PermissionCategories.SubAdmin, 20, nameof(GoogleApps));
        public static readonly Permission Dashboard = new Permission(PermissionCategories.SubAdmin, 21, nameof(Dashboard));
        public static readonly Permission Downloads = new Permission(PermissionCategories.SubAdmin, 22, nameof(Downloads));
        public static readonly Permission CloudRestore = new Permission(PermissionCategories.SubAdmin, 23, nameof(CloudRestore));
        public static readonly Permission EC2Snapshots = new Permission(PermissionCategories.SubAdmin, 24, nameof(EC2Snapshots));
        public static readonly Permission LicenseUsageHistory = new Permission(PermissionCategories.SubAdmin, 25, nameof(LicenseUsageHistory));
        public static readonly Permission RemoteConnection = new Permission(PermissionCategories.SubAdmin, 26, nameof(RemoteConnection));
        public static readonly Permission AccessToAllCompanies = new Permission(PermissionCategories.SubAdmin, 27, nameof(AccessToAllCompanies));
        public static readonly Permission BackupHistory = new Permission(PermissionCategories.SubAdmin, 28, nameof(BackupHistory));
        public static readonly Permission PurchaseHistory = new Permission(PermissionCategories.SubAdmin, 29, nameof(PurchaseHistory));
        public static readonly Permission UsersCreateEdit = new Permission(PermissionCategories.SubAdmin, 30, nameof(UsersCreateEdit));
        public static readonly Permission UsersDelete = new Permission(PermissionCategories.SubAdmin, 31, nameof(UsersDelete));
        public static readonly Permission Cyrorio = new Permission(PermissionCategories.SubAdmin, 32, nameof(Cyrorio));
        /// <summary>
        /// Each added permission lengthens the stored string by one character, since its length is
        /// the count returned by GetAll, and an id at or above that count cannot be stored.
        /// </summary>
        public static readonly Permission ManageCompanies = new Permission(PermissionCategories.SubAdmin, 33, nameof(ManageCompanies));

        /// <summary>
        /// Id 1000 lies beyond the stored string, so this permission is resolved from claims
        /// through the lookup table but is dropped when converting to the stored string.
        /// </summary>
        public static readonly Permission AllAllowed = new Permission(PermissionCategories.SubAdmin, 1000, nameof(AllAllowed));

        #endregion
        #region Fields

        /// <summary>
        /// Lazy defers the reflection scan until the first GetAll call, after the static fields
        /// above have been set.
        /// </summary>
        private static readonly Lazy<IReadOnlyCollection<Permission>> _permissions = new Lazy<IReadOnlyCollection<Permission>>(BuildPermissionCache);

        #endregion

        #region Methods

        public static IReadOnlyCollection<Permission> GetAll() => _permissions.Value;

        /// <summary>
        /// Only public static fields declared on this type with type Permission are collected, so
        /// AllAllowed is included and the private Lazy field is not; the HashSet drops duplicates
        /// as Permission equality defines them.
        /// </summary>
        private static IReadOnlyCollection<Permission> BuildPermissionCache()
            => new HashSet<Permission>(typeof(SubAdminPermissions)
                .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(p => p.FieldType == typeof(Permission))
                .Select(f => f.GetValue(null)).Cast<Permission>());

        #endregion
    }
}
