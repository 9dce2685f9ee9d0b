using System.Text.Json;

namespace Cyrorio.Agent.Infrastructure;

/// <summary>
/// One outbound payload, kept as raw JSON so the spool can hold every kind. Id and CreatedAt let the
/// server recognise a replayed envelope.
/// </summary>
public sealed record AgentSpoolEnvelope(Guid Id, AgentSpoolKind Kind, DateTimeOffset CreatedAt, JsonElement Payload)
{
    internal static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static AgentSpoolEnvelope Create<T>(AgentSpoolKind kind, T payload) =>
        new(Guid.NewGuid(), kind, DateTimeOffset.UtcNow, JsonSerializer.SerializeToElement(payload, JsonOptions));
}
