/*
 * Converts any exception into a ProblemException for the host. A RootException keeps its own code;
 * it is classed as a permission denial when it is a ReadOnlyException or
 * PowerShellNotAllowedException, and as an execution failure otherwise. Every other exception gets
 * code 5000 and the execution failure type. The original exception is kept as the inner exception,
 * and a null message becomes empty.
 */
using System;
using CYRORIO.Root;
using CYRORIO.Plugin.Commands;
using CYRORIO.Utils.Exceptions;


namespace CYRORIO.DataProvider
{
    public class ExceptionHandlers : Common
    {
        public ExceptionHandlers(Common root) : base(root) { }

        public ProblemException CreateProblemException(System.Exception exception)
        {
            if (exception is RootException)
            {
                return new ProblemException((exception as RootException).Code,
                    "",
                    exception.Message ?? ""
                    , null,
                    null,
                    null,
                    priority: ProblemPriority.FIX_AS_SOON_AS_POSSIBLE,
                    knownType:
                    exception is ReadOnlyException ||
                    exception is PowerShellNotAllowedException ?
                    ProblemKnownType.COMMAND_PERMISSIONS_DENCIDE
                    : ProblemKnownType.COMMAND_EXECUTION_FAILURE,
                    instance: null,
                    solutions:null,
                    innerException: exception);
            }
            

            return new ProblemException(5000,
                    "",
                    exception.Message ?? ""
                    , null,
                    null,
                    null,
                    priority: ProblemPriority.FIX_AS_SOON_AS_POSSIBLE,
                    knownType: ProblemKnownType.COMMAND_EXECUTION_FAILURE,
                    instance: null,
                    solutions:null,
                    innerException: exception);
        }

        public void ThrowProblemException(System.Exception exception)
        {
            // Never returns normally; callers rely on this to leave their catch block.
            throw CreateProblemException(exception);
        }
    }
}
