/*
 * Adjustable process-wide defaults for log events: a 24-hour time span, 3 warnings and 10 errors.
 */
namespace CommonDefines;

public static class SettingsLogEvents
{
    public static TimeSpan EventsTimeDeep { get; set; } = TimeSpan.FromHours( 24 );
    public static int MaxLogsWarningsCount { get; set; } = 3;
    public static int MaxLogsErrorsCount { get; set; } = 10;
}
