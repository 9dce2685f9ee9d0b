namespace UpdatesExplorer.Interfaces
{
    public interface IActionState
    {
        bool IsRefresh { get; }
        bool IsDownload { get; }
        bool IsIdle { get; }
        bool IsInstall { get; }
        bool IsUninstall { get; }
        bool IsDownladOrInstallOrUninstall { get; }
        void Refresh();
        void Download();
        void Install();
        void Uninstall();
        void Idle();
        void Start();
    }
}
