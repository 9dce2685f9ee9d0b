/*
 * Request carrying a grant id and a subject id, both as settable strings.
 */
namespace SELLARIO.Identity.Common.Protocol.Dto.Authentication
{
    public sealed class GetSubjectGrantRequest
    {
        public string GrantId { get; set; }
        public string SubjectId { get; set; }
    }
}
