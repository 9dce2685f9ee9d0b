using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using Microsoft.Win32;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Collectors;

/// <summary>
/// Hardware, installed software, patch state, and operating system details collected from the local machine.
/// </summary>
public sealed record InventorySnapshot(
	HardwareInventoryDto Hardware,
	IReadOnlyList<SoftwareInventoryItemDto> Software,
	IReadOnlyList<PatchStatusDto> Patches,
	string OperatingSystemName,
	Version OperatingSystemVersion,
	LifecycleState LifecycleState);
