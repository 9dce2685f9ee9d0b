namespace CYRORIO.Plugin.Base.Models
{
    /// <summary>
    /// Used to send a success result to the host when a command task finish with a success result
    /// </summary>
    /// <remarks>
    /// The Result should contain a JSON data if there is something else that might need to process on the return
    /// </remarks>
    public class ReportSuccessResult : ReportMessage
    {
        /// <summary>
        /// Creates an instance of a success result to be sent back to the host
        /// </summary>
        /// <param name="taskGuid">Refers to same guid that has been used to send the initial request</param>
        /// <param name="result">Result JSON data return in case something need to processed back, can be null</param>
        /// <param name="message">Human friendly message of the outcome, will be used if the channelMessage is not defined (optional)</param>
        /// <param name="actions">If the actions should be triggered by the CYRORIO</param>
        /// <param name="channelId">Channel id to who will be sent his data (optional)</param>
        /// <param name="channelMessage">Message that will be sent to the channel (optional)</param>
        /// <param name="channelData">Message data in JSON format that will be sent to the channel (optional)</param>
        public ReportSuccessResult(Guid taskGuid, string result, string message = "Operation completed", bool actions = false, string? channelId = null, string? channelMessage = null, string? channelData = null)
            : base(taskGuid, message, 100, actions, channelId, channelMessage, channelData)
        {
            // Progress is always 100 from the base call; result may be null even though the
            // parameter is typed as non-nullable.
            this.Result = result;
        }

        /// <summary>
        /// Result processed by the plugin in JSON
        /// </summary>
        public string? Result { get; set; }
    }
}
