/*
 * Immutable records that describe a machine's hardware, including a list of per-disk records with
 * name, file system and byte sizes.
 */
namespace Cyrorio.Contracts;

public sealed record HardwareInventoryDto(
    string Manufacturer,
    string Model,
    string SerialNumber,
    string CpuName,
    int LogicalProcessors,
    long TotalMemoryBytes,
    string BiosVersion,
    IReadOnlyList<DiskInventoryDto> Disks,
    DateTimeOffset CollectedAt);

/// <summary>
/// Both sizes are byte counts, so used space is TotalBytes minus FreeBytes.
/// </summary>
public sealed record DiskInventoryDto(
    string Name,
    string FileSystem,
    long TotalBytes,
    long FreeBytes);
