namespace CYRORIO.Agent.Enum
{
    /// <summary>Result codes of install commands (CommandSellarioResultData.ResultCode).</summary>
    public enum CommandResult
    {
        Success = 0,
        Error = 1,
        NotInstalled = 2,
        SuccessWithWarning = 3,
    }
}
