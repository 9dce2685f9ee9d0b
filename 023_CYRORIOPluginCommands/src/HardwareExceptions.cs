/*
 * Exceptions for the "hddsmart" plugin, the name HDDSmartCommand declares, with codes 5051 to 5053
 * for failing to read S.M.A.R.T. data, failing to read its registers, and failing to convert a hex
 * value. Each puts its fixed sentence before the caller's information and keeps the optional inner
 * exception.
 */
using CYRORIO.Plugin.Commands.Model;
using System;

namespace CYRORIO.Plugin.Commands
{
    [ExceptionClass("hddsmart", 5051, "An error occurred while retrieving S.M.A.R.T. data for one or more drives")]
    public class ErrorRetrievingSmartDataException : RootException
    {
        public ErrorRetrievingSmartDataException(string information, Exception ex = null) : base(
            5051, $"An error occurred while retrieving S.M.A.R.T. data for one or more drives. {information}", ex)
        {
        }
    }

    [ExceptionClass("hddsmart", 5052, "Failed to get S.M.A.R.T. registers")]
    public class GetSmartRegistersFailedException : RootException
    {
        public GetSmartRegistersFailedException(string information, Exception ex = null) : base(
            5052, $"Failed to get S.M.A.R.T. registers. {information}", ex)
        {
        }
    }

    [ExceptionClass("hddsmart", 5053, "Cannot convert the S.M.A.R.T HEX value")]
    public class ConvertingHexValueErrorException : RootException
    {
        public ConvertingHexValueErrorException(string information, Exception ex = null) : base(
            5053, $"Cannot convert the S.M.A.R.T HEX value. {information}", ex)
        {
        }
    }
}
