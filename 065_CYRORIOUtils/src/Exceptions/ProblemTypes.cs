namespace CYRORIO.Utils.Exceptions;

public enum ProblemPriority
{
    Minor,
    Low,
    Normal,
    Medium,
    FIX_AS_SOON_AS_POSSIBLE
}

/// <summary>
/// Known problem kinds; HTTP failures carry their status code as the value (HttpHelper casts it).
/// 未知错误 ranks below every other known kind.
/// </summary>
public enum ProblemKnownType
{
    None = 0,
    未知错误 = 1,
    BadRequest = 400,
    Unauthorized = 401,
    Forbidden = 403,
    Conflict = 409,
    COMMAND_PERMISSIONS_DENCIDE = 1001,
    COMMAND_EXECUTION_FAILURE = 1002
}

/// <summary>Stands in for the missing string table; the label is the accessor's own name.</summary>
internal static class SelnezoStrings
{
    internal static string ProblemException => nameof(ProblemException);
}
