using Xunit;

namespace CYRORIO.Plugins.Windows.Tests;

[Collection("windows plugins")]
public class SoftwarePluginTests
{
    private readonly WindowsPluginHost _host;

    public SoftwarePluginTests(WindowsPluginHost host) => _host = host;

    [Fact]
    public void Scheduled_inventory_reads_the_registry_and_reports_its_error()
    {
        // On Linux the registry keys open as null: the inventory ends in a NullReferenceException.
        var run = _host.Scheduled(name => name == "software");
        Assert.True(run.Error);
        Assert.IsType<NullReferenceException>(run.Exception.InnerException);
        Assert.Contains("GetInstalledSoftwareList.Execute", run.Exception.InnerException.StackTrace);
    }

    [Fact]
    public async Task Winget_search_and_detail()
    {
        var search = await _host.Invoke("SoftwareCmdEx", "SearchSoftwareUsingWinget", ("COMMANDDATA", "7-Zip"));
        Assert.False(search.Error, search.Result);
        Assert.Contains("\"Id\":\"7zip.7zip\"", search.Result);
        Assert.Contains("\"Publisher\":\"Igor Pavlov\"", search.Result);

        var detail = await _host.Invoke("SoftwareCmd", "DetailSoftwareUsingWinget", ("COMMANDDATA", "Mozilla.Firefox;No.Such"));
        Assert.False(detail.Error, detail.Result);
        Assert.Contains("\"Description\":\"Web browser\"", detail.Result);
        Assert.Contains("\"SearchText\":\"No.Such\"", detail.Result);
    }

    [Fact]
    public async Task Winget_install_and_update()
    {
        var install = await _host.Invoke("SoftwareCmd", "InstallSoftwareUsingWinget", ("COMMANDDATA", "7zip.7zip"));
        Assert.False(install.Error, install.Result);
        Assert.Contains("Successfully installed", install.Result);
        Assert.Contains("\"installed\": \"24.08\"", File.ReadAllText(_host.Catalogue));

        var update = await _host.Invoke("SoftwareCmd", "UpdateSoftwareUsingWinget", ("COMMANDDATA", "Mozilla.Firefox,Notepad++.Notepad++"));
        Assert.False(update.Error, update.Result);
        Assert.Contains("No available upgrade found", update.Result);
        Assert.Contains("\"IsCompletedSuccessfully\":true", update.Result);
    }

    [Theory]
    [InlineData("GetInstalledSoftwareListPerMachine")]
    [InlineData("GetInstalledSoftwareListPerUser")]
    [InlineData("CanUninstallProduct", "IDENTIFYINGNUMBER", "{00000000-0000-0000-0000-000000000001}")]
    [InlineData("UninstallProduct", "IDENTIFYINGNUMBER", "{00000000-0000-0000-0000-000000000001}")]
    [InlineData("UninstallSeveralProducts", "IDENTIFYINGNUMBER", "{00000000-0000-0000-0000-000000000001};7-Zip")]
    public async Task Registry_commands_report_the_registry_error(string id, string name = null, string value = null)
    {
        var result = name == null ? await _host.Invoke("SoftwareCmd", id) : await _host.Invoke("SoftwareCmd", id, (name, value));
        Assert.True(result.Error);
        Assert.IsType<NullReferenceException>(result.Exception.InnerException);
    }

    [Fact]
    public async Task Install_product_downloads_from_the_url_and_checks_length_and_hash()
    {
        var installer = System.Text.Encoding.UTF8.GetBytes("#!/bin/sh\necho installed\n");
        var hash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(installer));
        using var server = new System.Net.HttpListener();
        var port = FreePort();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                await context.Response.OutputStream.WriteAsync(installer);
                context.Response.Close();
            }
        });
        var url = $"http://127.0.0.1:{port}/setup.sh";

        var badHash = await _host.Invoke("SoftwareCmd", "InstallProduct", ("URL", url), ("HASH", new string('0', 64)), ("LENGTH", installer.Length.ToString()), ("ARGUMENTS", ""));
        var run = await _host.Invoke("SoftwareCmd", "InstallProduct", ("URL", url), ("HASH", hash), ("LENGTH", installer.Length.ToString()), ("ARGUMENTS", ""));
        Assert.False(badHash.Error);
        Assert.Contains("\"Data\":false", badHash.Result);
        // Downloaded and verified; the installer itself is a Windows program, and the file has no execute bit here.
        Assert.True(run.Error);
        Assert.Contains("setup.sh", run.Exception.InnerException.Message);
        Assert.IsType<System.ComponentModel.Win32Exception>(run.Exception.InnerException);
    }

    [Fact]
    public async Task Async_install_answers_at_once_and_publishes_its_result_on_the_channel()
    {
        var answer = await _host.Invoke("SoftwareCmd", "InstallSoftwareUsingWinget", "winget-1", ("COMMANDDATA", "Notepad++.Notepad++"));
        Assert.Contains("AsyncID = winget-1", answer.Result);
        var end = DateTime.UtcNow.AddSeconds(30);
        while (!_host.Reports.Any(r => r.ChannelId == "winget-1" && r.ChannelData?.Contains("\"isCompletedSuccessfully\": true") == true))
        {
            Assert.True(DateTime.UtcNow < end);
            Thread.Sleep(100);
        }
    }

    private static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
