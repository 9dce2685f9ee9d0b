using System.Security.Cryptography;
using Cyrorio.Updater;
using Cyrorio.Updater.Application;
using Cyrorio.Updater.Infrastructure;
using Cyrorio.Updater.Security;
using Cyrorio.Windows;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Cyrorio.Updater.Tests;

/// <summary>Each test publishes release 2.0.0 to the stand-in update server and runs the updater as Program wires it.</summary>
public sealed class UpdaterJobsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("updater-").FullName;
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly WebApplication _server;

    public UpdaterJobsTests()
    {
        foreach (var file in new[] { "agent/Cyrorio.Agent.exe", "broker/Cyrorio.Broker.exe", "support/Keystone.UserSupport.exe", "support/Keystone.SessionIndicator.exe" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_dir, "pkg", file))!);
            File.WriteAllText(Path.Combine(_dir, "pkg", file), "2.0.0");
        }

        _server = UpdateServer.Program.Start(Directory.CreateDirectory(Path.Combine(_dir, "release")).FullName, "http://127.0.0.1:0");
    }

    private string Root => Path.Combine(_dir, "root");
    private string Staged => Path.Combine(Root, ".updates", "staging", "2.0.0");
    private string State(string name) => Path.Combine(Root, ".updates", "state", name);
    private string Release(string name) => Path.Combine(_dir, "release", name);

    private void Publish(string ring = "stable", bool killSwitch = false, int days = 30) =>
        UpdateServer.Program.Publish(Path.Combine(_dir, "release"), _key, "2.0.0", [ring], killSwitch, DateTimeOffset.UtcNow.AddDays(days), killSwitch ? null : Path.Combine(_dir, "pkg"));

    private async Task CheckAsync(bool apply = false, string installed = "1.0.0")
    {
        using var host = Program.CreateHost([
            $"--Updater:ManifestUrl={_server.Urls.First()}/manifest.json",
            $"--Updater:TrustedPublicKey={Convert.ToBase64String(_key.ExportSubjectPublicKeyInfo())}",
            $"--Updater:InstallRoot={Root}", $"--Updater:InstalledVersion={installed}", $"--Updater:ApplyAutomatically={apply}"]);
        await host.Services.GetRequiredService<UpdateCoordinator>().CheckOnceAsync(CancellationToken.None);
    }

    [Fact]
    public async Task Eligible_release_is_staged_with_markers_and_recorded_as_pending()
    {
        Publish();
        await CheckAsync();
        Assert.Equal("2.0.0", File.ReadAllText(Path.Combine(Staged, ".keystone-version")));
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(Release("packages/2.0.0.zip")))), File.ReadAllText(Path.Combine(Staged, ".keystone-package-sha256")));
        Assert.True(File.Exists(Path.Combine(Staged, "agent", "Cyrorio.Agent.exe")));
        Assert.Contains("\"version\":\"2.0.0\"", File.ReadAllText(State("pending-update.json")));
        Assert.Equal("2.0.0", File.ReadAllText(State("highest-accepted")));
    }

    [Theory]
    [InlineData("signature")]
    [InlineData("expired")]
    [InlineData("package hash")]
    [InlineData("ring")]
    [InlineData("kill switch")]
    [InlineData("installed")]
    [InlineData("highest-accepted")]
    [InlineData("failed-version")]
    public async Task Refused_release_leaves_nothing_staged(string refusal)
    {
        Publish(refusal == "ring" ? "beta" : "stable", refusal == "kill switch", refusal == "expired" ? -1 : 30);
        Directory.CreateDirectory(State(""));
        if (refusal == "signature")
            File.WriteAllBytes(Release("manifest.json.sig"), ECDsa.Create().SignData(File.ReadAllBytes(Release("manifest.json")), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
        if (refusal == "package hash")
            File.AppendAllText(Release("packages/2.0.0.zip"), "x");
        if (refusal is "highest-accepted" or "failed-version")
            File.WriteAllText(State(refusal), "2.0.0");

        var error = await Record.ExceptionAsync(() => CheckAsync(installed: refusal == "installed" ? "2.0.0" : "1.0.0"));

        Assert.Equal(refusal is "signature" or "expired" or "package hash", error is UpdateSecurityException);
        Assert.False(Directory.Exists(Staged));
        Assert.False(File.Exists(State("pending-update.json")));
        Assert.Equal(refusal == "kill switch", File.Exists(State("kill-switch")));
    }

    [Fact]
    public async Task Apply_reaches_service_control_and_keeps_the_staged_update_when_it_fails()
    {
        Publish();
        Directory.CreateDirectory(Path.Combine(Root, "current"));
        File.WriteAllText(Path.Combine(Root, "current", ".keystone-version"), "1.0.0");

        var error = await Record.ExceptionAsync(() => CheckAsync(apply: true));

        if (!OperatingSystem.IsWindows())
            Assert.IsType<PlatformNotSupportedException>(error);
        Assert.True(File.Exists(State("pending-update.json")));
        Assert.True(File.Exists(Path.Combine(Staged, ".keystone-version")));
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(Root, "current", ".keystone-version")));
        using (File.Open(Path.Combine(Root, ".updates", DesktopMaintenance.LockFile), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
    }

    [Fact]
    public async Task Desktop_apps_are_paused_while_maintenance_holds_the_lock()
    {
        var held = await DesktopMaintenance.EnterAsync(DesktopUpdateState.InstallRoot, CancellationToken.None);
        Assert.True(DesktopUpdateState.IsPaused);
        held!.Dispose();
        Assert.False(DesktopUpdateState.IsPaused);
    }

    public void Dispose()
    {
        _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        _key.Dispose();
        Directory.Delete(_dir, recursive: true);
    }
}
