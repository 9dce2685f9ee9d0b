/*
 * Models a permission tied to a category. Equality needs an equal category plus the base part
 * comparison, and the hash mixes category and Id.
 */
using System;

namespace SELLARIO.Identity.Common.Permissions
{
    public sealed class Permission : PermissionPart, IEquatable<Permission>
    {
        public Permission(PermissionCategory category, long id, string name)
            : base(id, name)
        {
            // A null category throws here, so Equals and GetHashCode can read Category without
            // null checks.
            Category = category ?? throw new ArgumentNullException(nameof(category));
        }

        public PermissionCategory Category { get; }

        public bool Equals(Permission other)
        {
            return Category.Equals(other?.Category) && base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Permission);
        }

        public override int GetHashCode()
        {
            int hashCode = 1396302635;
            // Only Category and Id feed the hash.
            hashCode = hashCode * -1521134295 + Category.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            return hashCode;
        }
    }
}
