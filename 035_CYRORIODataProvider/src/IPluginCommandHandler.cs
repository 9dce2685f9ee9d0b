namespace CYRORIO.DataProvider;

/// <summary>Marks a service whose public [PluginCommand] methods handle commands.</summary>
public interface IPluginCommandHandler
{
}
