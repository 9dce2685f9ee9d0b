namespace CYRORIO.Plugin.Base.Interfaces
{
    public interface IScheduleTaskManager
    {
        void Force(string pluginName);
        void ForceAll();
    }
}
