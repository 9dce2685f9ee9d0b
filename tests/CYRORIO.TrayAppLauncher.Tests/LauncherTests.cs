namespace CYRORIO.TrayAppLauncher.Tests;

public class LauncherTests
{
    /// <summary>
    /// The agent's lock file (CommonApplicationData = /usr/share here, so the test runs as root)
    /// starts the tray app next to the launcher on first sighting and again only once it is rewritten. The legacy agent's
    /// tests, in another test process of the same run, lock and delete that file: the two take turns through MachineGate.
    /// </summary>
    [Fact]
    public async Task LockFileWriteStartsTrayApp()
    {
        CYRORIO.Agent.Legacy.Tests.MachineGate.Hold();
        var lockFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CYRORIO Agent", "Agent", "default.lock");
        Directory.CreateDirectory(Path.GetDirectoryName(lockFile)!);
        File.WriteAllText(lockFile, "");
        var marker = Path.GetTempFileName();
        var tray = Path.Combine(AppContext.BaseDirectory, "CYRORIO.TrayApp.exe");
        File.WriteAllText(tray, $"#!/bin/sh\necho started >> '{marker}'\n");
        File.SetUnixFileMode(tray, (UnixFileMode)0b111_101_101);

        new Launcher().Start();
        int Launches() => File.ReadAllLines(marker).Length;
        await Task.Delay(TimeSpan.FromSeconds(11));
        Assert.Equal(1, Launches());

        File.SetLastWriteTime(lockFile, DateTime.Now.AddMinutes(1));
        await Task.Delay(TimeSpan.FromSeconds(8));
        Assert.Equal(2, Launches());
    }
}
