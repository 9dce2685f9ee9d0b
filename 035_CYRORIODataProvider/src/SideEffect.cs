namespace CYRORIO.DataProvider;

/// <summary>
/// What a command touches. Write, External and SystemChange include Active, so their concurrency
/// groups and schedule enforcement apply.
/// </summary>
[Flags]
public enum SideEffect
{
    None = 0,
    Active = 1,
    PowerShell = 2,
    Read = 4,
    Internal = 8,
    Write = Active | 16,
    External = Active | 32,
    SystemChange = Active | 64
}
