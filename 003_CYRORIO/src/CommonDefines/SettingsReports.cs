/*
 * Adjustable process-wide limit, 5 by default, on the processes included in a report.
 */
namespace CommonDefines;

public static class SettingsReports
{
    public static int ProcessesMaxCountForReport { get; set; } = 5;
}
