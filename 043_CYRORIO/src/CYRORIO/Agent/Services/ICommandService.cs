namespace CYRORIO.Agent.Services
{
    /// <summary>Agent commands other services start themselves (CheckUpdateService: an update found).</summary>
    public interface ICommandService
    {
        string ForceUpdate(string newBuildUrl);
    }
}
