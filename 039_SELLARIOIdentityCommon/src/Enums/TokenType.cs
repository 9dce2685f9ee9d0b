/*
 * Kinds of token; Unknown = 0 is what an unset field holds.
 */
namespace SELLARIO.Identity.Common.Enums
{
    public enum TokenType
    {
        Unknown = 0,
        Jwt = 1,
        Reference = 2,
        Refresh = 3
    }
}
