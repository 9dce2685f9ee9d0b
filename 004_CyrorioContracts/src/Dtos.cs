/*
 * Declares immutable positional records for service details, event log entries, update scan
 * results and alerts; being records, two instances compare equal when all their properties match.
 */
using System;
using System.Text.Json.Serialization;

namespace Cyrorio.Contracts;

public sealed record ServiceInfoDto(
    string Name,
    string DisplayName,
    string Status,
    string StartType,
    string Account);

public sealed record EventLogEntryDto(
    long RecordId,
    DateTimeOffset CreatedAt,
    string LogName,
    string Provider,
    int EventId,
    string Level,
    string Message);

/// <summary>
/// KnowledgeBaseId and Severity are nullable, so an update entry may carry neither value.
/// </summary>
public sealed record PatchStatusDto(
    string UpdateId,
    string Title,
    string? KnowledgeBaseId,
    string? Severity,
    bool RebootRequired,
    DateTimeOffset ScannedAt);

public sealed record AlertDto(
    Guid Id,
    Guid DeviceId,
    string DeviceName,
    string Rule,
    AlertSeverity Severity,
    string Message,
    DateTimeOffset FirstTriggeredAt,
    DateTimeOffset LastTriggeredAt,
    bool Acknowledged);
