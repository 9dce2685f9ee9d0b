/*
 * Exceptions for failures common to all plugins, each pairing a RootException code from 5016 to
 * 5023 with a fixed sentence. Each constructor puts its sentence before the caller's information
 * and passes the optional inner exception through, and the ExceptionClass attribute repeats the
 * same code and text as metadata. For example, new IncorrectFormatException("x") has Code 5016 and
 * Message "The input parameter string is not in the correct format. x".
 */
using System;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.Plugin.Commands
{
    [ExceptionClass("Common commands for all plugins", 5016, "The input parameter string is not in the correct format")]
    public class IncorrectFormatException : RootException
    {
        public IncorrectFormatException(string information, Exception ex = null) : base(
            5016,
            $"The input parameter string is not in the correct format. {information}", ex)
        {
        }
    }

    [ExceptionClass("Common commands for all plugins", 5017, "The settings are not initialized")]
    public class SettingsInitializedException : RootException
    {
        public SettingsInitializedException(string information, Exception ex = null) : base(
            5017, $"The settings are not initialized. {information}", ex)
        {
        }
    }

    /// <summary>
    /// Every class here passes RootException the same code its attribute declares; a new class must
    /// do the same, or its metadata and its runtime Code will disagree.
    /// </summary>
    [ExceptionClass("Common commands for all plugins", 5018, "Command ID are not registered")]
    public class CommandIDNotRegisteredException : RootException
    {
        public CommandIDNotRegisteredException(string information, Exception ex = null) : base(
            5018, $"Command ID are not registered. {information}", ex)
        {
        }
    }

    [ExceptionClass("Common commands for all plugins", 5019, "Wrong data format")]
    public class WrongDataFormatException : RootException
    {
        public WrongDataFormatException(string information, Exception ex = null) : base(
            5019, $"Wrong data format. {information}", ex)
        {
        }
    }

    [ExceptionClass("Common commands for all plugins", 5020, "Initialization is not completed")]
    public class InitializationNotCompletedException : RootException
    {
        public InitializationNotCompletedException(string information, Exception ex = null) : base(
            5020, $"Initialization is not completed. {information}", ex)
        {
            ;
        }
    }

    [ExceptionClass("Common commands for all plugins", 5021, "Previous task not completed")]
    public class PreviousTaskNotCompletedException : RootException
    {
        /// <summary>
        /// Information defaults to an empty string, so the parameterless form gives "Previous task
        /// not completed. " with a trailing space.
        /// </summary>
        public PreviousTaskNotCompletedException(string information = "", Exception ex = null) : base(
            5021, $"Previous task not completed. {information}", ex)
        {
            ;
        }
    }


    [ExceptionClass("Common commands for all plugins", 5022, "Policy data is not found")]
    public class PolicyDataNotFoundException : RootException
    {
        public PolicyDataNotFoundException(string information, Exception ex = null) : base(
            5022, $"Policy data is not found. {information}", ex)
        {
            ;
        }
    }

    [ExceptionClass("Common commands for all plugins", 5023, "Policy data serialization error")]
    public class PolicyDataSerializationException : RootException
    {
        public PolicyDataSerializationException(string information, Exception ex = null) : base(
            5023, $"Policy data serialization error. {information}", ex)
        {
            ;
        }
    }
}
