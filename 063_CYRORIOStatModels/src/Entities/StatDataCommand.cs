/*
 * The JSON shape of a command and its result, registered as stat type "command", with camelCase
 * field names set by Newtonsoft JsonProperty attributes. StatDataCommand wraps one Command
 * together with Data, Records and Status. Command carries the identifiers, timing and parameters,
 * plus a cancellation token snapshot nested as Cancellationtoken, Waithandle, Handle and
 * Safewaithandle. That chain follows the CanBeCanceled, IsCancellationRequested and WaitHandle
 * members of a .NET CancellationToken.
 */
using Newtonsoft.Json;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities
{
    [StatType("command")]
    public class StatDataCommand
    {
        [JsonProperty(PropertyName = "command")]
        public Command Command { get; set; }

        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }

        /// <summary>
        /// Element types are left open; Json.NET turns JSON objects here into JObject instances and
        /// primitives into plain values.
        /// </summary>
        [JsonProperty(PropertyName = "records")]
        public object[] Records { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
    }

    public class Command
    {
        [JsonProperty(PropertyName = "asyncID")]
        public string AsyncID { get; set; }

        [JsonProperty(PropertyName = "auditParametersString")]
        public string AuditParametersString { get; set; }

        /// <summary>
        /// Typed object, so any JSON value is accepted, with the same JObject handling as Records.
        /// </summary>
        [JsonProperty(PropertyName = "auditText")]
        public object AuditText { get; set; }

        [JsonProperty(PropertyName = "cancellationToken")]
        public Cancellationtoken CancellationToken { get; set; }

        [JsonProperty(PropertyName = "externalContext")]
        public Externalcontext ExternalContext { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Non-nullable, so a missing field leaves DateTime.MinValue, while an explicit JSON null
        /// makes Json.NET throw.
        /// </summary>
        [JsonProperty(PropertyName = "incomingTime")]
        public System.DateTime IncomingTime { get; set; }

        [JsonProperty(PropertyName = "innerID")]
        public string InnerID { get; set; }

        [JsonProperty(PropertyName = "launchType")]
        public int LaunchType { get; set; }

        [JsonProperty(PropertyName = "meaningfulResponse")]
        public bool MeaningfulResponse { get; set; }

        [JsonProperty(PropertyName = "parameters")]
        public object[] Parameters { get; set; }

        [JsonProperty(PropertyName = "privateData")]
        public object PrivateData { get; set; }

        [JsonProperty(PropertyName = "taskID")]
        public string TaskID { get; set; }

        [JsonProperty(PropertyName = "unitedID")]
        public string UnitedID { get; set; }
    }

    public class Cancellationtoken
    {
        [JsonProperty(PropertyName = "canBeCanceled")]
        public bool CanBeCanceled { get; set; }

        [JsonProperty(PropertyName = "isCancellationRequested")]
        public bool IsCancellationRequested { get; set; }

        [JsonProperty(PropertyName = "waitHandle")]
        public Waithandle WaitHandle { get; set; }
    }

    public class Waithandle
    {
        [JsonProperty(PropertyName = "handle")]
        public Handle Handle { get; set; }

        [JsonProperty(PropertyName = "safeWaitHandle")]
        public Safewaithandle SafeWaitHandle { get; set; }
    }

    public class Handle
    {
        [JsonProperty(PropertyName = "value")]
        public int Value { get; set; }
    }

    public class Safewaithandle
    {
        /// <summary>
        /// The explicit JSON names set the field names, so the lowercase C# property names have no
        /// effect on the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "isClosed")]
        public bool isClosed { get; set; }

        [JsonProperty(PropertyName = "isInvalid")]
        public bool isInvalid { get; set; }
    }

    /// <summary>
    /// Has no members, so any object under "externalContext" deserializes to an empty instance.
    /// </summary>
    public class Externalcontext
    {
    }

}
