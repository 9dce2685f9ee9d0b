/*
 * Runs one update check: it fetches a signed manifest, verifies it against the options and the
 * current time, and then decides whether to stage and apply the package. CheckOnceAsync filters by
 * ring and reconciles the kill-switch and highest-accepted markers. It then refuses versions
 * blocked by a kill switch or an earlier rollback, and resumes any pending staged update through
 * HandlePendingAsync. Only after these checks does it evaluate policy, download, stage, record a
 * pending update and optionally apply it. ApplyPendingAsync turns the applicator's outcome into
 * marker updates: a deferral keeps the stage, a rollback records the failed version, and success
 * records the installed version.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Cyrorio.Updater.Configuration;
using Cyrorio.Updater.Infrastructure;
using Cyrorio.Updater.Models;
using Cyrorio.Updater.Security;

namespace Cyrorio.Updater.Application;

public sealed class UpdateCoordinator
{
	private readonly UpdaterOptions _options;
	private readonly TimeProvider _timeProvider;
	private readonly SignedManifestVerifier _verifier;
	private readonly UpdateHttpClient _httpClient;
	private readonly ZipPackageStager _stager;
    /// <summary>
    /// Highest version ever accepted; it is passed to policy evaluation, and kill-switch manifests
    /// older than it are ignored.
    /// </summary>
    private readonly VersionStateStore _highestAcceptedStore;
    /// <summary>
    /// Newest version that was rolled back; manifests at or below it are skipped.
    /// </summary>
    private readonly VersionStateStore _failedVersion;
    /// <summary>
    /// Highest kill-switch version seen; normal manifests must be strictly newer than it.
    /// </summary>
    private readonly VersionStateStore _killSwitchStore;
    /// <summary>
    /// Installed-version marker, compared against the configured InstalledVersion so the higher of
    /// the two is used.
    /// </summary>
    private readonly VersionStateStore _installedVersionStore;
    private readonly PendingUpdateStore _pendingStore;
    private readonly IUpdateApplicator _applicator;
    private readonly ILogger<UpdateCoordinator> _logger;

	public UpdateCoordinator(
		IOptions<UpdaterOptions> options,
		TimeProvider timeProvider,
		SignedManifestVerifier verifier,
		UpdateHttpClient httpClient,
		ZipPackageStager stager,
		VersionStateStore highestAcceptedStore,
        VersionStateStore killSwitchStore,
        VersionStateStore installedVersionStore,
        PendingUpdateStore pendingStore,
        IUpdateApplicator applicator,
        ILogger<UpdateCoordinator> logger)
    {
		_options = options.Value;
		_timeProvider = timeProvider;
		_verifier = verifier;
		_httpClient = httpClient;
		_stager = stager;
		_highestAcceptedStore = highestAcceptedStore;
        _killSwitchStore = killSwitchStore;
        _installedVersionStore = installedVersionStore;
        _pendingStore = pendingStore;
        _applicator = applicator;
        _logger = logger;
        // Unlike the other stores, this one is not injected; it is built here over a
        // "failed-version" file under the resolved data directory.
        _failedVersion = new VersionStateStore(Path.Combine(options.Value.ResolvedDataDirectory, "failed-version"));
    }

	public async Task CheckOnceAsync(CancellationToken cancellationToken)
	{
		var fetched = await _httpClient.FetchManifestAsync(cancellationToken).ConfigureAwait(false);
        // Verification runs before any manifest field is read, so ring, version and kill-switch
        // values come only from the verified result.
        var verified = _verifier.Verify(fetched.Manifest, fetched.Signature, _options, _timeProvider.GetUtcNow());
		// Ring names are matched case-insensitively.
		if (!verified.Manifest.Rings.Contains(_options.Ring, StringComparer.OrdinalIgnoreCase))
		{
            _logger.LogInformation("Signed update manifest {Version} does not target ring {Ring}", StrictVersion.Format(verified.Version), _options.Ring);
            return;
		}

        var highestKillSwitch = await _killSwitchStore.ReadAsync(cancellationToken).ConfigureAwait(false);
        var highestAccepted = await _highestAcceptedStore.ReadAsync(cancellationToken).ConfigureAwait(false);
        // Raising the accepted floor to a newer stored kill switch makes policy evaluation refuse
        // versions below it too. Example: kill switch 2.0.0 with accepted 1.5.0 advances accepted
        // to 2.0.0.
        if (highestKillSwitch is not null && (highestAccepted is null || highestKillSwitch > highestAccepted))
        {
            await _highestAcceptedStore.TryAdvanceAsync(highestKillSwitch, cancellationToken).ConfigureAwait(false);
            highestAccepted = highestKillSwitch;
        }

        // A kill-switch manifest is only recorded; nothing is downloaded or installed for it.
        if (verified.Manifest.KillSwitch)
        {
            // The comparison is strict, so a kill switch equal to the highest accepted version is
            // still recorded.
            if (highestAccepted is not null && verified.Version < highestAccepted)
            {
                _logger.LogInformation(
                    "Signed update kill switch {Version} is older than the highest accepted version {HighestAccepted}; it was ignored",
                    StrictVersion.Format(verified.Version),
                    StrictVersion.Format(highestAccepted));
                return;
            }

            await _killSwitchStore.TryAdvanceAsync(verified.Version, cancellationToken).ConfigureAwait(false);
            await _highestAcceptedStore.TryAdvanceAsync(verified.Version, cancellationToken).ConfigureAwait(false);
            _logger.LogWarning(
                "Signed update kill switch {Version} is active for ring {Ring}; no staged update at or below that version will be applied",
                StrictVersion.Format(verified.Version),
                _options.Ring);
            return;
        }

        // A kill switch at 2.0.0 blocks a normal manifest at 2.0.0 but lets 2.0.1 through.
        if (highestKillSwitch is not null && verified.Version <= highestKillSwitch)
        {
            _logger.LogWarning(
                "Update manifest {Version} cannot clear signed kill switch {KillSwitchVersion}; a strictly newer normal manifest is required",
                StrictVersion.Format(verified.Version),
                StrictVersion.Format(highestKillSwitch));
            return;
        }

        var failedVersion = await _failedVersion.ReadAsync(cancellationToken).ConfigureAwait(false);
        // Any version at or below the last rolled-back one waits for a newer release.
        if (failedVersion is not null && verified.Version <= failedVersion)
        {
            _logger.LogInformation("Update {Version} was previously rolled back and awaits a newer signed release", verified.Version);
            return;
        }

        var pending = await _pendingStore.ReadAsync(cancellationToken).ConfigureAwait(false);
        // A pending stage is settled first; HandlePendingAsync returns false only after a kill
        // switch discarded the stage, and then the current manifest is evaluated as its
        // replacement.
        if (pending is not null && await HandlePendingAsync(pending, verified, highestKillSwitch, cancellationToken).ConfigureAwait(false))
        {
            return;
        }

        var configuredVersion = StrictVersion.Parse(_options.InstalledVersion);
        var markerVersion = await _installedVersionStore.ReadAsync(cancellationToken).ConfigureAwait(false);
        // The newer of configured and marker version wins; for example, configured 1.0.0 with
        // marker 1.2.0 gives 1.2.0.
        var installedVersion = markerVersion is not null && markerVersion > configuredVersion ? markerVersion : configuredVersion;
        var decision = ManifestPolicyEvaluator.Evaluate(verified, _options.Ring, installedVersion, highestAccepted);
		if (!decision.IsEligible)
		{
            _logger.LogInformation("Update manifest was not eligible: {Decision}", decision.Detail);
			return;
		}

        // Declared outside the try block so the finally block can delete the downloaded archive on
        // every path.
        DownloadedPackage? download = null;
		try
		{
			download = await _httpClient.DownloadPackageAsync(verified, cancellationToken).ConfigureAwait(false);
			// The archive is staged under the version and the manifest's hash, and the result
			// names the staged directory.
			var staged = await _stager.StageAsync(download.Path, verified.Version, verified.PackageSha256!, cancellationToken).ConfigureAwait(false);
            var package = verified.Package!;
            // If the pending record cannot be saved, the staged directory is discarded and the
            // error rethrown, so staged files do not outlive their record.
            try
            {
                await _pendingStore.SaveAsync(verified.Version, verified.PackageSha256!, package.Length, _timeProvider.GetUtcNow(), cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                _stager.Discard(staged);
                throw;
            }

            // Highest accepted advances only once the stage and its pending record both exist.
            await _highestAcceptedStore.TryAdvanceAsync(verified.Version, cancellationToken).ConfigureAwait(false);
            _logger.LogInformation("Verified update {Version} was staged at {Directory}", StrictVersion.Format(verified.Version), staged.Directory);
            if (_options.ApplyAutomatically)
            {
                await ApplyPendingAsync(staged, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                _logger.LogInformation("Automatic update application is disabled; version {Version} remains staged", StrictVersion.Format(verified.Version));
            }
        }
		finally
		{
			// Only the temporary download is removed; the staged copy stays for a later apply.
			if (download is not null)
			{
				AtomicFile.TryDeleteFile(download.Path);
			}
		}
	}

	/// <summary>
	/// Returns true when the pending update fully settles this check, and false when the caller
	/// should go on to evaluate the current manifest.
	/// </summary>
	private async Task<bool> HandlePendingAsync(
		PendingUpdate pending,
		VerifiedUpdateManifest currentManifest,
        Version? highestKillSwitch,
		CancellationToken cancellationToken)
	{
		var pendingVersion = StrictVersion.Parse(pending.Version);
		var activeVersion = ReadVersionMarker(_options.CurrentDirectory);
		var pendingHash = Sha256Value.Parse(pending.PackageSha256);
		// Matching version and hash markers in the current directory mean the pending package is
		// already active.
		if (activeVersion == pendingVersion)
		{
			var activeHash = ReadPackageHashMarker(_options.CurrentDirectory);
			if (activeHash?.Equals(pendingHash) == true)
			{
				var backupDirectory = Path.Combine(_options.ResolvedInstallRoot, ".updates", "rollback");
				// With the rollback directory still present, the package goes back to the
				// applicator; without it, only the installed marker and the pending-record
				// deletion are redone.
				if (Directory.Exists(backupDirectory))
				{
					await ApplyPendingAsync(new StagedPackage(
						pendingVersion,
						pendingHash,
						Path.Combine(_options.StagingRoot, StrictVersion.Format(pendingVersion))), cancellationToken).ConfigureAwait(false);
				}
				else
				{
					await _installedVersionStore.TryAdvanceAsync(pendingVersion, cancellationToken).ConfigureAwait(false);
					await _pendingStore.DeleteAsync(cancellationToken).ConfigureAwait(false);
					_logger.LogInformation("Recovered completion state for already active update {Version}", pendingVersion);
				}
				return true;
			}
		}

        // A kill switch covering the pending version removes both its staged directory and its
        // pending record.
        if (highestKillSwitch is not null && pendingVersion <= highestKillSwitch)
        {
            var replacedStage = new StagedPackage(
                pendingVersion,
                pendingHash,
                Path.Combine(_options.StagingRoot, StrictVersion.Format(pendingVersion)));
            _stager.Discard(replacedStage);
            await _pendingStore.DeleteAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogWarning(
                "Discarded staged update {Version} because signed kill switch {KillSwitchVersion} superseded it; evaluating replacement manifest {ReplacementVersion}",
                StrictVersion.Format(pendingVersion),
                StrictVersion.Format(highestKillSwitch),
                StrictVersion.Format(currentManifest.Version));
            return false;
        }

		// With automatic application off, the stage is kept and the check ends here.
		if (!_options.ApplyAutomatically)
		{
			_logger.LogInformation("Update {Version} is staged and awaits automatic application being enabled", StrictVersion.Format(pendingVersion));
			return true;
		}

        // The pending record must still match the current signed manifest in version, hash and
        // package length; any mismatch throws instead of applying.
        if (pendingVersion != currentManifest.Version ||
            currentManifest.Package is null ||
            currentManifest.PackageSha256 is null ||
            !currentManifest.PackageSha256.Equals(Sha256Value.Parse(pending.PackageSha256)) ||
            currentManifest.Package.Length != pending.PackageLength)
        {
            throw new UpdateSecurityException("The staged update is no longer authorized by the current signed manifest.");
        }

        // Built the same way as in the other StagedPackage constructions: StagingRoot plus the
        // formatted version.
        var stagedDirectory = Path.Combine(_options.StagingRoot, StrictVersion.Format(pendingVersion));
        if (!Directory.Exists(stagedDirectory))
        {
            throw new UpdateSecurityException("The pending update staging directory is missing.");
        }

        await ApplyPendingAsync(new StagedPackage(pendingVersion, Sha256Value.Parse(pending.PackageSha256), stagedDirectory), cancellationToken).ConfigureAwait(false);
        return true;
	}

    private async Task ApplyPendingAsync(StagedPackage staged, CancellationToken cancellationToken)
    {
        try
        {
            await _applicator.ApplyAsync(staged, cancellationToken).ConfigureAwait(false);
        }
        catch (UpdateDeferredException exception)
        {
            _logger.LogInformation("Update {Version} remains staged. {Reason}", staged.Version, exception.Message);
            return;
        }
        catch (UpdateRolledBackException exception)
        {
            // CancellationToken.None lets the failure marker and cleanup complete even if
            // cancellation was requested. The recorded version then blocks this release and older
            // ones at the failed-version check.
            await _failedVersion.TryAdvanceAsync(staged.Version, CancellationToken.None).ConfigureAwait(false);
            await _pendingStore.DeleteAsync(CancellationToken.None).ConfigureAwait(false);
            _stager.Discard(staged);
            _logger.LogWarning(exception, "Update {Version} failed and the previous version was restored", staged.Version);
            return;
        }

        // Reached only when ApplyAsync returned normally.
        await _installedVersionStore.TryAdvanceAsync(staged.Version, cancellationToken).ConfigureAwait(false);
        await _pendingStore.DeleteAsync(cancellationToken).ConfigureAwait(false);
        _logger.LogInformation("Update {Version} was applied successfully", StrictVersion.Format(staged.Version));
    }

    /// <summary>
    /// A missing marker returns null. A size outside 1 to 128 bytes or an unparseable text throws,
    /// and trailing CR/LF is trimmed before the strict parse.
    /// </summary>
    private static Version? ReadVersionMarker(string directory)
    {
        var path = Path.Combine(directory, ".keystone-version");
        if (!File.Exists(path))
        {
            return null;
        }

        var info = new FileInfo(path);
        if (info.Length <= 0 || info.Length > 128) throw new UpdateSecurityException("The active version marker has an invalid size.");
        var text = File.ReadAllText(path).TrimEnd('\r', '\n');
        if (!StrictVersion.TryParse(text, out var version))
        {
            throw new UpdateSecurityException("The active version marker is invalid.");
        }

        return version;
    }

    /// <summary>
    /// Follows the same rules as the version marker: null when absent, and an exception on a bad
    /// size or a bad hash text.
    /// </summary>
    private static Sha256Value? ReadPackageHashMarker(string directory)
    {
        var path = Path.Combine(directory, ".keystone-package-sha256");
        if (!File.Exists(path))
        {
            return null;
        }

        var info = new FileInfo(path);
        if (info.Length <= 0 || info.Length > 128) throw new UpdateSecurityException("The active package hash marker has an invalid size.");
        var text = File.ReadAllText(path).TrimEnd('\r', '\n');
        if (!Sha256Value.TryParse(text, out var value))
        {
            throw new UpdateSecurityException("The active package hash marker is invalid.");
        }

        return value;
    }
}
