using System;

namespace SELLARIO.Identity.Common.Protocol.Dto.Authentication
{
    /// <summary>
    /// Revokes grants bound to one object, optionally narrowed by subject and client, except those
    /// listed in ExceptionGrants.
    /// </summary>
    public sealed class RevokeObjectGrantsRequest
    {
        /// <summary>
        /// Object(Device) identifier
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// Optional
        /// Subject identifier
        /// </summary>
        public string SubjectId { get; set; }

        /// <summary>
        /// Type of object which identifies by <see cref="ObjectId"/>
        /// Can be machine, device or something else
        /// </summary>
        public string ObjectHint { get; set; }

        /// <summary>
        /// Filter revocation by client identifier
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Grants which should be skipped from revocation
        /// </summary>
        public ExceptionGrant[] ExceptionGrants { get; set; } =
            Array.Empty<ExceptionGrant>();
    }
}
