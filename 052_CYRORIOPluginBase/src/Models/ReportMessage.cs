namespace CYRORIO.Plugin.Base.Models
{
    /// <summary>
    /// Used to send a generic message about the current process progress, but not neccessary will be sent back to the channel
    /// </summary>
    /// <remarks>
    /// This report can be send back to CYRORIO Agent as a message to be processed by the main log and return overall progress 
    /// to the CYRORIO, the message should not contain an info that will be sent back to a channel on CYRORIO
    /// </remarks>
    public class ReportMessage : ReportChannelMessage
    {
        /// <summary>
        /// Create a message instance to send progress to the CYRORIO log
        /// </summary>
        /// <param name="taskGuid">Refers to same guid that has been used to send the initial request</param>
        /// <param name="message">Human friendly message of what is going on in the process</param>
        /// <param name="progress">Percentage of overall progress of the process (optional)</param>
        /// <param name="actions">If the actions should be triggered by the CYRORIO (optional)</param>
        /// <param name="channelId">Channel id to who will be sent his data (optional)</param>
        /// <param name="channelMessage">Message that will be sent to the channel (optional)</param>
        /// <param name="channelData">Message data in JSON format that will be sent to the channel (optional)</param>
        public ReportMessage(Guid taskGuid, string? message, byte progress = 0, bool actions = false, string? channelId = null, string? channelMessage = null, string? channelData = null)
            : base(taskGuid, channelId, string.IsNullOrWhiteSpace(channelMessage) ? message! : channelMessage, channelData)
        {
            // When channelMessage is null, empty or whitespace, the base receives message instead;
            // if both are null, ChannelMessage ends up null despite its non-nullable type.
            this.Message = message;
            // Progress is a byte, so values run from 0 to 255 and nothing here limits them to 100;
            // the result classes always pass 100.
            this.Progress = progress;
            this.Actions = actions;
        }

        /// <summary>
        /// Human friendly message of what is going on in the process
        /// </summary>
        public string? Message { get; set; }

        /// <summary>
        /// Percentage of overall progress of the process
        /// </summary>
        public byte Progress { get; set; } = 0;

        /// <summary>
        /// If the actions should be triggered by the CYRORIO
        /// </summary>
        public bool Actions { get; set; } = false;
    }
}
