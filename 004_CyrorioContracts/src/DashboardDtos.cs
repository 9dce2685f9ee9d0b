/*
 * Immutable records for dashboard data: a fleet summary, one row per device, and a device detail
 * view.
 */
namespace Cyrorio.Contracts;

/// <summary>
/// The counts are plain ints and are not computed from the Devices or Alerts lists, so nothing here
/// keeps them in step.
/// </summary>
public sealed record DashboardSummaryDto(
    int TotalDevices,
    int OnlineDevices,
    int OfflineDevices,
    int MigrationRequiredDevices,
    int ActiveAlerts,
    int PendingPatches,
    IReadOnlyList<DeviceSummaryDto> Devices,
    IReadOnlyList<AlertDto> Alerts);

/// <summary>
/// The same row type is nested as the Summary of DeviceDetailDto.
/// </summary>
public sealed record DeviceSummaryDto(
    Guid Id,
    string Hostname,
    string LoggedOnUser,
    string OperatingSystem,
    string OperatingSystemVersion,
    DeviceConnectionState ConnectionState,
    LifecycleState LifecycleState,
    DateTimeOffset LastSeenAt,
    double CpuPercent,
    double MemoryPercent,
    double SystemDriveUsedPercent,
    double NetworkBytesPerSecond,
    string AgentVersion,
    IReadOnlyList<string> Tags);

/// <summary>
/// The device's own fields come through Summary rather than being repeated here.
/// </summary>
public sealed record DeviceDetailDto(
    DeviceSummaryDto Summary,
    HardwareInventoryDto Hardware,
    IReadOnlyList<SoftwareInventoryItemDto> Software,
    IReadOnlyList<PatchStatusDto> Patches,
    IReadOnlyList<MetricSampleDto> RecentMetrics,
    IReadOnlyList<JobDto> RecentJobs,
    IReadOnlyList<AuditEventDto> RecentAudit);
