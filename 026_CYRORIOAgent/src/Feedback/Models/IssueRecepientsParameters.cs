/*
 * Carries the recipient flags and address lists that are serialized to JSON when a feedback
 * message gets its recipients prefix.
 */
using System.Collections.Generic;

namespace CYRORIO.Agent.Feedback.Models
{
    public class IssueRecepientsParameters
    {
        /// <summary>
        /// Starting the lists empty lets callers use AddRange at once without a null check.
        /// </summary>
        public IssueRecepientsParameters()
        {
            SendToSupport = false;
            SendToProvider = false;
            SendToCustomEmail = false;

            CustomEmails = new List<string>();
            SuperadminEmails = new List<string>();
        }

        public bool SendToSupport { get; set; }
        public bool SendToProvider { get; set; }
        public bool SendToCustomEmail { get; set; }
        public bool SendToSuperAdmin { get; set; }
        public List<string> CustomEmails;
        public List<string> SuperadminEmails;
    }
}
