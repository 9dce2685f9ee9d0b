namespace CYRORIO.Stat.Models.Entities
{
    public enum DefenderType : byte
    {
        Antivirus,
        SCM,
    }

    public enum CanUninstall : byte
    {
        No,
        Yes,
        YesWithoutConfirmation,
    }

    /// <summary>
    /// Win32 PnP ConfigManagerErrorCode; no caller names a value.
    /// </summary>
    public enum ConfigManagerError : uint
    {
    }

    /// <summary>
    /// No caller sets or names a value.
    /// </summary>
    public enum ComputerState : byte
    {
    }

    public enum OperatingSystemID
    {
        Unknown,
        Browser,
        Android,
        FreeBSD,
        IOS,
        Linux,
        MacCatalyst,
        MacOS,
        TvOS,
        WatchOS,
        Windows,
    }
}
