/*
 * Holds a set of granted permissions and answers membership checks; Extensions and
 * PermissionConvertHelper return it from claims and from stored values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SELLARIO.Identity.Common.Permissions
{
    public class PermissionList : IPermissionList
    {
        #region Fields

        private ISet<Permission> _permissions;

        #endregion

        #region Constructors

        public PermissionList(IEnumerable<Permission> permissions)
        {
            if (permissions == null)
            {
                throw new ArgumentNullException(nameof(permissions));
            }
            // Copying into a HashSet removes duplicates and enumerates the caller's sequence
            // exactly once.
            _permissions = new HashSet<Permission>(permissions);
        }

        public PermissionList(params Permission[] permissions)
            : this((IEnumerable<Permission>)permissions) { }

        private PermissionList() => _permissions = new HashSet<Permission>();

        #endregion

        #region Properties

        /// <summary>
        /// A single shared empty instance is returned for principals without claims and for empty
        /// stored values; no method here changes the set.
        /// </summary>
        public static PermissionList Empty { get; } = new PermissionList();

        public int Count => _permissions.Count;

        #endregion

        #region Methods

        public bool IsAllowed(Permission permission)
        {
            if (permission == null)
            {
                throw new ArgumentNullException(nameof(permission));
            }

            // Checks exact membership only, so holding an AllAllowed permission does not imply any
            // other permission.
            return _permissions.Contains(permission);
        }

        public IEnumerator<Permission> GetEnumerator()
            => _permissions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => _permissions.GetEnumerator();

        #endregion
    }
}
