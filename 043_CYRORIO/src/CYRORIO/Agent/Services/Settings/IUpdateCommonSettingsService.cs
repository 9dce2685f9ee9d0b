namespace CYRORIO.Agent.Services.Settings
{
    /// <summary>Loads the product's common (uninstall) settings from the settings service.</summary>
    public interface IUpdateCommonSettingsService : IUpdateSettingsServiceBase
    {
    }
}
