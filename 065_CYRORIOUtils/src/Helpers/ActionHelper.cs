/*
 * Runs a callback and passes any exception it throws to logger.Error instead of rethrowing, so the
 * caller carries on without seeing the failure.
 */
using Microsoft.Extensions.Logging;

namespace CYRORIO.Utils.Helpers;

public static class ActionHelper
{
    public static void ExecWithIgnoreException(Action action, ILogger logger)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            logger.Error(e);
        }
    }

    public static async Task ExecWithIgnoreExceptionAsync(Func<Task> action, ILogger logger)
    {
        try
        {
            // Awaiting inside the try also catches faults of the returned task, so the outer task
            // still completes normally.
            await action();
        }
        catch (Exception e)
        {
            logger.Error(e);
        }
    }
}
