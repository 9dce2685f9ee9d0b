using Xunit;

namespace CYRORIO.Plugins.Windows.Tests;

/// <summary>
/// Service, event log and printer tasks: their Windows facilities throw on Linux, and that error reaches the host.
/// </summary>
[Collection("windows plugins")]
public class OldPluginTests
{
    private static readonly string[] Others = { "software", "eventtotal", "printer" };
    private readonly WindowsPluginHost _host;

    public OldPluginTests(WindowsPluginHost host) => _host = host;

    [Fact]
    public async Task Service_list_scheduled_and_control_command()
    {
        // 017 logs the failed WMI query and returns an empty list.
        var run = _host.Scheduled(name => !Others.Contains(name));
        Assert.Equal("[]", Newtonsoft.Json.JsonConvert.SerializeObject(run.Result.Data));
        var stop = await _host.Invoke("ServiceCmd", "Stop", ("SERVICENAME", "Spooler"));
        Assert.Contains("\"Status\":\"Error\"", stop.Result);
        Assert.Contains("ServiceController enables manipulating and accessing Windows services", stop.Result);
    }

    [Fact]
    public async Task Event_log_scheduled_and_command()
    {
        var run = _host.Scheduled(name => name == "eventtotal");
        Assert.Equal("EventLog access is not supported on this platform.", ((Plugin.Commands.Model.Response)run.Result.Data).Data);
        var info = await _host.Invoke("EventLogCmd", "GetInfo");
        Assert.Contains("\"Status\":\"Error\"", info.Result);
    }

    [Fact]
    public async Task Printer_scheduled_and_command()
    {
        // The scheduled run reaches the printer handler (registered under the host's ScheduledCall id); the WMI query
        // fails inside the provider, which logs it and answers an empty list.
        var run = _host.Scheduled(name => name == "printer");
        Assert.Empty((List<Stat.Models.Entities.PrinterInfo>)run.Result.Data);
        var info = await _host.Invoke("PrinterCmd", "an");
        Assert.Contains("\"Data\":[]", info.Result);
    }
}
