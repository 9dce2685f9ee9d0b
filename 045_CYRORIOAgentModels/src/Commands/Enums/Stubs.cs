namespace CYRORIO.Agent.Models.Commands.Enums;

public enum NotifyType
{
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
    All = 100,
}
