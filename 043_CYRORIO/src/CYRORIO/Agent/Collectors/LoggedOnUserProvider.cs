using System.Runtime.InteropServices;

namespace Cyrorio.Agent.Collectors;

/// <summary>
/// Provides user session information on Windows.
/// </summary>
public static class LoggedOnUserProvider
{
    private enum WtsInfoClass
    {
        UserName = 5,
        DomainName = 7
    }

    [DllImport("kernel32.dll")]
    private static extern uint WTSGetActiveConsoleSessionId();

    [DllImport("wtsapi32.dll", EntryPoint = "WTSQuerySessionInformationW")]
    private static extern int WTSQuerySessionInformation(
        nint server, uint sessionId, WtsInfoClass infoClass, out nint buffer, out uint bytesReturned);

    [DllImport("wtsapi32.dll")]
    private static extern void WTSFreeMemory(nint memory);

    public static string? GetActiveConsoleUser()
    {
        if (!OperatingSystem.IsWindows()) return null;

        uint sessionId = WTSGetActiveConsoleSessionId();
        // The console-session call returns the all-ones value when no session is attached to the
        // console.
        if (sessionId == uint.MaxValue) return null;

        string? userName = QuerySessionString(sessionId, WtsInfoClass.UserName);
        if (string.IsNullOrWhiteSpace(userName)) return null;

        string? domainName = QuerySessionString(sessionId, WtsInfoClass.DomainName);
        return string.IsNullOrWhiteSpace(domainName) ? userName : $"{domainName}\\{userName}";
    }

    private static string? QuerySessionString(uint sessionId, WtsInfoClass infoClass)
    {
        if (WTSQuerySessionInformation(nint.Zero, sessionId, infoClass, out var buffer, out var bytesReturned) == 0 ||
            buffer == nint.Zero)
            return null;

        try
        {
            // Two bytes or fewer is at most a lone UTF-16 terminator, so it counts as no value.
            return bytesReturned <= 2u ? null : Marshal.PtrToStringUni(buffer)?.TrimEnd('\0');
        }
        finally
        {
            // Runs even when null is returned, so every buffer the query hands back is released.
            WTSFreeMemory(buffer);
        }
    }
}
