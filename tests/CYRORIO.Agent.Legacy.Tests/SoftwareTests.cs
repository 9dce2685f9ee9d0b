using System.Text.Json;
using CYRORIO.Agent.Services.Checkers;
using Microsoft.Extensions.DependencyInjection;

namespace CYRORIO.Agent.Legacy.Tests;

[Collection(nameof(GroupTaskAgent))]
public class SoftwareTests(GroupTaskAgent agent)
{
    private int Downloads(string name) => agent.Get("/control/jobs").GetProperty("downloads").EnumerateArray().Count(x => x.GetString() == name);

    [Fact]
    public void DownloadFetchesAWhiteListedFileAndRunsIt()
    {
        agent.Post("/control/files", new { name = "tool.sh", text = $"echo \"$1\" > {agent.Out("tool.out")}" });
        var file = agent.Out("dl/tool.sh");
        agent.Invoke("Download", JsonSerializer.Serialize(new { Url = agent.Server.Url + "/files/tool.sh", FilePath = agent.Out("dl"), FileName = "tool.sh", Run = true, Command = "/bin/bash", Arguments = file + " fetched", WaitTimeInSeconds = 10 }));
        Assert.Equal("fetched\n", File.ReadAllText(agent.Out("tool.out")));
    }

    [Fact]
    public void InstallAppGivesTheInstallationsError()
    {
        // A URL off the white list is refused before any download: the command fails.
        Assert.False(agent.Post("/rm-invoke", new { method = "InstallApp", args = new[] { JsonSerializer.Serialize(new { LinkToSetup = "http://127.0.0.2/setup.sh" }) } }).TryGetProperty("result", out _));
        // The installation's failure (here the download of a missing file) is the command's result.
        var result = agent.Invoke("InstallApp", JsonSerializer.Serialize(new { LinkToSetup = agent.Server.Url + "/files/none.sh" }));
        Assert.Equal(2, JsonDocument.Parse(result.GetProperty("Result").GetString()!).RootElement.GetProperty("ResultCode").GetInt32());
    }

    [Fact]
    public async Task UpdateCheckForcesTheNewerBuildAtMostThreeTimesAnHour()
    {
        agent.Post("/control/files", new { name = "agent-update.sh", text = "exit 0" });
        agent.Post("/control/build", new { Version = "99.0.0.0", Url = agent.Server.Url + "/files/agent-update.sh" });
        var check = (CheckUpdateService)agent.Services.GetRequiredService<ICheckUpdateService>();
        for (var i = 0; i < 4; i++) await check.TryCheckUpdateAsync(false, false);
        // each forced update downloads the build (its hash check then fails: the hash route is a hidden-table name)
        Assert.Equal(3, Downloads("agent-update.sh"));
    }
}
