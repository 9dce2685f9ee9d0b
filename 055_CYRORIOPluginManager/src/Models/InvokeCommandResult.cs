/*
 * Carries a command invocation's outcome: the task Guid, whether async mode was used, the result
 * text, and an error flag with an optional exception. Both error fields default to no error.
 */
using System;

namespace CYRORIO.Plugin.Manager.Models
{
    public class InvokeCommandResult
    {
        public InvokeCommandResult(Guid? taskGuid, bool asyncMode, string result, bool error = false, Exception exception = null)
        {
            TaskGuid = taskGuid;
            AsyncMode = asyncMode;
            Result = result;
            Error = error;
            Exception = exception;
        }

        public Guid? TaskGuid { get; private set; }
        public bool AsyncMode { get; private set; }
        public string Result { get; private set; }
        public bool Error { get; private set; }
        public Exception Exception { get; private set; }
    }
}
