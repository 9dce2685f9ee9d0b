/*
 * Base for permission parts that carry a non-negative id and a required name.
 */
using System;

namespace SELLARIO.Identity.Common.Permissions
{
    public abstract class PermissionPart
    {
        protected PermissionPart(long id, string name)
        {
            if (id < 0)
            {
                throw new ArgumentException("id must not be a negative number");
            }
            Id = id;
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public long Id { get; }

        public string Name { get; }

        public override string ToString() => Name;

        /// <summary>
        /// Parts are equal only when they have the same runtime type and the same id; names are not
        /// compared, and a null other gives false.
        /// </summary>
        protected bool Equals(PermissionPart other)
        {
            if (GetType() != other?.GetType())
            {
                return false;
            }

            return other.Id == Id;
        }
    }
}
