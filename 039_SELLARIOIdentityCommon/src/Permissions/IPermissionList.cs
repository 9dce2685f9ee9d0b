/*
 * A read-only set of Permission values that also answers whether one is allowed.
 */
using System.Collections.Generic;

namespace SELLARIO.Identity.Common.Permissions
{
    public interface IPermissionList : IReadOnlyCollection<Permission>
    {
        bool IsAllowed(Permission permission);
    }
}
