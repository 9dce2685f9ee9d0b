namespace CYRORIO.Plugin.Base.Models
{
    /// <summary>
    /// Used to send a message to a channel about the current plugin task
    /// We recommend use the ChannelMessage to provide a clean message about the progress and the ChannelData to send JSON related to the process
    /// </summary>
    public class ReportChannelMessage : ReportMessageBase
    {
        /// <summary>
        /// Create a message instance to send to a channel
        /// </summary>
        /// <param name="taskGuid">Refers to same guid that has been used to send the initial request</param>
        /// <param name="channelId">Channel id to who will be sent his data</param>
        /// <param name="channelMessage">Message that will be sent to the channel</param>
        /// <param name="channelData">Message data in JSON format that will be sent to the channel</param>
        public ReportChannelMessage(Guid taskGuid, string? channelId, string channelMessage, string? channelData = null)
            : base(taskGuid)
        {
            // A null channel id is allowed; ConvertToMessage carries it over as is, so whoever
            // sends the report has to decide what a missing channel means.
            ChannelId = channelId;
            ChannelMessage = channelMessage;
            ChannelData = channelData;
        }
        /// <summary>
        /// Identifier of the channel related to the task being sent to CYRORIO Agent Service
        /// </summary>
        public string? ChannelId { get; set; }

        /// <summary>
        /// Human friendly message to be sent to the channel for be displayed
        /// </summary>
        public string ChannelMessage { get; set; }

        /// <summary>
        /// Your plugin own JSON data with all information that you might need about your current process
        /// </summary>
        public string? ChannelData { get; set; }

        /// <summary>
        /// Converts the current instance to a default message to be sent to overall processing queue
        /// </summary>
        /// <returns></returns>
        public ReportMessage ConvertToMessage()
        {
            // Message is passed as null, so ReportMessage falls back to ChannelMessage as the
            // channel text; progress is 0 and actions are off, so the result is a plain progress
            // entry with the same channel fields.
            return new ReportMessage(this.TaskGuid, null, 0, false, this.ChannelId, this.ChannelMessage, this.ChannelData);
        }
    }
}
