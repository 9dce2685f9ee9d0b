using System.Text.Json;
using System.Text.RegularExpressions;
using CYRORIO.Stat.Models.Entities;
using Xunit;

namespace CYRORIO.Plugins.macOS.Tests;

[Collection("macOS plugins")]
public class MacPluginTests
{
    private readonly MacPluginHost _host;

    public MacPluginTests(MacPluginHost host)
    {
        _host = host;
    }

    [Theory]
    [InlineData(typeof(EventLogInfo[]), "\"LogType\":\"DiagnosticReports\"")]
    [InlineData(typeof(PrinterInfo[]), "\"Name\":\"Warehouse_Labels\",\"PrinterStatus\":\"stopped\"")]
    [InlineData(typeof(ServiceInfo[]), "\"Name\":\"com.test.idler\"")]
    [InlineData(typeof(ProcessRuntimeInfo[]), "\"ProcessId\":{pid},")]
    [InlineData(typeof(TotalMemoryInfo[]), "\"HardwarePhysicalMemorySize\":[1-9]")]
    [InlineData(typeof(SoftwareInfo[]), "Text Edit Plus.app\",\"Name\":\"Text Edit Plus\"")]
    [InlineData(typeof(UpdateInfo[]), "\"Title\":\"Fonts 1.5-15\"")]
    public void Scheduled_run_returns_the_plugins_data(Type type, string expected)
    {
        expected = expected.Replace("{pid}", Environment.ProcessId.ToString());
        MacPluginHost.WaitFor(() => _host.Completed.Any(e => !e.Error && e.Result.Data?.GetType() == type && Regex.IsMatch(JsonSerializer.Serialize(e.Result.Data), expected)));
    }

    [Theory]
    [InlineData("EventLogCmd", "GetEvents", "EXC_BAD_ACCESS")]
    [InlineData("PrinterCmd", "GetInfo", "Front_Desk.*\"Name\":\"Warehouse_Labels\"[^{]*\\}\\]")] // the last printer ends the list
    [InlineData("RuntimeCmd", "GetInfo", "\"ProcessId\":{pid},")]
    [InlineData("MemoryCmd", "GetInfo", "\"HardwareVirtualMemorySize\":")]
    [InlineData("SoftwareCmd", "GetInfo", "Text Edit Plus")]
    [InlineData("UpdateCmd", "GetInfo", "Tools Update 3\\.1")]
    public async Task Info_command_answers_with_the_plugins_data(string name, string id, string expected)
    {
        var result = await _host.Invoke(name, id);
        Assert.False(result.Error, result.Exception?.ToString());
        Assert.Matches(new Regex(expected.Replace("{pid}", Environment.ProcessId.ToString()), RegexOptions.IgnoreCase), result.Result);
    }

    [Fact]
    public async Task Service_is_started_restarted_and_stopped_through_launchctl()
    {
        async Task<string> Idler() => Regex.Match((await _host.Invoke("ServiceCmd", "GetInfo")).Result, "\\{[^{]*com.test.idler[^}]*\\}", RegexOptions.IgnoreCase).Value;
        Assert.False((await _host.Invoke("ServiceCmd", "Start", "NAME", "com.test.idler")).Error);
        var started = await Idler();
        Assert.Contains("Running", started);
        Assert.False((await _host.Invoke("ServiceCmd", "Restart", "NAME", "com.test.idler")).Error);
        var restarted = await Idler();
        Assert.Contains("Running", restarted);
        Assert.NotEqual(started, restarted);
        Assert.False((await _host.Invoke("ServiceCmd", "Stop", "NAME", "com.test.idler")).Error);
        Assert.Contains("Stopped", await Idler());
    }

    [Fact]
    public async Task Uninstall_removes_a_listed_application_and_refuses_another_path()
    {
        var app = Path.Combine(_host.Apps, "Old Viewer.app");
        var result = await _host.Invoke("SoftwareCmd", "UninstallProduct", "IDENTIFYINGNUMBER", app);
        Assert.Contains("was successfully uninstalled", result.Result);
        Assert.False(Directory.Exists(app));

        var other = await _host.Invoke("SoftwareCmd", "UninstallProduct", "IDENTIFYINGNUMBER", _host.Dir);
        Assert.Contains("is not an installed application", other.Result);
        Assert.True(Directory.Exists(_host.Dir));
    }

    [Fact]
    public async Task Updates_are_installed_one_then_all_through_softwareupdate()
    {
        Assert.False((await _host.Invoke("UpdateCmd", "DownloadAndInstall", "KB", "Browser 9.2-92")).Error);
        var info = (await _host.Invoke("UpdateCmd", "GetInfo")).Result;
        Assert.Contains("\"Title\":\"Browser 9.2\"", info);
        Assert.DoesNotContain("Browser 9.2-92", info);
        var status = await _host.Invoke("UpdateCmd", "GetUpdateStatus"); // answered on its channel
        Assert.Matches("\"processing\": false,\\s+\"installationError\": \"All updates was successfully installed\"", Assert.Single(_host.Reports, r => r.TaskGuid == status.TaskGuid).ChannelData);

        Assert.False((await _host.Invoke("UpdateCmd", "DownloadAndInstallAll")).Error);
        Assert.Equal(3, File.ReadAllLines(Path.Combine(_host.Dir, "state", "updates-installed.tsv")).Length);
    }

    [Fact]
    public async Task Bash_script_returns_its_output_and_stderr_is_an_error()
    {
        Assert.Contains("answer 42", (await _host.Invoke("BashCmd", "Script", "SCRIPT", "echo answer $((6*7))")).Result);
        var failed = await _host.Invoke("BashCmd", "Script", "SCRIPT", "echo broken >&2");
        Assert.Contains("Error", failed.Result);
        Assert.Contains("broken", failed.Result);
    }

    [Fact]
    public void Summary_provider_builds_its_info_and_counters_from_the_macOS_tools()
    {
        using var cts = new CancellationTokenSource();
        var summary = new CYRORIO.macOS.Plugins.Shared.Summary(CYRORIO.Root.Common.CreateNew("macOSSummary", cts.Token, null), true);
        try
        {
            var info = summary.ResultCollector.GetResult(true);
            Assert.True(double.Parse(info.HDD.Value) > 0);
            Assert.Equal(SummaryState.Alarm, info.SMART.State); // disks.tsv: the boot volume's disk is failing
            Assert.Contains(info.Temperature.Value, new[] { "Nominal", "Fair", "Serious", "Critical" });
            Assert.Contains(summary.ResultCollector.GetPerformanceInfo().Counters, c => c.Name == "TotalRAM" && c.Value > 0);
        }
        finally
        {
            cts.Cancel();
        }
    }
}
