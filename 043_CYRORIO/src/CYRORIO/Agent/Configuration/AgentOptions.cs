using System.ComponentModel.DataAnnotations;
using System;

namespace Cyrorio.Agent.Configuration;

/// <summary>
/// Configuration consumed exclusively by the agent host.
/// </summary>
public sealed class AgentOptions : IValidatableObject
{
    /// <summary>
    /// Configuration section bound by the generic host.
    /// </summary>
    public const string SectionName = "Agent";

    /// <summary>
    /// Central server base URI. Production deployments must use HTTPS.
    /// </summary>
    [Required]
    [Url]
	public string ServerUrl { get; set; } = "https://localhost:7240/";

	/// <summary>
	/// Optional PEM containing the exact root CA certificate chain for a private/lab CYRORIO server.
	/// Empty means trust the Windows root CA store.
	/// </summary>
	[MaxLength(16 * 1024)]
	public string ServerTlsRoot { get; set; } = string.Empty;

	/// <summary>
	/// Single-use enrollment token. Prefer encrypted local persistence after first enrollment.
	/// </summary>
	public string EnrollmentToken { get; set; } = string.Empty;

	/// <summary>
	/// Directory where the agent stores encrypted state, identity, and outbound spool data.
	/// </summary>
	public string DataDirectory { get; set; } = string.Empty;

	/// <summary>
	/// Interval between performance-metric collections.
	/// </summary>
	[Range(15, 3600)]
	public int CollectionIntervalSeconds { get; set; } = 60;

	/// <summary>
	/// Maximum random offset applied to each collection interval.
	/// </summary>
	[Range(0, 300)]
	public int CollectionJitterSeconds { get; set; } = 10;

	/// <summary>
	/// Maximum interval between lightweight liveness heartbeats. Immediate heartbeats are
	/// also emitted on service startup and online-state transitions.
	/// </summary>
	[Range(60, 3600)]
	public int HeartbeatIntervalSeconds { get; set; } = 300;

	/// <summary>
	/// Maximum interval between remote command fetches while the agent is running.
	/// </summary>
	[Range(5, 300)]
	public int CommandPollIntervalSeconds { get; set; } = 60;

	/// <summary>
	/// Maximum disk space allowed for the encrypted offline outbound metric queue.
	/// </summary>
	[Range(1, 50)]
	public int OfflineSpoolMaxMegabytes { get; set; } = 40;

	/// <summary>
	/// Initial delay before the first full inventory upload after enrollment.
	/// </summary>
	[Range(0, 3_600)]
	public int InitialInventoryDelaySeconds { get; set; } = 120;

	/// <summary>
	/// Maximum random offset applied to the initial inventory delay.
	/// </summary>
	[Range(0, 300)]
	public int InitialInventoryJitterSeconds { get; set; } = 180;

	/// <summary>
	/// Interval between full hardware, software, and update inventory uploads.
	/// </summary>
	[Range(1, 168)]
	public int InventoryIntervalHours { get; set; } = 24;

	/// <summary>
	/// Earliest local hour when a scheduled installation-and-reboot patch job may run.
	/// </summary>
	[Range(0, 23)]
	public int PatchWindowStartHour { get; set; } = 2;

	/// <summary>
	/// Exclusive local end of the scheduled patch window. Equal values allow every hour.
	/// </summary>
	[Range(1, 24)]
	public int PatchWindowEndHour { get; set; } = 5;

	/// <summary>
	/// Hard wall-clock limit, in seconds, for each remotely requested job.
	/// </summary>
	[Range(5, 60 * 60)]
	public int MaximumJobTimeoutSeconds { get; set; } = 15 * 60;

	/// <summary>
	/// Maximum bytes captured from each stdout/stderr stream for one job result.
	/// </summary>
	[Range(4 * 1024, 4 * 1024 * 1024)]
	public int MaximumJobOutputBytes { get; set; } = 64 * 1024;

	/// <summary>
	/// Local pipe name for broker-elevated jobs. The client verifies the connected server executable.
	/// Lab builds may override this with --Agent:PrivilegedBrokerPipeName=keystone-cyrorio-broker-dev-...
	/// after the dev installer registers the same executable under a separate service identity.
	/// </summary>
	[Required]
	public string PrivilegedBrokerPipeName { get; set; } = "keystone-cyrorio-broker";

	/// <summary>
	/// Per-request timeout used by the agent when consulting the local broker.
	/// </summary>
	[Range(1, 30)]
	public int BrokerConnectTimeoutSeconds { get; set; } = 5;

	/// <summary>
	/// Permits remotely requested PowerShell jobs.
	/// </summary>
	public bool EnablePowerShellJobs { get; set; }

	/// <summary>
	/// Permits remotely requested reboot jobs.
	/// </summary>
	public bool EnableRebootJobs { get; set; }

	/// <summary>
	/// Permits plaintext HTTP only for an isolated development lab. Production always requires HTTPS.
	/// </summary>
	public bool AllowInsecureHttp { get; set; }

	/// <summary>
	/// Empty path selects the machine-wide agent data directory.
	/// </summary>
	public string ResolvedDataDirectory
	{
		get
		{
			// Whitespace-only counts as unset. Environment variables are expanded first, and a
			// relative result is resolved against the process's current directory.
			if (!string.IsNullOrWhiteSpace(DataDirectory))
			{
				return Path.GetFullPath(Environment.ExpandEnvironmentVariables(DataDirectory));
			}

			return GetDefaultDataDirectory();
		}
	}

	/// <summary>
	/// Canonical server URL whose path is always treated as a base directory.
	/// </summary>
	public Uri ServerUri
	{
		get
		{
			// This throws when ServerUrl is not an absolute URI, so read it only after Validate
			// has accepted the options.
			var serverUri = new Uri(ServerUrl, UriKind.Absolute);
			if (serverUri.AbsoluteUri.EndsWith("/", StringComparison.Ordinal))
			{
				return serverUri;
			}

			return new Uri(serverUri.AbsoluteUri + "/");
		}
	}

	/// <inheritdoc />
	public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
	{
		// Stop at the first failure here, because every later check needs a parsed URI with a
		// host.
		if (!Uri.TryCreate(ServerUrl, UriKind.Absolute, out var serverUri) || string.IsNullOrWhiteSpace(serverUri.Host))
		{
			yield return new ValidationResult(
				$"{SectionName}:{nameof(ServerUrl)} must be an absolute HTTP or HTTPS URL with a host.",
				[nameof(ServerUrl)]);
			yield break;
		}

		// This is reported without stopping, so scheme errors still surface in the same validation
		// pass.
		if (!string.IsNullOrEmpty(serverUri.UserInfo))
		{
			yield return new ValidationResult(
				$"{SectionName}:{nameof(ServerUrl)} must not contain embedded credentials.",
				[nameof(ServerUrl)]);
		}

		// HTTPS satisfies every remaining rule, including any ServerTlsRoot, so nothing further
		// applies.
		if (string.Equals(serverUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
		{
			yield break;
		}

		// A custom root only has meaning for TLS. Any non-HTTPS scheme with a root is rejected,
		// whatever AllowInsecureHttp says.
		if (!string.IsNullOrEmpty(ServerTlsRoot))
		{
			yield return new ValidationResult(
				$"{SectionName}:{nameof(ServerTlsRoot)} requires an HTTPS server URL.",
				[nameof(ServerTlsRoot)]);
		}

		// AllowInsecureHttp relaxes only plain http. Other schemes fall through to the final error
		// even when it is enabled.
		if (string.Equals(serverUri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase))
		{
			if (!AllowInsecureHttp)
			{
				yield return new ValidationResult(
					$"{SectionName}:{nameof(ServerUrl)} requires HTTPS unless {SectionName}:{nameof(AllowInsecureHttp)} is explicitly enabled for an isolated development lab.",
					[nameof(ServerUrl), nameof(AllowInsecureHttp)]);
			}

			yield break;
		}

		yield return new ValidationResult(
			$"{SectionName}:{nameof(ServerUrl)} must use HTTPS, or HTTP only when {SectionName}:{nameof(AllowInsecureHttp)} is enabled for an isolated development lab.",
			[nameof(ServerUrl), nameof(AllowInsecureHttp)]);
	}

	private static string GetDefaultDataDirectory()
	{
		// On Windows, state lives under the machine-wide CommonApplicationData folder. Elsewhere
		// it sits in a "data" folder beside the binaries.
		if (OperatingSystem.IsWindows())
		{
			return Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"Keystone CYRORIO",
				SectionName);
		}

		return Path.Combine(AppContext.BaseDirectory, "data");
	}
}
