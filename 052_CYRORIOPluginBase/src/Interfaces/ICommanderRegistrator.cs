namespace CYRORIO.Plugin.Base.Interfaces
{
    public interface ICommanderRegistrator
    {
        void RegisterPluginCommand(string commandId, string data);
    }
}
