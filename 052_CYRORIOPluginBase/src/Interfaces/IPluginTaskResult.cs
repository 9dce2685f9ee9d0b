namespace CYRORIO.Plugin.Base.Interfaces
{
    public interface IPluginTaskResult
    {
        Guid Guid { get; }
        DateTime Time { get; }
        Guid? StorageGuid { get; }
        string AuditText { get; }
        object Data { get; }
        bool IsDataEmpty();
    }
}
