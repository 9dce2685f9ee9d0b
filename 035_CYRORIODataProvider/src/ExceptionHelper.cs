/*
 * Turns any exception into a medium-priority ProblemException, passing the original exception
 * along and using an empty string when its message is null.
 */
using System;
using CYRORIO.Plugin.Commands;
using CYRORIO.Utils.Exceptions;

namespace CYRORIO.DataProvider;

internal static class ExceptionHelper
{
    public static ProblemException CreateProblemException(Exception exception)
    {
        // A RootException keeps its own code. Read-only and PowerShell-not-allowed errors map to
        // Forbidden, and every other RootException maps to Conflict.
        if (exception is RootException rootException)
            return new ProblemException(rootException.Code, "", exception.Message ?? "",
                null, null, null, ProblemPriority.Medium,
                exception is ReadOnlyException or
                    PowerShellNotAllowedException
                    ? ProblemKnownType.Forbidden
                    : ProblemKnownType.Conflict, null, null, exception);
        // Any other exception gets the fixed code 5000 and Conflict.
        return new ProblemException(5000, "", exception.Message ?? "",
            null, null, null, ProblemPriority.Medium,
            ProblemKnownType.Conflict, null, null, exception);
    }
}
