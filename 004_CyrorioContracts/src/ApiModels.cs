/*
 * Declares immutable records exchanged through the API: job snapshots, job creation requests,
 * audit entries and device enrollment details.
 */
using System.Text.Json;

namespace Cyrorio.Contracts;

public sealed record JobDto(
    Guid Id,
    Guid DeviceId,
    JobKind Kind,
    JobState State,
    DateTimeOffset CreatedAt,
    DateTimeOffset ExpiresAt,
    DateTimeOffset? StartedAt,
    DateTimeOffset? CompletedAt,
    string? RequestedBy,
    string? Output,
    string? Error,
    int ExitCode);

/// <summary>
/// TimeoutSeconds is 900 seconds (fifteen minutes) unless passed, and Payload stays raw JSON, so
/// this record fixes no payload shape for any JobKind.
/// </summary>
public sealed record CreateJobRequest(
    JobKind Kind,
    JsonElement Payload,
    int TimeoutSeconds = 900);

public sealed record AuditEventDto(
    Guid Id,
    DateTimeOffset OccurredAt,
    string? Actor,
    string Action,
    string TargetType,
    string? TargetId,
    string Outcome,
    string? Detail);

public sealed record EnrollmentRequest(
    string Token,
    string Hostname,
    string OperatingSystem,
    string OperatingSystemVersion,
    string AgentVersion,
    string PublicKeyPem);
