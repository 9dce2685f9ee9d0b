/*
 * Holds the constants and checks that the sender and receiver of a user issue share: the pipe
 * name, limits on description and evidence size, and the evidence kinds. The header length adds
 * field widths of 16, 1, 4 and 8 bytes, 29 in all.
 */
namespace Cyrorio.Contracts
{
    public enum IssueEvidence : byte
    {
        None,
        Screenshot,
        Recording
    }

    public static class UserIssueProtocol
    {
        public const string PipeName = "Keystone.Cyrorio.UserIssues.v1";
        public const int DescriptionLimit = 500;
        public const int EvidenceLimit = 16 * 1024 * 1024;
        public const int RecordingSeconds = 30;
        public const int HeaderLength = 16 + 1 + 4 + 8;

        /// <summary>
        /// None accepts only length 0. Screenshot and Recording accept 12 through 16,777,216 bytes
        /// inclusive. Any other enum value is rejected.
        /// </summary>
        public static bool IsValidEvidence(IssueEvidence kind, long length)
        {
            switch (kind)
            {
                case IssueEvidence.None:
                    return length == 0;
                case IssueEvidence.Screenshot:
                case IssueEvidence.Recording:
                    return length >= 12 && length <= EvidenceLimit;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Any kind other than Recording maps to PNG, so None gets the PNG media type too.
        /// </summary>
        public static string MediaType(IssueEvidence kind)
        {
            return kind == IssueEvidence.Recording ? "video/mp4" : "image/png";
        }

        public static string FileName(IssueEvidence kind)
        {
            return kind == IssueEvidence.Recording ? "recording.mp4" : "screenshot.png";
        }
    }
}
