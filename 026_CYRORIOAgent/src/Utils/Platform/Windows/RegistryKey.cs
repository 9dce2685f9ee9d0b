namespace CYRORIO.Utils.Platform.Windows
{
    /// <summary>Registry roots; callers spell the machine root both ways.</summary>
    public enum RegistryKey
    {
        LocalMachine,
        LOCAL_MACHINE = LocalMachine,
        CurrentUser,
    }
}
