/*
 * Exception with code 5051 under the "runtime" plugin name; its message is "Cannot start a process
 * under the current user" followed by the caller's information.
 */
using CYRORIO.Plugin.Commands.Model;
using System;

namespace CYRORIO.Plugin.Commands
{
    [ExceptionClass("runtime", 5051, "Cannot start a process under the current user")]
    public class StartProcessAsCurrentUserErrorException : RootException
    {
        public StartProcessAsCurrentUserErrorException(string information, Exception ex = null) : base(
            5051, $"Cannot start a process under the current user. {information}", ex)
        {
        }
    }
}
