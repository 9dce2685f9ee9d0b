using Cyrorio.Agent.Infrastructure;

namespace Cyrorio.Agent.Tests;

public sealed class SpoolTests
{
    [Fact]
    public async Task DropsOldestPastTheCapAndDrainsOnlyWhatWasSent()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "spool.jsonl");
        var entries = Enumerable.Range(0, 5).Select(static i => AgentSpoolEnvelope.Create(AgentSpoolKind.Heartbeat, new string('x', 100) + i)).ToArray();
        var spool = new BoundedJsonlSpool(path, 3 * 260);
        foreach (var entry in entries) Assert.True(await spool.EnqueueAsync(entry, default));
        Assert.False(await spool.EnqueueAsync(AgentSpoolEnvelope.Create(AgentSpoolKind.Heartbeat, new string('x', 900)), default));

        var sent = new List<Guid>();
        // Entries 0 and 1 were dropped; the second send fails, so entries 3 and 4 stay.
        Assert.Equal(1, await spool.DrainAsync((envelope, _) => { sent.Add(envelope.Id); return Task.FromResult(sent.Count == 1); }, 100, default));
        Assert.Equal([entries[2].Id, entries[3].Id], sent);
        Assert.Equal(2, File.ReadAllLines(path).Length);
    }
}
