/*
 * Kinds of spooled agent payloads, written to JSON as their names rather than numbers.
 */
using System.Text.Json.Serialization;

namespace Cyrorio.Agent.Infrastructure;

[JsonConverter(typeof(JsonStringEnumConverter<AgentSpoolKind>))]
public enum AgentSpoolKind
{
    Heartbeat,
    Telemetry,
    Inventory,
    CommandResult
}
