using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Cyrorio.Agent.Configuration;

/// <summary>
/// Loads install material that must not live next to the service executable.
/// The MSI/Burn installer populates this key from the signed MSI command line.
/// </summary>
public static class WindowsAgentRegistryConfiguration
{
	private const string RegistryPath = @"SOFTWARE\Keystone CYRORIO\Agent";

	/// <summary>
	/// Returns non-secret and one-time enrollment values stored by the Windows installer.
	/// </summary>
	public static IReadOnlyDictionary<string, string?> Load()
	{
		if (!OperatingSystem.IsWindows())
		{
			return new Dictionary<string, string?>();
		}

		return LoadWindows();
	}

	/// <summary>
	/// Removes a one-time enrollment value after it is no longer needed for recovery.
	/// </summary>
	public static bool TryDeleteEnrollmentToken()
	{
		if (!OperatingSystem.IsWindows())
		{
			// There is no registry off Windows, so there is nothing to remove and the call reports
			// success.
			return true;
		}

		return TryDeleteWindowsEnrollmentToken();
	}

	[SupportedOSPlatform("windows")]
	private static IReadOnlyDictionary<string, string?> LoadWindows()
	{
		// The key is opened read-only so loading needs no write access. A missing key yields an
		// empty dictionary, leaving other configuration sources in effect.
		using var registryKey = Registry.LocalMachine.OpenSubKey(RegistryPath, writable: false);
		if (registryKey is null)
		{
			return new Dictionary<string, string?>();
		}

		// Keys take the "Agent:Name" form so they bind to AgentOptions. Note that the registry
		// value DataPath feeds DataDirectory.
		var values = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
		AddIfPresent(values, $"{AgentOptions.SectionName}:ServerUrl", registryKey.GetValue("ServerUrl") as string);
		AddIfPresent(values, $"{AgentOptions.SectionName}:ServerTlsRoot", registryKey.GetValue("ServerTlsRoot") as string);
		AddIfPresent(values, $"{AgentOptions.SectionName}:EnrollmentToken", registryKey.GetValue("EnrollmentToken") as string);
		AddIfPresent(values, $"{AgentOptions.SectionName}:DataDirectory", registryKey.GetValue("DataPath") as string);
		return values;
	}

	[SupportedOSPlatform("windows")]
	private static bool TryDeleteWindowsEnrollmentToken()
	{
		try
		{
			using var registryKey = Registry.LocalMachine.OpenSubKey(RegistryPath, writable: true);
			// A missing key or value counts as success. Only access-denied errors return false;
			// any other exception propagates to the caller.
			registryKey?.DeleteValue("EnrollmentToken", throwOnMissingValue: false);
			return true;
		}
		catch (UnauthorizedAccessException)
		{
			return false;
		}
		catch (System.Security.SecurityException)
		{
			return false;
		}
	}

	private static void AddIfPresent(IDictionary<string, string?> values, string key, string? value)
	{
		// Blank or whitespace registry values are left out rather than passed on as empty strings.
		if (!string.IsNullOrWhiteSpace(value))
		{
			values[key] = value;
		}
	}
}
