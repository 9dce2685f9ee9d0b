namespace CYRORIO.Utils.Platform.Windows
{
    public enum ServiceControllerStatus
    {
        Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused,
    }
}
