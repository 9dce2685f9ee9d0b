namespace CYRORIO.Agent.Settings.Options
{
    public class AppOptions
    {
        public bool AutoUpdate { get; set; }
    }
}
