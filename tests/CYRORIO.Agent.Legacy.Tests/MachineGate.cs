namespace CYRORIO.Agent.Legacy.Tests;

/// <summary>
/// Some of the agent's files and ports have one place on the machine: its instance lock (CommonApplicationData/CYRORIO Agent/Agent/default.lock),
/// which the tray launcher's test watches, the macOS plugins' update lists (/usr/share/CYRORIOAgent/Plugins/Persistent/Updates), which the
/// macOS plugins' test reads, and the tray's notice port 127.0.0.1:11012, which the legacy agent's tests and the tray's test listen on.
/// A test process that uses them holds this gate first and keeps it until it ends, so the test processes of one run take turns.
/// </summary>
public static class MachineGate
{
    private static FileStream? _held;

    public static void Hold()
    {
        lock (typeof(MachineGate))
            while (_held == null)
                try { _held = new FileStream(Path.Combine(Path.GetTempPath(), "cyrorio-machine.gate"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) { Thread.Sleep(500); }
    }
}
