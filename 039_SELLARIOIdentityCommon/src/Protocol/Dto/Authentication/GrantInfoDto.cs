using System;

namespace SELLARIO.Identity.Common.Protocol.Dto.Authentication
{
    /// <summary>
    /// Describes one stored grant (sign-in session) as returned by the get and list endpoints.
    /// </summary>
    public sealed class GrantInfoDto
    {
        /// <summary>
        /// Grant PersistedGrant Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Grant SubjectId (user identifier)
        /// </summary>
        public string SubjectId { get; set; }

        /// <summary>
        /// Client identifier
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Grant creation time
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Grant expiration time
        /// </summary>
        public DateTime? Expiration { get; set; }

        /// <summary>
        /// Null when no access token has been issued for this grant.
        /// </summary>
        public DateTime? AccessTokenCreationTime { get; set; }

        /// <summary>
        /// Access token expiration time
        /// </summary>
        public DateTime? AccessTokenExpiration { get; set; }

        /// <summary>
        /// Grant type, refresh_token or reference_token
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// User role in exchange tokens action
        /// </summary>
        public string Role { get; set; }

        /// <summary>
        /// Device identifier used to authenticate user
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Auth HID
        /// </summary>
        public string Hid { get; set; }

        /// <summary>
        /// Client IP address recorded when the grant was issued.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// User-Agent
        /// </summary>
        public string UserAgent { get; set; }
    }
}
