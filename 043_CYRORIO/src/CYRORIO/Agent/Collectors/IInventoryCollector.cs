/*
 * Contract for gathering an inventory snapshot, optionally with a patch scan, and reporting the
 * operating system name.
 */
namespace Cyrorio.Agent.Collectors;

public interface IInventoryCollector
{
    Task<InventorySnapshot> CollectAsync(bool includePatchScan, CancellationToken cancellationToken);
    string GetOperatingSystemName();
}
