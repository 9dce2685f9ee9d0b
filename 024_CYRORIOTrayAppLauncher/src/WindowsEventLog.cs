/*
 * Writes event log entries by starting eventcreate.exe from the system directory, one process per
 * entry, rather than through the EventLog API. The public Error, Information and Warning overloads
 * only settle the text, merging an exception through FormatException or turning null into "". They
 * then pass it to WriteToLog with the matching entry type. WriteToLog builds the command line,
 * starts it hidden without waiting and swallows any failure.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;

namespace CYRORIO.TrayAppLauncher
{
    public static class WindowsEventLog
    {
        public const string ApplicationLogName = "Application";

        [SupportedOSPlatform("windows")]
        public static void Error(Exception ex, string message = null, string source = "", string logName = "Application")
        {
            message = FormatException(ex, message);
            WriteError(message, source, logName);
        }

        [SupportedOSPlatform("windows")]
        public static void Error(string message, string source = "", string logName = "Application")
        {
            WriteError(message ?? "", source, logName);
        }

        [SupportedOSPlatform("windows")]
        public static void Information(Exception ex, string message = null, string source = "", string logName = "Application")
        {
            message = FormatException(ex, message);
            WriteInformation(message, source, logName);
        }

        [SupportedOSPlatform("windows")]
        public static void Information(string message, string source = "", string logName = "Application")
        {
            WriteInformation(message ?? "", source, logName);
        }

        [SupportedOSPlatform("windows")]
        public static void Warning(Exception ex, string message = null, string source = "", string logName = "Application")
        {
            message = FormatException(ex, message);
            WriteWarning(message, source, logName);
        }

        [SupportedOSPlatform("windows")]
        public static void Warning(string message, string source = "", string logName = "Application")
        {
            WriteWarning(message ?? "", source, logName);
        }

        /// <summary>
        /// Example: message "[Launcher] boom" with ex.Message "disk full" gives "[Launcher] boom
        /// ERROR: disk full". A blank message gives just "disk full". A message that already
        /// contains ex.Message, as the callers in Launcher and Program build it, is returned as is.
        /// </summary>
        private static string FormatException(Exception ex, string message)
        {
            if (ex != null && string.IsNullOrWhiteSpace(message))
            {
                return ex.Message;
            }
            if (ex != null && !message.Contains(ex.Message))
            {
                return message + " ERROR: " + ex.Message;
            }
            return message;
        }

        [SupportedOSPlatform("windows")]
        private static void WriteError(string message, string source = "", string logName = "Application")
        {
            WriteToLog(message, logName, source, EventLogEntryType.Error);
        }

        [SupportedOSPlatform("windows")]
        private static void WriteInformation(string message, string source = "", string logName = "Application")
        {
            WriteToLog(message, logName, source, EventLogEntryType.Information);
        }

        [SupportedOSPlatform("windows")]
        private static void WriteWarning(string message, string source = "", string logName = "Application")
        {
            WriteToLog(message, logName, source, EventLogEntryType.Warning);
        }

        [SupportedOSPlatform("windows")]
        private static void WriteToLog(string message, string logName = "Application", string source = "", EventLogEntryType type = EventLogEntryType.Information)
        {
            try
            {
                string description = GetEnumDescription(type);
                // The event ID is fixed at 100, and only source and text are quoted. A null source
                // or message becomes empty text here, because interpolating null yields "".
                string eventLogSource = $"/T {description} /L {EscapeArgument(logName)} /ID 100 /SO \"{EscapeArgument(source)}\" /D \"{EscapeArgument(message)}\"";
                Process.Start(new ProcessStartInfo
                {
                    FileName = Path.Combine(Environment.SystemDirectory, "eventcreate.exe"),
                    Arguments = eventLogSource,
                    UseShellExecute = true,
                    LoadUserProfile = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Double quotes become single quotes so they can't close the quoted argument early.
        /// Trailing backslashes are trimmed because a backslash before a closing quote would escape
        /// it, so C:\logs\ becomes C:\logs.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Replace("\"", "'").TrimEnd('\\');
        }

        /// <summary>
        /// Reads the member's first DescriptionAttribute, falling back to its name; Warning gives
        /// "WARNING".
        /// </summary>
        private static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute[] array = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), inherit: false);
            if (array != null && array.Length != 0)
            {
                return array[0].Description;
            }
            return value.ToString();
        }
    }

    /// <summary>
    /// This enum is the one used above, since a type in the enclosing namespace wins over one
    /// imported by using. Its Description text is what goes after /T.
    /// </summary>
    internal enum EventLogEntryType
    {
        [Description("ERROR")]
        Error = 1,
        [Description("WARNING")]
        Warning,
        [Description("INFORMATION")]
        Information = 4,
        [Description("SUCCESSAUDIT")]
        SuccessAudit = 8,
        [Description("FAILUREAUDIT")]
        FailureAudit = 16
    }
}
