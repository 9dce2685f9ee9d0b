namespace CYRORIO.Plugin.Base.Models
{
    /// <summary>
    /// Used to send a failure result to the host when a command task finish with a failure result
    /// </summary>
    /// <remarks>
    /// We recommend use the Error to send back a human friendly description of the error that went wrong, 
    /// the Result should contain a JSON data if there is something else that might need to process on the return
    /// </remarks>
    public class ReportFailureResult : ReportMessage
    {
        /// <summary>
        /// Creates an instance of a failure result to be sent back to the host
        /// </summary>
        /// <param name="taskGuid">Refers to same guid that has been used to send the initial request</param>
        /// <param name="error">Human friendly message of what went wrong</param>
        /// <param name="result">Result JSON data return in case something need to processed back</param>
        /// <param name="message">Human friendly message of what went wrong, will be used if the channelMessage is not defined</param>
        /// <param name="actions">If the actions should be triggered by the CYRORIO</param>
        /// <param name="channelId">Channel id to who will be sent this data</param>
        /// <param name="channelMessage">Message that will be sent to the channel</param>
        /// <param name="channelData">Message data in JSON format that will be sent to the channel</param>
        public ReportFailureResult(Guid taskGuid, string error, string result, string message = "Operation failure", bool actions = false, string? channelId = null, string? channelMessage = null, string? channelData = null)
            : base(taskGuid, message, 100, actions, channelId, channelMessage, channelData)
        {
            // Progress is always fixed at 100 by the base call, so a failure report also marks the
            // task as finished.
            this.Error = error;
            // Result is stored as given, so a caller has to supply a value, even an empty JSON
            // object, because the constructor has no default for it.
            this.Result = result;
        }

        /// <summary>
        /// Error message returned by the task that failed
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Result processed by the plugin in JSON
        /// </summary>
        public string Result { get; set; }
    }
}
