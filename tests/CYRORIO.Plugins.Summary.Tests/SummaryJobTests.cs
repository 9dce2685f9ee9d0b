using CYRORIO.Plugin.Manager.Models;
using CYRORIO.Stat.Models.Entities;
using Xunit;

namespace CYRORIO.Plugins.Summary.Tests;

[Collection("summary")]
public class SummaryJobTests(SummaryHost host)
{
    private const string ActivePrivateData = "{\"Roles\":[\"provider\"],\"Scopes\":[],\"ActiveCommand\":true}";

    /// <summary>Commands are sent once the first scheduled run shows the provider initialised.</summary>
    private Task<InvokeCommandResult> Invoke(string id, string parameters = "[]", string name = "SummaryCmd")
    {
        ScheduledResult();
        return host.Service.InvokeCommandAsync(new InvokeCommandData(null, name, [$"{{\"Id\":\"{id}\",\"Parameters\":{parameters}}}", ActivePrivateData]));
    }

    private SummaryInfo ScheduledResult()
    {
        CYRORIO.Plugin.Tests.PluginHost.WaitFor(() => host.Completed.Any(e => e.PluginData.Name == "summary"), 90);
        var run = host.Completed.First(e => e.PluginData.Name == "summary");
        Assert.False(run.Error);
        return Assert.Single((SummaryInfo[])run.Result.Data);
    }

    [Fact]
    public void Scheduled_summary_reaches_the_agent_with_every_section()
    {
        var summary = ScheduledResult();
        // Drive space is read with DriveInfo; WMI sections take their error path on Linux.
        Assert.Equal("HDD usage percentage:", summary.HDD.Title);
        Assert.True(double.Parse(summary.HDD.Value) > 0);
        Assert.Equal("Antivirus", summary.Antivirus.Title);
        Assert.Equal("System time", summary.SystemTime.Title);
    }

    [Fact]
    public async Task SummaryCmd_returns_the_summary_on_demand()
    {
        var result = await Invoke("GetInfo");
        Assert.False(result.Error);
        Assert.Contains("HDD usage percentage:", result.Result);
    }

    [Fact]
    public async Task Async_reader_answers_with_the_last_result_and_pushes_the_next_one_to_its_channel()
    {
        var opened = await Invoke("GetInfo", name: "SummaryAsyncReaderCmd");
        Assert.False(opened.Error);
        Assert.Contains("HDD usage percentage:", opened.Result);

        host.Service.Force("summary");
        CYRORIO.Plugin.Tests.PluginHost.WaitFor(() => host.Reports.Any(r => r.ChannelData?.Contains("HDD usage percentage:") == true));
    }

    [Fact]
    public async Task New_alert_settings_raise_the_system_time_alert_in_the_summary()
    {
        CYRORIO.Utils.Helpers.TimeHelper.SetServerUtcTime(DateTime.UtcNow.AddHours(1));
        host.Service.SetSettingValue("AlertSettings", "{\"WrongSystemTime\":{\"Enabled\":true,\"AlertWrongSystemTimeDifference\":\"00:05:00\",\"Duration\":\"00:00:00\"}}");
        host.Service.SetSettingValue("AlertSettingsLastModifiedUtcTime", DateTime.UtcNow.ToString("O"));
        try
        {
            var result = await Invoke("GetInfo");
            Assert.Contains("\"Type\":\"WrongSystemTime\"", result.Result);
        }
        finally
        {
            CYRORIO.Utils.Helpers.TimeHelper.SetServerUtcTime(DateTime.UtcNow);
        }
    }

    [Fact]
    public async Task Performance_info_lists_the_counters()
    {
        var result = await Invoke("GetPerformanceInfo");
        Assert.False(result.Error);
        Assert.Contains("NetworkReceived", result.Result);
        Assert.Contains("ProcessorTime", result.Result);
    }

    [Fact]
    public async Task Refreshed_info_answers_and_lock_needs_a_user_session()
    {
        Assert.Contains("HDD usage percentage:", (await Invoke("GetRefreshedInfo")).Result);
        var locked = await Invoke("Lock");
        Assert.Contains("Starting a process in the user's session needs Windows", locked.Result + locked.Exception);
        // The handler leaves its lock.bat in the common application data folder.
        File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "lock.bat"));
    }

    [Fact]
    public async Task Restart_answers_with_and_without_forced_close_and_the_shutdown_is_refused_here()
    {
        Assert.False((await Invoke("Restart")).Error);
        Assert.False((await Invoke("Restart", "[{\"Name\":\"FORCEAPPCLOSED\",\"Value\":\"true\"}]")).Error);
        CYRORIO.Plugin.Tests.PluginHost.WaitFor(() => host.Lines.Count(l => l.Contains("Restarting the machine is done on Windows only")) >= 2, 10);
    }
}
