/*
 * Immutable single metric sample: percentages and rates as doubles, uptime and agent memory as
 * long counts.
 */
namespace Cyrorio.Contracts;

public sealed record MetricSampleDto(
    DateTimeOffset CollectedAt,
    double CpuPercent,
    double MemoryPercent,
    double SystemDriveUsedPercent,
    double NetworkBytesPerSecond,
    long UptimeSeconds,
    long AgentWorkingSetBytes);
