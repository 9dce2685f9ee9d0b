namespace CYRORIO.Agent.Legacy.Tests;

/// <summary>
/// Some of the agent's files have one path on the machine: its instance lock (CommonApplicationData/CYRORIO Agent/Agent/default.lock),
/// which the tray launcher's test watches, and the macOS plugins' update lists (/usr/share/CYRORIOAgent/Plugins/Persistent/Updates),
/// which the macOS plugins' test reads. A test process that starts agents or plugins over those files holds this gate first and keeps
/// it until it ends, so the test processes of one run take turns.
/// </summary>
public static class MachineFilesGate
{
    private static FileStream? _held;

    public static void Hold()
    {
        lock (typeof(MachineFilesGate))
            while (_held == null)
                try { _held = new FileStream(Path.Combine(Path.GetTempPath(), "cyrorio-machine-files.gate"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) { Thread.Sleep(500); }
    }
}
