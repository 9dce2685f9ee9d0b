/*
 * Builds the message text sent with a feedback report. When recipient appending is on, the chosen
 * recipients are turned into JSON, encoded as UTF-8 Base64, wrapped in a recepients tag and placed
 * before the user's text.
 */
using Newtonsoft.Json;
using CYRORIO.Agent.Feedback.Models;
using System;
using System.Collections.Generic;
using System.Text;

namespace CYRORIO.Agent.Common.Models
{
    public class FeedbackConfig
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool SendToSupport { get; set; }
        public bool SendToEmail { get; set; }
        public string Text { get; set; }
        public bool IncludeEventLogs { get; set; }
        public long MaxFileLength { get; set; }
        public bool AppendRecipients { get; set; }

        public string CreateMessageText()
        {
            // With appending off, the text goes out unchanged and Email is never read.
            if (!AppendRecipients)
            {
                return Text;
            }

            var issueRecepientsParameters = new IssueRecepientsParameters()
            {
                SendToCustomEmail = SendToEmail,
                SendToSupport = SendToSupport,
            };
            if (SendToEmail)
            {
                // Splits on commas only, without trimming, so "first, second" yields "first" and "
                // second".
                issueRecepientsParameters.CustomEmails.AddRange(Email.Split(','));
            }

            var tooltipBase64Data = Convert.ToBase64String(
                Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(issueRecepientsParameters)));
            var tooltipData = $"<recepients>{tooltipBase64Data}</recepients>";
            return tooltipData + Text;
        }
    }
}
