/*
 * Immutable pair of a token and its TokenType, set only through the constructor;
 * RevokeObjectGrantsRequest lists these as grants to skip.
 */
using SELLARIO.Identity.Common.Enums;
namespace SELLARIO.Identity.Common.Protocol.Dto.Authentication
{
    public class ExceptionGrant
    {
        public ExceptionGrant(string token, TokenType type)
        {
            Token = token;
            Type = type;
        }

        public string Token { get; }

        public TokenType Type { get; }
    }
}
