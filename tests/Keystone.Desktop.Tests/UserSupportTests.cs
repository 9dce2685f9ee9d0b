using Cyrorio.Contracts;

namespace Keystone.Desktop.Tests;

public class UserSupportTests
{
    private static readonly string Build = Desktop.Build("008_Keystone", "Keystone.UserSupport");

    [Fact]
    public void TrayStaysUp_ButExitsAtOnceWhilePaused()
    {
        using var desktop = new Desktop();
        var app = desktop.Stage(Build);
        Assert.Contains("code 124", Desktop.Run(app, "timeout 6 $MONO Keystone.UserSupport.exe; echo \"code $?\""));
        using (desktop.HoldLock(app))
            Assert.Contains("code 0", Desktop.Run(app, "timeout 30 $MONO Keystone.UserSupport.exe; echo \"code $?\""));
    }

    [Fact]
    public void SuperviseRestartsTheTray_AndOnlyPollsWhilePaused()
    {
        using var desktop = new Desktop();
        var updater = desktop.Stage(Build, "updater");
        var runs = Path.Combine(desktop.Root, "runs");
        // A stand-in tray that notes each start and exits at once.
        var tray = Path.Combine(Directory.CreateDirectory(Path.Combine(desktop.Root, "current", "support")).FullName, "Keystone.UserSupport.exe");
        File.WriteAllText(tray, $"#!/bin/sh\necho run >> {runs}\n");
        File.SetUnixFileMode(tray, (UnixFileMode)0x1ED);
        var supervise = "$MONO Keystone.UserSupport.exe --supervise & p=$!; sleep 6; kill $p";
        using (desktop.HoldLock(desktop.Root)) Desktop.Run(updater, supervise);
        Assert.False(File.Exists(runs));
        Desktop.Run(updater, supervise);
        Assert.InRange(File.ReadAllLines(runs).Length, 2, 7);
    }

    [Theory]
    [InlineData(IssueEvidence.None, 0, true)]
    [InlineData(IssueEvidence.None, 1, false)]
    [InlineData((IssueEvidence)3, 12, false)]
    [InlineData(IssueEvidence.Screenshot, 11, false)]
    [InlineData(IssueEvidence.Screenshot, 12, true)]
    [InlineData(IssueEvidence.Recording, 16 * 1024 * 1024, true)]
    [InlineData(IssueEvidence.Recording, 16 * 1024 * 1024 + 1, false)]
    public void EvidenceRules(IssueEvidence kind, long length, bool valid) =>
        Assert.Equal(valid, UserIssueProtocol.IsValidEvidence(kind, length));
}
