namespace CYRORIO.Plugins.Extensions.UpdatesExplorer
{
    /// <summary>
    /// The update job state the macOS Update provider reports (the Windows one is 029's).
    /// </summary>
    public static class UpdatesExplorer
    {
        public class UpdateStatus
        {
            public bool Processing { get; set; }
            public string InstallationError { get; set; }
        }
    }
}
