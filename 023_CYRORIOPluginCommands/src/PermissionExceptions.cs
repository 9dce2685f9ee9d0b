using System;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.Plugin.Commands
{
    [ExceptionClass("Common commands for all plugins", 5001, "The agent is in read-only mode")]
    public class ReadOnlyException : RootException
    {
        public ReadOnlyException(string information, Exception ex = null) : base(
            5001, $"The agent is in read-only mode. {information}", ex)
        {
        }
    }

    [ExceptionClass("Common commands for all plugins", 5002, "PowerShell is not allowed")]
    public class PowerShellNotAllowedException : RootException
    {
        public PowerShellNotAllowedException(string information, Exception ex = null) : base(
            5002, $"PowerShell is not allowed. {information}", ex)
        {
        }
    }

    [ExceptionClass("Common commands for all plugins", 5003, "Access denied")]
    public class AccessDeniedException : RootException
    {
        public AccessDeniedException(string information, Exception ex = null) : base(
            5003, $"Access denied. {information}", ex)
        {
        }
    }

    [ExceptionClass("Common commands for all plugins", 5004, "Parameter not found")]
    public class ParameterNotFoundException : RootException
    {
        public ParameterNotFoundException(string information, Exception ex = null) : base(
            5004, $"Parameter not found. {information}", ex)
        {
        }
    }

    [ExceptionClass("Common commands for all plugins", 5005, "Incorrect parameter format")]
    public class IncorrectParameterFormatException : RootException
    {
        public IncorrectParameterFormatException(string information, Exception ex = null) : base(
            5005, $"Incorrect parameter format. {information}", ex)
        {
        }
    }
}
