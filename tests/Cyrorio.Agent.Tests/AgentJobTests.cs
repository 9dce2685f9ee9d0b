using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Cyrorio.Agent.Configuration;
using Cyrorio.Agent.Infrastructure;
using Cyrorio.Agent.Services;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Tests;

// One class per job so that xunit runs the labs side by side.
public sealed class EnrollmentJob
{
    [Fact]
    public async Task WrongTokenIsRetriedAndIdentitySurvivesRestart()
    {
        using var lab = new Lab();
        await lab.StartServerAsync();
        lab.StartAgent("wrong");
        await Lab.Until(() => Task.FromResult(lab.AgentLog.Contains("Enrollment failed; retrying in")));
        lab.StopAgent();
        lab.StartAgent();
        await Lab.Until(() => Task.FromResult(lab.AgentLog.Contains("Agent enrolled as device")));
        var device = await lab.EnrolledDeviceAsync();
        lab.StopAgent();
        lab.StartAgent("wrong");
        await Lab.Until(() => Task.FromResult(lab.AgentLog.Contains("enrolled=True")));
        Assert.Equal(device, Assert.Single((await lab.GetAsync("api/devices")).EnumerateArray()).GetProperty("id").GetGuid());
    }
}

public sealed class HeartbeatAndTelemetryJob
{
    [Fact]
    public async Task BothArrive()
    {
        using var lab = new Lab();
        await lab.StartServerAsync();
        lab.StartAgent();
        var device = await Lab.Until(async () =>
        {
            var state = await lab.DeviceAsync();
            return state.GetProperty("heartbeats").GetArrayLength() > 0 && state.GetProperty("telemetry").GetArrayLength() > 0 ? (JsonElement?)state : null;
        });
        Assert.True(device!.Value.GetProperty("heartbeats")[0].GetProperty("uptimeSeconds").GetInt64() > 0);
        Assert.Single(device.Value.GetProperty("telemetry")[0].GetProperty("samples").EnumerateArray());
    }
}

public sealed class InventoryJob
{
    [Fact]
    public async Task PortableInventoryArrives()
    {
        using var lab = new Lab();
        await lab.StartServerAsync();
        lab.StartAgent();
        var inventory = await Lab.Until(async () =>
            (await lab.DeviceAsync()).GetProperty("inventory").EnumerateArray().Select(static item => (JsonElement?)item).FirstOrDefault());
        Assert.Equal(Environment.ProcessorCount, inventory!.Value.GetProperty("hardware").GetProperty("logicalProcessors").GetInt32());
        Assert.NotEmpty(inventory.Value.GetProperty("hardware").GetProperty("disks").EnumerateArray());
    }
}

public sealed class CommandJob
{
    [Fact]
    public async Task ProcessListRunsOnceAndBadCommandsAreRejected()
    {
        using var lab = new Lab();
        await lab.StartServerAsync();
        lab.StartAgent();
        var device = await lab.EnrolledDeviceAsync();
        var job = await (await lab.Http.PostAsJsonAsync($"api/devices/{device}/jobs", new CreateJobRequest(JobKind.ProcessList, JsonDocument.Parse("{}").RootElement)))
            .Content.ReadFromJsonAsync<JobDto>();
        var now = DateTimeOffset.UtcNow;
        var payload = JsonDocument.Parse("{}").RootElement;
        var good = new AgentCommandEnvelope(Guid.NewGuid(), device, JobKind.ProcessList, now, now.AddMinutes(5), "k", CommandIntegrity.ComputePayloadHash(payload), payload);
        AgentCommandEnvelope[] bad = [good with { ExpiresAt = now.AddMinutes(-1) }, good with { DeviceId = Guid.NewGuid() }, good with { PayloadHash = new string('0', 64) }];
        foreach (var command in bad)
            await lab.Http.PostAsJsonAsync($"api/devices/{device}/commands", command with { CommandId = Guid.NewGuid() });

        var first = await FinalAsync(lab, job!.Id, 3);
        Assert.Contains($"\"processId\":{lab.AgentProcessId},", first.GetProperty("job").GetProperty("output").GetString());
        await lab.Http.PostAsync($"api/jobs/{job.Id}/requeue", null);
        var replayed = (await FinalAsync(lab, job.Id, 4)).GetProperty("results");
        // Replayed from the completion journal: same output, no second Accepted/Running.
        Assert.Equal(replayed[2].GetProperty("output").GetString(), replayed[3].GetProperty("output").GetString());
        Assert.Equal(["Accepted", "Running", "Succeeded", "Succeeded"], replayed.EnumerateArray().Select(static result => result.GetProperty("state").GetString()!));
        var states = await Lab.Until(async () =>
        {
            var jobs = (await lab.GetAsync($"api/devices/{device}/jobs")).EnumerateArray().Skip(1).Select(static job => job.GetProperty("state").GetString()!).ToArray();
            return jobs.Contains("Pending") || jobs.Contains("Leased") ? null! : jobs;
        });
        Assert.Equal(["Expired", "Rejected", "Rejected"], states);
    }

    private static Task<JsonElement> FinalAsync(Lab lab, Guid job, int results) => Lab.Until(async () =>
    {
        var state = await lab.GetAsync($"api/jobs/{job}");
        return state.GetProperty("results").GetArrayLength() >= results ? (JsonElement?)state : null;
    }).ContinueWith(static task => task.Result!.Value);
}

public sealed class OfflineSpoolJob
{
    [Fact]
    public async Task EnvelopesAreSpooledWhileTheServerIsDownAndFlushedAfter()
    {
        using var lab = new Lab();
        await lab.StartServerAsync();
        lab.StartAgent();
        await Lab.Until(() => Task.FromResult(lab.AgentLog.Contains("Agent enrolled as device")));
        var spool = new FileInfo(Path.Combine(lab.DataDirectory, "offline-spool.jsonl"));
        lab.StopServer();
        var spooledTelemetry = await Lab.Until(() => Task.FromResult(File.Exists(spool.FullName)
            ? File.ReadAllLines(spool.FullName).FirstOrDefault(static line => line.Contains("\"kind\":\"Telemetry\""))! : null!));
        await lab.StartServerAsync();
        await Lab.Until(() => { spool.Refresh(); return Task.FromResult(spool.Length == 0); });
        var id = JsonDocument.Parse(spooledTelemetry).RootElement.GetProperty("payload").GetProperty("samples")[0].GetProperty("collectedAt").GetString();
        Assert.Contains((await lab.DeviceAsync()).GetProperty("telemetry").EnumerateArray(), item => item.GetProperty("samples")[0].GetProperty("collectedAt").GetString() == id);
    }
}

public sealed class UserIssueJob
{
    [Fact]
    public async Task UploadsWithAndWithoutEvidence()
    {
        using var lab = new Lab();
        await lab.StartServerAsync();
        // The named-pipe intake is Windows-only; this follows it from the point where it calls the API client.
        var options = Options.Create(new AgentOptions { ServerUrl = $"http://127.0.0.1:{lab.Port}/", AllowInsecureHttp = true });
        var store = new AgentIdentityStore(lab.DataDirectory);
        using var api = new AgentApiClient(options, NullLogger<AgentApiClient>.Instance);
        var enrollment = await api.EnrollAsync(new EnrollmentRequest(Lab.Token, "lab", "os", "1.0", "1.0", await store.GetOrCreatePublicKeyPemAsync(default)), default);
        var identity = await store.SaveEnrollmentAsync(enrollment!, default);
        var png = RandomNumberGenerator.GetBytes(100);

        Assert.True(await api.UploadUserIssueAsync(identity, Guid.NewGuid(), @"LAB\user", "Printer is offline", IssueEvidence.None, null, default));
        Assert.True(await api.UploadUserIssueAsync(identity, Guid.NewGuid(), @"LAB\user", "See picture", IssueEvidence.Screenshot, new MemoryStream(png), default));
        Assert.False(await api.UploadUserIssueAsync(identity, Guid.NewGuid(), null, "Too small", IssueEvidence.Screenshot, new MemoryStream(png[..5]), default));

        var issues = (await lab.DeviceAsync()).GetProperty("issues");
        Assert.Equal(2, issues.GetArrayLength());
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(png)), issues[1].GetProperty("evidenceSha256").GetString());
    }
}
