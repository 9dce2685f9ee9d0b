/*
 * Holds the string names used as message field keys and event names in the socket protocol, so
 * every part of the client spells them the same way. Field keys come first, then response-naming
 * pieces, event names, and connection details.
 */
namespace CYRORIO.Agent.SIO.Client.Common
{
    public static class SioConstants
    {
        public const string Method = "method";
        public const string MethodArg = "args";
        public const string Error = "error";
        public const string ErrorCaption = "error_caption";
        public const string ErrorDescription = "error_description";
        public const string ErrorCode = "error_code";
        public const string ProblemBody = "problem_body";
        public const string ChannelId = "channel";
        public const string CallId = "callId";
        public const string ProviderId = "providerId";
        public const string HardwareId = "hardwareId";
        public const string PongTime = "pong_time";
        public const string SessionId = "session_id";
        public const string ProfileFn = "profiles";

        /// <summary>
        /// A response event name is the request name, the delimiter and this suffix joined:
        /// "rm-invoke" + ":" + "response" gives "rm-invoke:response", which is exactly
        /// RmInvokeResponse.
        /// </summary>
        public const string RmResponseSuffix = "response";
        public const string RmResponseDelimiter = ":";

        /// <summary>
        /// Each request event is paired with its matching response event.
        /// </summary>
        public const string RmInvoke = "rm-invoke";
        public const string RmInvokeResponse = "rm-invoke:response";
        public const string RmPing = "rm-ping";
        public const string RmPingResponse = "rm-ping:response";

        public const string RmProtocolType = "protocoltype";
        public const string RmClientIp = "clientip";

        public static string UpTime = "uptime";
    }
}
