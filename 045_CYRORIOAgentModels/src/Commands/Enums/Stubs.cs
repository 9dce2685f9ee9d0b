namespace CYRORIO.Agent.Models.Commands.Enums;

public enum NotifyType
{
    /// <summary>Below Info, so a Low notify level lets every message through.</summary>
    Low = -1,
    Info = 0,
    Warning = 1,
}

/// <summary>
/// All uses 100 so later categories can take 4 and up without colliding with it.
/// </summary>
public enum SettingsType
{
    Default = 0,
    AlertSettings = 1,
    GroupTaskSettings = 2,
    SnmpSettings = 3,
    Core = 4,
    Network = 5,
    Plugins = 6,
    Localization = 7,
    Base = 8,
    All = 100,
}
