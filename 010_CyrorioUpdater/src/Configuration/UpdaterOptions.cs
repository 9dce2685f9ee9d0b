namespace Cyrorio.Updater.Configuration;

/// <summary>
/// Bound from the "Updater" configuration section.
/// </summary>
public sealed class UpdaterOptions
{
    /// <summary>Absolute URL of the signed manifest; its detached signature is at the same URL plus ".sig".</summary>
    public string ManifestUrl { get; set; } = "";

    /// <summary>Base64 DER (SubjectPublicKeyInfo) of the ECDSA P-256 key that signs manifests.</summary>
    public string TrustedPublicKey { get; set; } = "";

    public string Ring { get; set; } = "stable";
    public string InstalledVersion { get; set; } = "0.0.0";
    public string? InstallRoot { get; set; }
    public string? DataDirectory { get; set; }
    public string AgentServiceName { get; set; } = "KeystoneCyrorioAgent";
    public string BrokerServiceName { get; set; } = "KeystoneCyrorioBroker";
    public bool ApplyAutomatically { get; set; } = true;
    public bool ManageDesktopApps { get; set; } = true;
    public int ServiceOperationTimeoutSeconds { get; set; } = 30;
    public int HealthStabilizationSeconds { get; set; } = 15;
    public int CheckIntervalMinutes { get; set; } = 60;

    /// <summary>Check once and exit instead of checking every <see cref="CheckIntervalMinutes"/>.</summary>
    public bool RunOnce { get; set; }

    /// <summary>The updater lives in &lt;InstallRoot&gt;\updater, outside the managed current directory.</summary>
    public string ResolvedInstallRoot => InstallRoot is { Length: > 0 } root ? Path.GetFullPath(root) : DefaultInstallRoot();

    public string ResolvedDataDirectory => DataDirectory is { Length: > 0 } data ? Path.GetFullPath(data) : Path.Combine(ResolvedInstallRoot, ".updates", "state");
    public string CurrentDirectory => Path.Combine(ResolvedInstallRoot, "current");
    public string StagingRoot => Path.Combine(ResolvedInstallRoot, ".updates", "staging");

    private static string DefaultInstallRoot()
    {
        var baseDirectory = new DirectoryInfo(AppContext.BaseDirectory);
        return baseDirectory.Name.Equals("updater", StringComparison.OrdinalIgnoreCase) && baseDirectory.Parent is not null
            ? baseDirectory.Parent.FullName
            : baseDirectory.FullName;
    }
}
