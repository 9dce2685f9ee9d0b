/*
 * Immutable records for installed software and running processes, where the nullable members may
 * be absent.
 */
namespace Cyrorio.Contracts;

public sealed record SoftwareInventoryItemDto(
    string Name,
    string? Version,
    string? Publisher,
    DateOnly? InstalledOn,
    string Architecture);

/// <summary>
/// Consumers must handle a null StartedAt.
/// </summary>
public sealed record ProcessInfoDto(
    int ProcessId,
    string Name,
    string UserName,
    double CpuPercent,
    long WorkingSetBytes,
    DateTimeOffset? StartedAt);
