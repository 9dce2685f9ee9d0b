/*
 * Fetches a product's custom settings from a remote settings service and applies the uninstall
 * part of them to a local file. The constructor builds one settings client; TryUpdateSettingsAsync
 * calls down into the uninstall fetch, which calls SetUninstallSettings to write or delete the
 * file. Errors are logged at each level, rethrown from the fetch, and turned into false plus an
 * OnError event at the top.
 */
using SELLARIO.Settings.Client;
using SELLARIO.Settings.Models.Enums;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Extensions;
using CYRORIO.Agent.Services.Base;
using CYRORIO.Agent.Services.Settings.Models;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Settings
{
    public sealed class UpdateCommonSettingsService : UpdateSettingsServiceBase, IUpdateCommonSettingsService
    {
        /// <summary>
        /// Raised only from TryUpdateSettingsAsync, after logging, when the fetch throws; the
        /// caller also receives false.
        /// </summary>
        public event EventHandler<Exception> OnError;
        private readonly IProductCustomSettingsClient _settingsClient;

        public string Description => Constants.SERVICE_DESCRIPTION;

        public UpdateCommonSettingsService(INotifyService notifyService,
            ISettingsService settingsService, IHttpClientFactory clientFactory,
            ILoggerFactory loggerFactory) :
            base(notifyService, settingsService, clientFactory, loggerFactory)
        {
            // One HTTP client with a request id is created per instance and reused by the settings
            // client for every update.
            var _httpClient = _clientFactory.CreateClientWithRequestId(KnownRequestType.UpdateSettingsService_v2, MSP360Data.GetHid());
            _settingsClient = new SettingsServiceClient(
                _httpClient,               
                _settingsService.GetSettingsServiceEndpoint(),               
                _settingsService.GetSELLARIOStageKey());
        }

        public override async Task<bool> TryUpdateSettingsAsync()
        {
            try
            {
                return await TryFetchAndApplySettings();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                OnError?.Invoke(this, ex);
                return false;
            }
        }

        private async Task<bool> TryFetchAndApplySettings()
        {
            // Only the uninstall setting is fetched and applied, so its result is the whole
            // update's result.
            return await TryFetchAndApplyUninstallSetting();
        }

        private async Task<bool> TryFetchAndApplyUninstallSetting()
        {
            var uninstallSettings = new UninstallSettings();
            bool result = false;
            // Separates "the service returned nothing" from a failed write, so the finally block
            // resets local state only in the former case.
            bool noSettings = false;
            try
            {
                var settings = await _settingsClient.GetCustomSettingsAsync(
                    MSP360Constants.Product.PRODUCT_NAME,
                    MSP360Constants.Product.SETTINGS_KEY,
                    _settingsService.GetOwnerId(), MSP360Data.GetHid());

                if (settings != null)
                {
                    uninstallSettings = JsonConvert.DeserializeObject<UninstallSettings>(settings.Body);
                    result = SetUninstallSettings(uninstallSettings);
                }
                else
                {
                    noSettings = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
            finally
            {
                // Runs even when the fetch throws, so any false outcome, thrown or not, warns the
                // user. With no settings, a fresh UninstallSettings is applied so the file follows
                // its defaults; that call's result is ignored, and false is still returned.
                if (!result)
                {
                    _notifyService.Warning(Constants.Errors.ERROR_WHEN_UPDATING_SETTINGS, false);
                    if (noSettings)
                        SetUninstallSettings(uninstallSettings = new UninstallSettings());
                }
            }
            return result;
        }

        private bool SetUninstallSettings(UninstallSettings settings)
        {
            try
            {
                string path = AppHelper.CombineAppDataPath(Constants.UNINSTALL_FILE, Constants.Files.UNINSTALL_FILE);
                // The file holds the hash only while uninstall is enabled with a non-empty hash.
                // For example, Enabled true with PasswordSha "" takes the else branch and deletes
                // any existing file.
                if (settings.Enabled && !string.IsNullOrEmpty(settings.PasswordSha))
                {
                    // CreateDirectory does nothing if the directory already exists, so repeated
                    // updates are harmless.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                    System.IO.File.WriteAllText(path, settings.PasswordSha);
                }
                else if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures are reported but not rethrown; the caller sees false and the finally
                // block above warns again.
                _logger.Error(ex);

                _notifyService.Warning(
                    Constants.Errors.ERROR_SETTING_UNINSTALL_CONFIG,
                    false);
                return false;
            }
        }
    }
}
