/*
 * Exception with code 5051 under the "antivirus" plugin name for a failed AMSI initialization; it
 * puts that text before the caller's information.
 */
using System;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.Plugin.Commands.Exceptions
{
    [ExceptionClass("antivirus", 5051, " Cannot initialize AMSI")]
    public class AMSIInitializationErrorException : RootException
    {
        public AMSIInitializationErrorException(string information, Exception ex = null) : base(
            5051, $" Cannot initialize AMSI. {information}", ex)
        {
        }
    }
}
