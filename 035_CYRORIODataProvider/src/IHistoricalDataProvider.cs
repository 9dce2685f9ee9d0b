using CYRORIO.Stat.Models.Interfaces;

namespace CYRORIO.DataProvider;

public interface IHistoricalDataProvider
{
    Task<(object data, Guid guid)> GetRetrospectiveResult(IEnumerable<ISupportDataDeleted> data, CancellationToken ct);
    void UpdateSnapshot(Guid? storageGuid, DateTime timestamp, string data);
}
