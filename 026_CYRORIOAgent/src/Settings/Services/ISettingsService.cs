namespace CYRORIO.Agent.Settings.Services
{
    /// <summary>Endpoints, identity and folders of the agent.</summary>
    public interface ISettingsService
    {
        string GetApiClientEndpoint();
        string GetWorkerNodeEndpoint();
        string GetSettingsServiceEndpoint();
        Guid GetOwnerId(bool required = false);
        string GetSELLARIOStageKey();
        Guid? GetCompanyId();
        void SetCompanyId(Guid? companyId);
        bool IsNetworkAgent();
        string GetZipDataStoreFolder();
        string GetSchedulerStore();
        string GetCommandResultStoreFolder();
        long MaxUploadFileSize { get; set; }
    }
}
