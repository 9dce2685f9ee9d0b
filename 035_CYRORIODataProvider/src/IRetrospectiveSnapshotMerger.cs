namespace CYRORIO.DataProvider;

public interface IRetrospectiveSnapshotMerger<T>
{
    IReadOnlyCollection<T> Merge(IEnumerable<T> old, IEnumerable<T> @new);
}
