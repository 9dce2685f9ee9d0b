/*
 * Converts stored permission values to and from PermissionList. Sub admin permissions are stored
 * as a string in which position i stands for the permission with id i. Super admin permissions are
 * stored as a SuperAdminPermissionFlags value whose bits are the permission ids. Both directions
 * use lookup tables built once from SubAdminPermissions.GetAll and SuperAdminPermissions.GetAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLARIO.Identity.Common.Permissions.Internal
{
    using SubAdminPermissions = SELLARIO.Identity.Common.Permissions.SubAdminPermissions;
    using SuperAdminPermissions = SELLARIO.Identity.Common.Permissions.SuperAdminPermissions;

    public static class PermissionConvertHelper
    {
        #region Methods

        public static IPermissionList FromDBValueToSubAdmin(string dbValue)
        {
            if (string.IsNullOrEmpty(dbValue))
            {
                return PermissionList.Empty;
            }

            var permissions = new List<Permission>();
            for (int i = 0; i < dbValue.Length; ++i)
            {
                var bit = dbValue[i];
                // Any character other than '0' grants the permission, and positions with no sub
                // admin permission of that id are skipped; for example, "1010" gives Users and
                // Notification.
                if (bit != '0' && _subadminPermissions.TryGetValue(i, out var p))
                {
                    permissions.Add(p);
                }
            }
            return new PermissionList(permissions);
        }

        public static string FromSubAdminToDBValue(IEnumerable<Permission> permissions)
        {
            if (permissions == null)
            {
                throw new ArgumentNullException(nameof(permissions));
            }

            // The string length equals the number of sub admin permissions, 35 counting
            // AllAllowed, so only ids 0 to 34 can be stored and AllAllowed, with id 1000, is
            // dropped.
            var bits = new string('0', _subadminPermissions.Count).ToArray();

            foreach (var p in permissions)
            {
                // Permissions of other categories are skipped, so a super admin permission with a
                // small id never sets a character.
                if (p.Category.Equals(PermissionCategories.SubAdmin)
                    && p.Id >= 0
                    && p.Id < bits.Length)
                {
                    bits[p.Id] = '1';
                }

            }

            return new string(bits);
        }

        public static IPermissionList FromDBValueToSuperAdmin(SuperAdminPermissionFlags dbValue)
        {
            // None, and any value ordered below it, yields an empty list.
            if (dbValue <= SuperAdminPermissionFlags.None)
            {
                return PermissionList.Empty;
            }
            var permissions = new List<Permission>();
            foreach (var p in _superAdminPermissions)
            {
                // A permission is included only when all of its id bits are set; for example, a
                // value with bits 1 and 8 gives AllowedWrite and PriceManager.
                if ((dbValue & (SuperAdminPermissionFlags)p.Id) == (SuperAdminPermissionFlags)p.Id)
                {
                    permissions.Add(p);
                }
            }

            return new PermissionList(permissions);
        }

        public static SuperAdminPermissionFlags FromSuperAdminToDBValue(IEnumerable<Permission> permissions)
        {
            if (permissions == null)
            {
                throw new ArgumentNullException(nameof(permissions));
            }

            SuperAdminPermissionFlags f = SuperAdminPermissionFlags.None;

            foreach (var p in permissions)
            {
                // Only known super admin permissions contribute bits; custom and sub admin
                // permissions are ignored.
                if (_superAdminPermissions.Contains(p))
                {
                    f |= (SuperAdminPermissionFlags)p.Id;
                }
            }
            return f;
        }

        private static IDictionary<long, Permission> CreateSubAdminPermissionDictionary()
            => SubAdminPermissions.GetAll().ToDictionary(p => p.Id);

        private static ISet<Permission> CreateSuperAdminPermissionList()
            => new HashSet<Permission>(SuperAdminPermissions.GetAll());

        #endregion

        #region Fields

        /// <summary>
        /// ToDictionary throws during type initialization if two sub admin permissions share an id.
        /// </summary>
        private static readonly IDictionary<long, Permission> _subadminPermissions = CreateSubAdminPermissionDictionary();
        private static readonly ISet<Permission> _superAdminPermissions = CreateSuperAdminPermissionList();

        #endregion
    }
}
