/*
 * Exceptions for the "hyperv" plugin with codes 5051 to 5053, covering Hyper-V missing, its
 * service missing and its service stopped; each puts a fixed sentence before the caller's
 * information. Code 5051 is also used under other plugin names in this document, so the number
 * alone does not identify the exception.
 */
using System;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.Plugin.Commands.Exceptions
{
    [ExceptionClass("hyperv", 5051, "HyperV is not found")]
    public class HyperVNotFoundException : RootException
    {
        public HyperVNotFoundException(string information, Exception ex = null) : base(
            5051, $"HyperV is not found. {information}", ex)
        {
        }
    }

    [ExceptionClass("hyperv", 5052, "HyperV service is not found")]
    public class HyperVServiceNotFoundException : RootException
    {
        public HyperVServiceNotFoundException(string information, Exception ex = null) : base(
            5052, $"HyperV service is not found. {information}", ex)
        {
        }
    }

    [ExceptionClass("hyperv", 5053, "HyperV service is not running")]
    public class HyperVServiceNotRunningException : RootException
    {
        public HyperVServiceNotRunningException(string information, Exception ex = null) : base(
            5053, $"HyperV service is not running. {information}", ex)
        {
        }
    }
}
