/*
 * Exceptions for the "update" plugin with codes 5051 to 5060, covering download, install and
 * uninstall failures, missing or damaged update lists, network trouble, and a missing or stopped
 * update service. Each passes its code and fixed sentence to RootException and keeps the optional
 * inner exception, so the underlying failure stays reachable through InnerException.
 */
using System;

using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.Plugin.Commands
{
    [ExceptionClass("update", 5051, "Error on downloading the update")]
    public class UpdateDownloadException : RootException
    {
        public UpdateDownloadException(string information, Exception ex = null) : base(
            5051, $"Error on downloading the update.", ex)
        {
        }
    }

    [ExceptionClass("update", 5052, "Error on installing the update")]
    public class UpdateInstallationException : RootException
    {
        public UpdateInstallationException(string information, Exception ex = null) : base(
            5052, $"Error on installing the update.", ex)
        {
        }
    }

    /// <summary>
    /// Three codes report absent updates: 5053 for none found, 5056 for no installed updates and
    /// 5057 for no available updates. Callers can tell these cases apart by Code.
    /// </summary>
    [ExceptionClass("update", 5053, "No updates are found")]
    public class UpdatesNotFoundException : RootException
    {
        public UpdatesNotFoundException(string information, Exception ex = null) : base(
            5053, $"No updates are found. {information}", ex)
        {
        }
    }

    /// <summary>
    /// Code 5054 uses one code for both a corrupted list and an empty list.
    /// </summary>
    [ExceptionClass("update", 5054, "The updates list is corrupted or empty")]
    public class UpdatesListErrorException : RootException
    {
        public UpdatesListErrorException(string information, Exception ex = null) : base(
            5054, $"The updates list is corrupted or empty. {information}", ex)
        {
        }
    }

    /// <summary>
    /// Code 5055 pairs this type with the message about a missing or unstable network connection.
    /// </summary>
    [ExceptionClass("update", 5055, "No network connection or network connection is unstable")]
    public class GetUpdateInfoException : RootException
    {
        public GetUpdateInfoException(string information, Exception ex = null) : base(
            5055, $"No network connection or network connection is unstable. {information}", ex)
        {
        }
    }

    [ExceptionClass("update", 5056, "Installed updates are not found")]
    public class InstalledUpdatesNotFoundException : RootException
    {
        public InstalledUpdatesNotFoundException(string information, Exception ex = null) : base(
            5056, $"Installed updates are not found. {information}", ex)
        {
        }
    }

    [ExceptionClass("update", 5057, "No available updates are found")]
    public class AvailableUpdatesNotFoundException : RootException
    {
        public AvailableUpdatesNotFoundException(string information, Exception ex = null) : base(
            5057, $"No available updates are found. {information}", ex)
        {
        }
    }

    /// <summary>
    /// Code 5058 reports an update that is not installed, while 5059 covers a failure during
    /// uninstall; both add the caller's information after the fixed sentence.
    /// </summary>
    [ExceptionClass("update", 5058, "The update is not installed")]
    public class UpdateNotInstalledException : RootException
    {
        public UpdateNotInstalledException(string information, Exception ex = null) : base(
            5058, $"The update is not installed. {information}", ex)
        {
        }
    }

    [ExceptionClass("update", 5059, "An error occurred while uninstalling the update")]
    public class UpdateUnInstallException : RootException
    {
        public UpdateUnInstallException(string information, Exception ex = null) : base(
            5059, $"An error occurred while uninstalling the update. {information}", ex)
        {
        }
    }

    /// <summary>
    /// Code 5060 covers both a missing and a stopped update service, so the information text has to
    /// say which.
    /// </summary>
    [ExceptionClass("update", 5060, "Update service not found or stopped")]
    public class UpdateServiceException : RootException
    {
        public UpdateServiceException(string information, Exception ex = null) : base(
            5060, $"Update service not found or stopped. {information}", ex)
        {
        }

    }
}
