namespace CYRORIO.Agent.Legacy.Tests;

/// <summary>
/// The agent's instance lock file has one path on the machine (CommonApplicationData/CYRORIO Agent/Agent/default.lock),
/// and the tray launcher's test watches it from another test process of the same run. A test process that starts agents,
/// or watches their lock file, holds this gate first and keeps it until it ends.
/// </summary>
public static class InstanceLockGate
{
    private static FileStream? _held;

    public static void Hold()
    {
        lock (typeof(InstanceLockGate))
            while (_held == null)
                try { _held = new FileStream(Path.Combine(Path.GetTempPath(), "cyrorio-instance-lock.gate"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) { Thread.Sleep(500); }
    }
}
