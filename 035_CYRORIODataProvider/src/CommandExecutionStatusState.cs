namespace CYRORIO.DataProvider;

public enum CommandExecutionStatusState
{
    Running,
    Succeeded,
    Failed,
    Cancelled
}
