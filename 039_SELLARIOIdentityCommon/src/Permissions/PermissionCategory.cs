/*
 * Models a permission category whose equality defers to the base part comparison and whose hash is
 * its Id alone.
 */
using System;

namespace SELLARIO.Identity.Common.Permissions
{
    public sealed class PermissionCategory : PermissionPart, IEquatable<PermissionCategory>
    {
        public PermissionCategory(int id, string name)
            : base(id, name)
        {

        }

        public bool Equals(PermissionCategory other)
        {
            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PermissionCategory);
        }

        public override int GetHashCode()
        {
            // Hashing Id alone stays consistent only if base equality implies equal Ids.
            return Id.GetHashCode();
        }
    }
}
