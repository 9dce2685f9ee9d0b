namespace SELLARIO.Identity.Common.Protocol.Dto.Authentication
{
    /// <summary>
    /// Lists grants bound to one object; Offset and Limit page the result, and a null value leaves
    /// the choice to the server.
    /// </summary>
    public sealed class ListObjectGrantsRequest
    {
        /// <summary>
        /// Object(Device) identifier
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// Type of object which identifies by <see cref="ObjectId"/>
        /// Can be machine, device or something else
        /// </summary>
        public string ObjectHint { get; set; }

        /// <summary>
        /// Optional
        /// Client identifier if needed to filter
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        public int? Offset { get; set; }

        /// <summary>
        /// Optional
        /// </summary>
        public int? Limit { get; set; }
    }
}
