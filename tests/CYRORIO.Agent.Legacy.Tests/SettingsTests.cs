using System.Text.Json;
using CYRORIO.Agent.Services.Settings;
using CYRORIO.Plugin.Manager.Services;
using Microsoft.Extensions.DependencyInjection;

namespace CYRORIO.Agent.Legacy.Tests;

/// <summary>Alert settings and common settings (uninstall protection) fetched, cached and applied.</summary>
[Collection(nameof(GroupTaskAgent))]
public class SettingsTests(GroupTaskAgent agent)
{
    [Fact]
    public void AlertAndUninstallProtectionSettingsAreApplied()
    {
        var protection = Path.Combine(agent.DataPath, "uninstall", "uninstall.config");
        agent.Post("/control/alerts", new { Md5 = "m1", Notifications = new { HighCpuUsage = new { Enabled = true } } });
        agent.Post("/control/custom", new { product = "cyrorio", key = "common", enabled = true, protectuninstall = "5e884898da28047151d0e56f8dc6292773603d0d" });
        agent.Invoke("UpdateSettings", "{\"type\":\"All\"}");
        var plugins = agent.Services.GetRequiredService<IPluginTaskService>();
        bool CpuAlert() => plugins.GetSettingValue("AlertSettings") is { } v && v != "null" && JsonDocument.Parse(v).RootElement.GetProperty("HighCpuUsage").GetProperty("Enabled").GetBoolean();
        GroupTaskAgent.WaitFor(() => CpuAlert() && File.Exists(protection), 60);
        Assert.Equal("5e884898da28047151d0e56f8dc6292773603d0d", File.ReadAllText(protection));

        // Settings that can't be read leave the protection as it was.
        agent.Post("/control/custom", new { product = "cyrorio", key = "common", enabled = "unreadable" });
        Assert.False(agent.Services.GetRequiredService<IUpdateCommonSettingsService>().TryUpdateSettingsAsync().Result);
        Assert.True(File.Exists(protection));

        agent.Post("/control/custom", new { product = "cyrorio", key = "common", enabled = false });
        agent.Invoke("UpdateSettings", "{\"type\":\"Core\"}");
        GroupTaskAgent.WaitFor(() => !File.Exists(protection), 60);
    }
}
