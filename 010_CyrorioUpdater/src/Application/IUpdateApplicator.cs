/*
 * Contract for applying a staged update package, with cancellation support.
 */
using Cyrorio.Updater.Infrastructure;

namespace Cyrorio.Updater.Application;

public interface IUpdateApplicator
{
    Task ApplyAsync(StagedPackage package, CancellationToken cancellationToken);
}
