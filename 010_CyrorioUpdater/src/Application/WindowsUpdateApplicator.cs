/*
 * Applies a staged update on Windows by swapping directories: the current version directory is
 * moved aside as a rollback backup, and the staged version is moved into its place. The agent and
 * broker services are stopped around the swap and later restarted. Before anything moves, paths
 * are normalized and checked for containment, and the staged payload's version and hash markers
 * must match the package. If a backup directory already exists at start, an earlier run was
 * interrupted, and the code rolls that run forward or back instead of applying. Failures after the
 * backup exists move the folders back and wrap the exception, so callers can tell whether the
 * previous version was restored.
 */
using System.Runtime.Versioning;
using System.ServiceProcess;
using Microsoft.Extensions.Options;
using Cyrorio.Updater.Configuration;
using Cyrorio.Updater.Infrastructure;
using Cyrorio.Updater.Security;

namespace Cyrorio.Updater.Application;

[SupportedOSPlatform("windows")]
public sealed class WindowsUpdateApplicator : IUpdateApplicator
{
    /// <summary>
    /// Read once from the options value at construction and shared by every apply call on this
    /// instance.
    /// </summary>
    private readonly UpdaterOptions _options;

    public WindowsUpdateApplicator(IOptions<UpdaterOptions> options)
    {
        _options = options.Value;
    }

    public async Task ApplyAsync(
        StagedPackage package, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(package);
        // Normalizing every path with GetFullPath lets the boundary checks compare resolved
        // absolute paths rather than relative or dotted forms.
        var installRoot = Path.GetFullPath(_options.ResolvedInstallRoot);
        var currentDirectory = Path.GetFullPath(_options.CurrentDirectory);
        var stagingRoot = Path.GetFullPath(_options.StagingRoot);
        var stagedDirectory = Path.GetFullPath(package.Directory);
        // The backup sits at installRoot\.updates\rollback, and whether it exists at start decides
        // between a fresh apply and recovery.
        var rollbackDirectory = Path.Combine(
            installRoot, ".updates", "rollback");
        ValidateApplyPathBoundaries(
            package.Version, installRoot, currentDirectory,
            stagingRoot, stagedDirectory);

        // When desktop apps are not managed the using holds null, which is allowed; otherwise
        // maintenance stays entered until the method ends on every path, recovery included.
        using var _ = _options.ManageDesktopApps
            ? await DesktopMaintenance.EnterAsync(installRoot, cancellationToken)
                .ConfigureAwait(false)
            : null;
        var services = new WindowsServiceManager(
            TimeSpan.FromSeconds(_options.ServiceOperationTimeoutSeconds));
        // Each snapshot records whether the service was active before the update, so later
        // restarts bring back only the services that were running.
        var agent = services.Capture(_options.AgentServiceName);
        var broker = services.Capture(_options.BrokerServiceName);

        // Recovery either returns after rolling an earlier run forward or throws; in neither case
        // is this package newly applied.
        if (Directory.Exists(rollbackDirectory))
        {
            await RecoverInterruptedSwapAsync(
                package, services, agent, broker, currentDirectory, stagedDirectory,
                rollbackDirectory, cancellationToken).ConfigureAwait(false);
            return;
        }
        // The payload is checked only on the fresh-apply path, after the services are captured but
        // before any service is stopped.
        ValidateStagedPayload(package.Version, package.PackageSha256, stagedDirectory);
        // Without a current directory there would be nothing to move into the backup, so a failed
        // swap could not be undone.
        if (!Directory.Exists(currentDirectory))
            throw new UpdateSecurityException(
                "The managed current version directory is missing; refusing a non-rollbackable first swap.");
        bool stopped = false, backupCreated = false;
        try
        {
            // The flag is set before the first stop, so a stop failing partway still sends the
            // generic catch to restart the services that were active.
            stopped = true;
            await services.StopAsync(agent.Name, cancellationToken).ConfigureAwait(false);
            await services.StopAsync(broker.Name, cancellationToken).ConfigureAwait(false);
            // From here the backup exists, so even if the staged directory fails to move, the
            // rollback catch moves the backup back into place.
            Directory.Move(currentDirectory, rollbackDirectory);
            backupCreated = true;
            Directory.Move(stagedDirectory, currentDirectory);
            await RestoreActiveServicesAsync(
                services, broker, agent, cancellationToken).ConfigureAwait(false);
            await VerifyHealthAsync(
                services, broker, agent, cancellationToken).ConfigureAwait(false);
            // The backup is deleted only after the health check passes. Until then its presence
            // lets the next run recover. From here a failure keeps the healthy swap: a partly
            // deleted backup is left for the next run's roll forward, not moved back into place.
            stopped = backupCreated = false;
            // The parent passed is installRoot\.updates, which is the backup's actual parent, so
            // the deletion guard accepts it.
            DeleteContainedDirectory(rollbackDirectory, Path.Combine(installRoot, ".updates"));
        }
        catch (Exception applyException) when (backupCreated)
        {
            // TryRollbackAsync never throws; it returns the failure or null, and it uses
            // CancellationToken.None so a cancelled apply still gets restored.
            var rollbackException = await TryRollbackAsync(
                services, broker, agent, currentDirectory, stagedDirectory,
                rollbackDirectory).ConfigureAwait(false);
            // UpdateRolledBackException means the previous version is back in place; the
            // AggregateException carries both the apply failure and the rollback failure.
            throw rollbackException is null
                ? new UpdateRolledBackException(
                    "The update failed and the previous version was restored.",
                    applyException)
                : new AggregateException(
                    "The update failed and rollback was not completely successful.",
                    applyException, rollbackException);
        }
        catch
        {
            // Reached when no backup exists, so the folders are untouched and restarting is
            // enough, or when deleting the backup failed after the services came back healthy.
            if (stopped)
                await RestoreActiveServicesBestEffortAsync(
                    services, broker, agent).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// The markers in the current directory decide the direction. A match with this exact package
    /// means the swap had finished, so only cleanup remains; anything else restores the backup and
    /// always ends in an exception.
    /// </summary>
    private async Task RecoverInterruptedSwapAsync(
        StagedPackage package,
        WindowsServiceManager services,
        ServiceSnapshot agent,
        ServiceSnapshot broker,
        string currentDirectory,
        string stagedDirectory, string rollbackDirectory, CancellationToken cancellationToken)
    {
        // The current directory can be missing if a run stopped between the two moves; a null
        // version then forces the rollback branch.
        var currentVersion = Directory.Exists(currentDirectory)
            ? ReadVersionMarker(currentDirectory) : null;
        // The null-conditional comparison with true treats a missing or unparsable hash marker as
        // a mismatch.
        if (currentVersion == package.Version &&
            ReadPackageHashMarker(currentDirectory)?.Equals(package.PackageSha256) == true)
        {
            // Roll forward: cleanup after the workflow and verification completed.
            try
            {
                // Only the agent is started and checked here, whether or not it was active when
                // captured.
                await services.StartAsync(agent.Name, cancellationToken).ConfigureAwait(false);
                await Task.Delay(
                    TimeSpan.FromSeconds(_options.HealthStabilizationSeconds),
                    cancellationToken).ConfigureAwait(false);
                await services.EnsureRunningAsync(agent.Name, cancellationToken)
                    .ConfigureAwait(false);
                DeleteContainedDirectory(rollbackDirectory, Path.GetDirectoryName(rollbackDirectory));
            }
            catch (Exception failure)
            {
                // Setting WasActive to true on the copy makes the rollback restart the agent,
                // since this branch had started it.
                var forwardRollbackException = await TryRollbackAsync(
                    services, broker, agent with { WasActive = true }, currentDirectory,
                    stagedDirectory, rollbackDirectory).ConfigureAwait(false);
                throw forwardRollbackException is null
                    ? new UpdateRolledBackException(
                        "The interrupted update failed validation and was rolled back.",
                        failure)
                    : new AggregateException(
                        "The interrupted update and rollback both failed.",
                        failure, forwardRollbackException);
            }
            return;
        }

        // Reached when the current directory is missing or holds a different version or hash.
        var rollbackException = await TryRollbackAsync(
            services, broker, agent, currentDirectory, stagedDirectory, rollbackDirectory)
            .ConfigureAwait(false);
        if (rollbackException is null)
        {
            try
            {
                // The agent is started even if it was inactive when captured, and with no
                // cancellation, so a cancelled request cannot skip the restart.
                await services.StartAsync(agent.Name, CancellationToken.None)
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                rollbackException = exception;
            }
        }
        // Both outcomes throw; a clean rollback gives an exception with no inner exception, so the
        // caller still learns that nothing was applied.
        throw rollbackException is null
            ? new InvalidOperationException(
                "An interrupted update swap was rolled back; the update was not applied.")
            : new InvalidOperationException(
                "An interrupted update swap could not be recovered.",
                rollbackException);
    }

    private async Task<Exception?> TryRollbackAsync(
        WindowsServiceManager services, ServiceSnapshot broker, ServiceSnapshot agent,
        string currentDirectory, string stagedDirectory,
        string rollbackDirectory)
    {
        try
        {
            await StopServicesBestEffortAsync(services, agent, broker)
                .ConfigureAwait(false);
            // If both directories exist, it is unclear which holds the new version, so the code
            // stops rather than overwrite either one.
            if (Directory.Exists(stagedDirectory) && Directory.Exists(currentDirectory))
                throw new IOException(
                    "Both current and staging directories exist during rollback; state is ambiguous.");
            // The new version goes back to the staging path, which frees the current path for the
            // backup.
            if (!Directory.Exists(stagedDirectory) && Directory.Exists(currentDirectory))
                Directory.Move(currentDirectory, stagedDirectory);
            // When this throws, the new version may already have moved to the staging path,
            // leaving the current path empty.
            if (!Directory.Exists(rollbackDirectory))
                throw new DirectoryNotFoundException(
                    "The rollback version directory is missing.");
            Directory.Move(rollbackDirectory, currentDirectory);
            await RestoreActiveServicesAsync(
                services, broker, agent, CancellationToken.None).ConfigureAwait(false);
            return null;
        }
        catch (Exception exception)
        {
            return exception;
        }
    }

    /// <summary>
    /// Each active service is checked, then again after HealthStabilizationSeconds, so a service
    /// that starts and then exits fails verification. With a value of zero the two checks run back
    /// to back.
    /// </summary>
    private async Task VerifyHealthAsync(
        WindowsServiceManager services,
        ServiceSnapshot broker,
        ServiceSnapshot agent,
        CancellationToken cancellationToken)
    {
        if (broker.WasActive)
            await services.EnsureRunningAsync(broker.Name, cancellationToken)
                .ConfigureAwait(false);
        if (agent.WasActive)
            await services.EnsureRunningAsync(agent.Name, cancellationToken)
                .ConfigureAwait(false);
        await Task.Delay(
            TimeSpan.FromSeconds(_options.HealthStabilizationSeconds),
            cancellationToken).ConfigureAwait(false);
        if (broker.WasActive)
            await services.EnsureRunningAsync(broker.Name, cancellationToken)
                .ConfigureAwait(false);
        if (agent.WasActive)
            await services.EnsureRunningAsync(agent.Name, cancellationToken)
                .ConfigureAwait(false);
    }

    /// <summary>
    /// The broker is started before the agent, the reverse of the stop order in ApplyAsync.
    /// </summary>
    private static async Task RestoreActiveServicesAsync(
        WindowsServiceManager services,
        ServiceSnapshot broker,
        ServiceSnapshot agent,
        CancellationToken cancellationToken)
    {
        if (broker.WasActive)
            await services.StartAsync(broker.Name, cancellationToken)
                .ConfigureAwait(false);
        if (agent.WasActive)
            await services.StartAsync(agent.Name, cancellationToken)
                .ConfigureAwait(false);
    }

    /// <summary>
    /// Errors are swallowed so that the caller's rethrow reports the original failure.
    /// </summary>
    private static async Task RestoreActiveServicesBestEffortAsync(
        WindowsServiceManager services, ServiceSnapshot broker,
        ServiceSnapshot agent)
    {
        try
        {
            await RestoreActiveServicesAsync(
                services, broker, agent, CancellationToken.None)
                .ConfigureAwait(false);
        }
        catch
        {
            // The original failure remains authoritative.
        }
    }

    /// <summary>
    /// Each stop has its own try, so a failure stopping the agent still lets the broker be stopped.
    /// </summary>
    private static async Task StopServicesBestEffortAsync(
        WindowsServiceManager services, ServiceSnapshot agent, ServiceSnapshot broker)
    {
        try { await services.StopAsync(agent.Name, CancellationToken.None).ConfigureAwait(false); }
        catch { }
        try { await services.StopAsync(broker.Name, CancellationToken.None).ConfigureAwait(false); }
        catch { }
    }

    /// <summary>
    /// The staged path must equal stagingRoot joined with the formatted version, compared
    /// case-insensitively, and must lie strictly inside the staging root.
    /// </summary>
    private static void ValidateApplyPathBoundaries(
        Version version, string installRoot, string currentDirectory,
        string stagingRoot, string stagedDirectory)
    {
        var expectedStaged = Path.Combine(stagingRoot, StrictVersion.Format(version));
        if (!string.Equals(stagedDirectory, expectedStaged, StringComparison.OrdinalIgnoreCase) ||
            !IsContained(stagingRoot, stagedDirectory))
            throw new UpdateSecurityException("The staged package path is not the expected version directory.");
        if (!IsContained(installRoot, currentDirectory))
            throw new UpdateSecurityException("The current version path is outside the install root.");
        // ProcessPath can be null, and the check is then skipped; an updater inside the current
        // directory would be moved away during the swap.
        var updaterPath = Environment.ProcessPath;
        if (updaterPath is not null && IsContained(currentDirectory, updaterPath))
            throw new UpdateSecurityException(
                "The updater executable must be installed outside the managed current directory.");
    }

    /// <summary>
    /// A missing marker reads as null and fails the comparisons, as does a value that differs.
    /// </summary>
    private void ValidateStagedPayload(Version version, Sha256Value packageSha256, string stagedDirectory)
    {
        if (ReadVersionMarker(stagedDirectory) != version ||
            ReadPackageHashMarker(stagedDirectory)?.Equals(packageSha256) != true)
            throw new UpdateSecurityException("The staged package markers are missing or do not match.");
        if (!File.Exists(Path.Combine(stagedDirectory, "agent", "Cyrorio.Agent.exe")) ||
            !File.Exists(Path.Combine(stagedDirectory, "broker", "Cyrorio.Broker.exe")))
            throw new UpdateSecurityException("The staged package is missing the agent or broker executable.");
        if (_options.ManageDesktopApps &&
            DesktopMaintenance.RequiredFiles.Any(file =>
                !File.Exists(Path.Combine(stagedDirectory, file))))
            throw new UpdateSecurityException(
                "The staged package is missing a required Windows support application.");
    }

    /// <summary>
    /// Returns null when the marker is missing or does not parse, but throws when it is empty or
    /// larger than 128 bytes. Only trailing CR and LF are trimmed, so other whitespace is left for
    /// the parser to reject.
    /// </summary>
    private static Version? ReadVersionMarker(string directory)
    {
        const long MaximumSize = 128;
        var path = Path.Combine(directory, ".keystone-version");
        if (!File.Exists(path)) return null;
        var info = new FileInfo(path);
        if (info.Length is <= 0 or > MaximumSize)
            throw new UpdateSecurityException("A version marker has an invalid size.");
        var value = File.ReadAllText(path).TrimEnd('\r', '\n');
        return StrictVersion.TryParse(value, out var parsed) ? parsed : null;
    }

    /// <summary>
    /// Follows the same size and parsing rules as the version marker.
    /// </summary>
    private static Sha256Value? ReadPackageHashMarker(string directory)
    {
        const long MaximumSize = 128;
        var path = Path.Combine(directory, ".keystone-package-sha256");
        if (!File.Exists(path)) return null;
        var info = new FileInfo(path);
        if (info.Length is <= 0 or > MaximumSize)
            throw new UpdateSecurityException("A package hash marker has an invalid size.");
        var value = File.ReadAllText(path).TrimEnd('\r', '\n');
        return Sha256Value.TryParse(value, out var parsed) ? parsed : null;
    }

    /// <summary>
    /// Appending the separator keeps siblings out, so for root C:\app, C:\app\x is contained while
    /// C:\appdata and C:\app itself are not. Trimming the root makes C:\app\ behave like C:\app.
    /// </summary>
    private static bool IsContained(string root, string candidate)
    {
        var normalizedRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
        var normalizedCandidate = Path.GetFullPath(candidate);
        return normalizedCandidate.StartsWith(
            normalizedRoot + Path.DirectorySeparatorChar,
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Deletion is recursive and proceeds only when the path's immediate parent equals the expected
    /// parent; a null parent throws ArgumentNullException before anything is deleted.
    /// </summary>
    private static void DeleteContainedDirectory(string path, string? parent)
    {
        var normalizedParent = Path.GetFullPath(parent ?? throw new ArgumentNullException(nameof(parent)))
            .TrimEnd(Path.DirectorySeparatorChar);
        var normalizedPath = Path.GetFullPath(path);
        var actualParent = Path.GetDirectoryName(normalizedPath);
        if (!string.Equals(
            actualParent, normalizedParent, StringComparison.OrdinalIgnoreCase))
            throw new UpdateSecurityException(
                "Refusing to delete an update directory outside its expected parent.");
        Directory.Delete(normalizedPath, true);
    }
}
