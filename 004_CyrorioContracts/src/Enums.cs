/*
 * Enumerations for lifecycle, device connection, job kind, job state and alert severity. Each one
 * carries a JSON converter attribute, so System.Text.Json writes and reads member names rather
 * than numbers.
 */
using System;
using System.Text.Json.Serialization;

namespace Cyrorio.Contracts;

/// <summary>
/// Because JSON holds the text, renaming a member changes the serialized value, while reordering
/// members does not.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<LifecycleState>))]
public enum LifecycleState
{
    Supported,
    MigrationRequired,
    Unsupported,
    Unknown
}

[JsonConverter(typeof(JsonStringEnumConverter<DeviceConnectionState>))]
public enum DeviceConnectionState
{
    Online,
    Offline,
    Stale,
    Disabled
}

[JsonConverter(typeof(JsonStringEnumConverter<JobKind>))]
public enum JobKind
{
    PowerShell,
    ProcessList,
    ServiceList,
    EventLogQuery,
    PatchScan,
    Reboot,
    InventoryRefresh
}

[JsonConverter(typeof(JsonStringEnumConverter<JobState>))]
public enum JobState
{
    Pending,
    Leased,
    Accepted,
    Running,
    Succeeded,
    Failed,
    Canceled,
    TimedOut,
    Delivered,
    Rejected,
    Expired
}

[JsonConverter(typeof(JsonStringEnumConverter<AlertSeverity>))]
public enum AlertSeverity
{
    Info,
    Warning,
    Critical
}
