/*
 * Immutable records for the messages an agent and server exchange: enrollment, heartbeats,
 * telemetry batches, inventory reports, and commands with their results. Every request and result
 * carries the DeviceId it concerns.
 */
using System.Text.Json;

namespace Cyrorio.Contracts;

public sealed record EnrollmentResponse(
    Guid DeviceId,
    string DeviceCertificatePem,
    string CertificateChainPem,
    Uri AgentWebSocketUri,
    int TelemetryIntervalSeconds,
    DateTimeOffset CertificateExpiresAt);

public sealed record HeartbeatRequest(
    Guid DeviceId,
    DateTimeOffset SentAt,
    string AgentVersion,
    string? LoggedOnUser,
    long UptimeSeconds,
    long AgentWorkingSetBytes);

public sealed record TelemetryBatchRequest(
    Guid DeviceId,
    IReadOnlyList<MetricSampleDto> Samples);

public sealed record InventoryReportRequest(
    Guid DeviceId,
    HardwareInventoryDto Hardware,
    IReadOnlyList<SoftwareInventoryItemDto> Software,
    IReadOnlyList<PatchStatusDto> Patches);

/// <summary>
/// Payload is kept as raw JSON, so its shape is not fixed here and must be read according to Kind.
/// </summary>
public sealed record AgentCommandEnvelope(
    Guid CommandId,
    Guid DeviceId,
    JobKind Kind,
    DateTimeOffset IssuedAt,
    DateTimeOffset ExpiresAt,
    string IdempotencyKey,
    string PayloadHash,
    JsonElement Payload);

/// <summary>
/// CommandId ties a result back to the envelope that issued it.
/// </summary>
public sealed record AgentCommandResult(
    Guid CommandId,
    Guid DeviceId,
    JobState State,
    DateTimeOffset OccurredAt,
    int ExitCode,
    string? Output,
    string? Error);
