using System;
using CYRORIO.TrayApp;
using CYRORIO.Utils.Helpers;

namespace TorbeRo.Base.CommandLine
{
    /// <summary>
    /// Every message goes both to the user, through the console or the JSON/XML error object, and
    /// to the program log.
    /// </summary>
    public static class ErrorHandler
    {
        /// <summary>
        /// Write custom message for error
        /// </summary>
        /// <param name="warning">warning message flag</param>
        /// <param name="message">The string to be printed.</param>
        /// <param name="args">Arguments to print format string</param>
        private static void Write(bool warning,
                                 string message,
                                 params string[] args)

        {
            string notification;
            notification = string.Format(message, args);

            WriteUserMessage(warning, notification);

            if (warning == true)
                Program.Logger.Warning(notification);
            else
                Program.Logger.Error(notification, null, null, true);
        }

        /// <summary>
        /// Write Exception as error to console output
        /// </summary>
        /// <param name="ex">Exception</param>
        public static void WriteError(Exception ex)
        {
            WriteUserMessage(false, ex.Message);
            Program.Logger.Error(ex, ex.Message, null, null, true);
        }

        /// <summary>
        ///  Write error message. 
        /// </summary>
        /// <param name="message">The string to be printed.</param>
        /// <param name="args">Arguments to print format string</param>
        public static void WriteError(string message,
                                      params string[] args)
        {
            Write(false, message, args);
        }

        /// <summary>
        ///  Write not critical error message. 
        /// </summary>
        /// <param name="message">The string to be printed.</param>
        /// <param name="args">Arguments to print format string</param>
        public static void WriteNotCriticalError(string message,
                                                 params string[] args)
        {
            Write(false, message, args);
        }

        /// <summary>
        /// Prints error or warning message, depending on parameter warning, using predefined
        /// prefix for each message.
        /// </summary>
        /// <param name="warning">Determines whether message should be treated as a warning.</param>
        /// <param name="notification">The string which is to be printed.</param>
        private static void WriteUserMessage(bool warning, string notification)
        {
            if (JsonXml.JsonXmlIsSet == false)
            {
                Console.WriteLine("{0}: {1}", warning ? "Warning" : "Error", notification);
                return;
            }

            if (warning)
                JsonXml.ErrorOutputJsonXmlObject.AddWarningNotification(notification);
            else
                JsonXml.ErrorOutputJsonXmlObject.AddErrorNotification(notification);
        }

        /// <summary>
        /// Write warning message. 
        /// </summary>
        /// <param name="message">The string to be printed.</param>
        /// <param name="args">Arguments to print format string</param>
        public static void WriteWarning(string message,
                                        params string[] args)
        {
            Write(true, message, args);
        }
    }
}
