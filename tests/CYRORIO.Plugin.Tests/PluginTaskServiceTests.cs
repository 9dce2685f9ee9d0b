using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Commands;
using CYRORIO.Plugin.Manager.Models;
using CYRORIO.Stat.Models.Entities;
using Xunit;

namespace CYRORIO.Plugin.Tests;

[Collection("plugins")]
public class PluginTaskServiceTests
{
    private const string ActivePrivateData = "{\"Roles\":[\"provider\"],\"Scopes\":[],\"ActiveCommand\":true}";
    private readonly PluginHost _host;

    public PluginTaskServiceTests(PluginHost host)
    {
        _host = host;
    }

    private Task<InvokeCommandResult> Invoke(string name, params string[] args) => _host.Service.InvokeCommandAsync(new InvokeCommandData(null, name, args));

    [Fact]
    public void Plugins_are_loaded_and_a_broken_assembly_is_logged()
    {
        Assert.Contains(_host.Lines, l => l.StartsWith("Error Can't load plugin") && l.Contains("Broken.dll"));
        Assert.Contains(_host.Lines, l => l.Contains("Plugin task CYRORIO.Plugin.Hardware.PluginTaskGetHardwareInfo loaded (command: HardwareCmd"));
        Assert.Contains(_host.Lines, l => l.Contains("Plugin task CYRORIO.Plugin.HyperV.PluginTaskGetHyperVInfo loaded (command: HyperVCmd"));
    }

    [Fact]
    public void Scheduled_tasks_report_at_start_and_again_when_forced()
    {
        PluginHost.WaitFor(() => _host.Completed.Any(e => e.PluginData.Name == "hardware") && _host.Completed.Any(e => e.PluginData.Name != "hardware"));
        // Hardware inventory reads WMI: on Linux its run ends in the error result.
        var hardware = _host.Completed.First(e => e.PluginData.Name == "hardware");
        Assert.True(hardware.Error);
        Assert.IsType<PlatformNotSupportedException>(hardware.Exception.InnerException);
        Assert.Equal(("False", "True", "False"), (hardware.GetParameter("STAT"), hardware.GetParameter("DEADLINE FORCE"), hardware.GetParameter("ALWAYSFORCED FORCE")));
        // Its next run comes after the configured delay, within the deadline.
        PluginHost.WaitFor(() => _host.Completed.Count(e => e.PluginData.Name == "hardware") >= 2, 10);
        Assert.Equal("False", _host.Completed.Where(e => e.PluginData.Name == "hardware").ElementAt(1).GetParameter("DEADLINE FORCE"));

        var hyperV = _host.Completed.First(e => e.PluginData.Name != "hardware");
        Assert.False(hyperV.Error);
        // Hyper-V queries swallow their WMI errors: no virtual machines.
        Assert.Empty((HyperVDataInfo[])hyperV.Result.Data);
        Assert.Equal(("True", "True", "False"), (hyperV.GetParameter("STAT"), hyperV.GetParameter("DEADLINE FORCE"), hyperV.GetParameter("ALWAYSFORCED FORCE")));

        _host.Service.Force(hyperV.PluginData.Name);
        PluginHost.WaitFor(() => _host.Completed.Count(e => e.PluginData.Name == hyperV.PluginData.Name) >= 2, 10);
        Assert.Equal("True", _host.Completed.Where(e => e.PluginData.Name == hyperV.PluginData.Name).ElementAt(1).GetParameter("ALWAYSFORCED FORCE"));
    }

    [Fact]
    public async Task Command_is_invoked_by_name_and_an_unknown_name_is_an_error()
    {
        _host.Service.SetSettingValue("ReadOnly", "False");
        var result = await Invoke("HyperVCmd", "{\"Id\":\"GetState\",\"Parameters\":[{\"Name\":\"VMNAME\",\"Value\":\"vm1\"}]}", ActivePrivateData);
        Assert.False(result.Error);
        Assert.Contains("\"Status\":\"Response\",\"Command\":{\"Id\":\"GetState\"", result.Result);

        var unknown = await Invoke("NoSuchCmd");
        Assert.True(unknown.Error);
        Assert.IsType<KeyNotFoundException>(unknown.Exception);
    }

    [Fact]
    public async Task Async_group_command_answers_at_once_and_reports_its_result_through_the_registrator()
    {
        _host.Service.SetSettingValue("ReadOnly", "False");
        var result = await Invoke("HyperVCmd", "{\"Id\":\"Reboot\",\"AsyncID\":\"async-1\",\"Parameters\":[{\"Name\":\"VMNAME\",\"Value\":\"vm1\"}]}",
            "{\"Roles\":[\"provider\"],\"Scopes\":[],\"ActiveCommand\":true,\"GroupTaskCommand\":true}");
        Assert.True(result.AsyncMode);
        Assert.Contains("AsyncID = async-1", result.Result);
        PluginHost.WaitFor(() => _host.Reports.OfType<ReportFailureResult>().Any(r => r.ChannelId == "async-1"), 10);
    }

    [Fact]
    public async Task Read_only_setting_refuses_an_active_command()
    {
        _host.Service.SetSettingValue("ReadOnly", "True");
        var result = await Invoke("HyperVCmd", "{\"Id\":\"Reboot\",\"Parameters\":[{\"Name\":\"VMNAME\",\"Value\":\"vm1\"}]}", ActivePrivateData);
        _host.Service.SetSettingValue("ReadOnly", "False");
        Assert.True(result.Error);
        Assert.IsType<ReadOnlyException>(result.Exception.InnerException);
        Assert.StartsWith("error:", result.Result);
    }

    [Fact]
    public async Task Active_command_without_private_data_is_a_format_error()
    {
        _host.Service.SetSettingValue("ReadOnly", "False");
        var result = await Invoke("HyperVCmd", "{\"Id\":\"Reboot\",\"Parameters\":[{\"Name\":\"VMNAME\",\"Value\":\"vm1\"}]}");
        Assert.True(result.Error);
        Assert.IsType<IncorrectParameterFormatException>(result.Exception.InnerException);
    }

    [Fact]
    public void Data_written_report_updates_the_plugin_snapshot()
    {
        PluginHost.WaitFor(() => _host.Completed.Any(e => e.PluginData.Name == "hardware"));
        var taskGuid = _host.Completed.First(e => e.PluginData.Name == "hardware").TaskGuid;
        var storage = _host.Storage.GetDefaultStorageId();
        const string key = "CYRORIO.Plugin.Hardware::HistoricalDataSnapshot";
        _host.Storage.SetData(storage, key, "{\"Timestamp\":null,\"Data\":null}");

        _host.Service.ReportDataWritten(taskGuid, Guid.NewGuid(), DateTime.UtcNow, storage, "[{\"Name\":\"Disk 0\",\"PNPClass\":\"DiskDrive\"}]");

        Assert.True(_host.Storage.TryGetData(storage, key, out var snapshot));
        Assert.Contains("Disk 0", snapshot);
    }
}
