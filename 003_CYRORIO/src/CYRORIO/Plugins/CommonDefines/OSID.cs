/*
 * Reports the current platform as enum member names: the runtime's PlatformID name, and an
 * OperatingSystemID name chosen by the OperatingSystem.Is* checks.
 */
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.CommonDefines;

public static class OSID
{
    public static string GetPlatformID()
    {
        // Gives names such as "Win32NT" or "Unix". Enum.GetName returns null for a value that
        // PlatformID does not define.
        return Enum.GetName( typeof(PlatformID), Environment.OSVersion.Platform );
    }

    public static string GetSystemID()
    {
        // Starts from Unknown, which remains when no check matches. The ?? fallback turns a
        // missing enum name into an empty string.
        var result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.Unknown ) ?? string.Empty;

        // The checks do not exclude each other. Each true check overwrites result, so when several
        // are true the last in this order wins; for example, on Mac Catalyst, MacCatalyst wins
        // over IOS.
        if( OperatingSystem.IsBrowser() )
            result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.Browser ) ?? string.Empty;

        if( OperatingSystem.IsAndroid() )
            result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.Android ) ?? string.Empty;

        if( OperatingSystem.IsFreeBSD() )
            result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.FreeBSD ) ?? string.Empty;

        if( OperatingSystem.IsIOS() )
            result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.IOS ) ?? string.Empty;

        if( OperatingSystem.IsLinux() )
            result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.Linux ) ?? string.Empty;

        if( OperatingSystem.IsMacCatalyst() )
            result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.MacCatalyst ) ?? string.Empty;

        if( OperatingSystem.IsMacOS() )
            result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.MacOS ) ?? string.Empty;

        if( OperatingSystem.IsWatchOS() )
            result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.WatchOS ) ?? string.Empty;

        if( OperatingSystem.IsWindows() )
            result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.Windows ) ?? string.Empty;

        if( OperatingSystem.IsTvOS() )
            result = Enum.GetName( typeof(OperatingSystemID), OperatingSystemID.TvOS ) ?? string.Empty;

        return result;
    }
}
