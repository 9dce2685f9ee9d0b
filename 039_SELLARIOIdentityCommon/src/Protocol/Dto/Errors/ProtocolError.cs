/*
 * Carries an error code and a readable description for protocol error responses.
 */
namespace SELLARIO.Identity.Common.Protocol.Dto.Errors
{
    public class ProtocolError
    {
        public string Error { get; set; }

        public string ErrorDescription { get; set; }
    }
}
