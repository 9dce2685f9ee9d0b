/*
 * Describes one antivirus event as a flat record of a timestamp and nullable text fields.
 * AlertAntivirusActivity.GetDetails always prints message, threat, severity, category and
 * timestamp, and prints path, process, action with status, and error only when they are non-blank.
 */
using System;

namespace CYRORIO.Alert.Models.Data
{
#pragma warning disable CA1056 // URI-like properties should not be strings
    // This class will be serialized, so it cannot be stringly typed.
    public class Event
    {
        public DateTime DateTime { get; set; }
        public string? Message { get; set; }
        public string? SeverityName { get; set; }
        public string? Type { get; set; }
        public string? ThreatLink { get; set; }
        public string? ObjectName { get; set; }
        public string? ThreatName { get; set; }
        public string? CategoryName { get; set; }
        public string? SourceName { get; set; }
        public string? ProcessName { get; set; }
        public string? Path { get; set; }
        public string? ActionName { get; set; }
        public string? ActionStatus { get; set; }
        public string? ErrorDescription { get; set; }
    }
#pragma warning restore CA1056 // URI-like properties should not be strings
}
