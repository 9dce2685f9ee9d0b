using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SELLARIO.Settings.Client.Services;
using SELLARIO.Settings.Common;
using SELLARIO.Settings.Models;
using SELLARIO.Settings.Models.Enums;
using SELLARIO.Settings.Models.Profiles;

namespace SELLARIO.Settings.Client
{
    /// <summary>
    /// HTTP client of the settings service (routes: SettingsServiceRoutes). Calls without a token
    /// identify the caller by owner id and hid; every call carries the stage key in the query.
    /// </summary>
    public class SettingsServiceClient : ICyrorioAlertSettingsClient, IProductCustomSettingsClient
    {
        private const string Public = SettingsApiConstants.PublicCustomComputerRoute;
        private const string Global = SettingsApiConstants.ProviderCustomGlobalRoute;
        private const string Company = SettingsApiConstants.ProviderCustomCompanyRoute;
        private const string Computer = SettingsApiConstants.ProviderCustomComputerRoute;
        private const string App = SettingsApiConstants.AppCustomRoute;
        private const string Data = SettingsApiConstants.Data;
        private const string Metadata = SettingsApiConstants.Metadata;
        private const string AlertProduct = SettingsApiConstants.CyrorioProductName;
        private const string AlertType = SettingsApiConstants.AlertSettings;

        private readonly HttpClient _httpClient;
        private readonly string _endpoint;
        private readonly string _sellarioStageKey;

        public SettingsServiceClient(HttpClient httpClient, string endpoint, string sellarioStageKey)
        {
            _httpClient = httpClient;
            _endpoint = endpoint.TrimEnd('/');
            _sellarioStageKey = sellarioStageKey;
        }

        private string Url(string route, object ownerId = null, string hid = null, string companyId = null, object osType = null, object platformType = null)
        {
            return _endpoint + "/" + SettingsServiceRoutes.WithQuery(route, ("ownerId", ownerId), ("hid", hid), ("companyId", companyId),
                ("osType", osType), ("platformType", platformType), ("sellarioStageKey", _sellarioStageKey));
        }

        private static HttpContent Body(string settingsBody) => new StringContent(settingsBody ?? string.Empty, Encoding.UTF8, "application/json");

        public Task<HeaderAlertProfile> GetCyrorioHeaderAlertProfileAsync(
            Guid ownerId,
            string hid,
            OsType? osType = null,
            OsPlatformType? platformType = null,
            CancellationToken cancellationToken = default)
        {
            var url = Url(SettingsServiceRoutes.HeaderAlertProfile, ownerId, hid, null, osType, platformType);
            return HttpHelper.GetAsync<HeaderAlertProfile>(_httpClient, url, null, cancellationToken);
        }

        public Task<SettingsData> GetCyrorioAlertSettingsAsync(
            Guid ownerId,
            string hid,
            string companyId = null,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            return GetCustomSettingsAsync(AlertProduct, AlertType, ownerId, hid, companyId, osType, platformType, cancellationToken);
        }

        public Task<SettingsMetaData> GetCyrorioAlertSettingsMetaDataAsync(
            Guid ownerId,
            string hid,
            string companyId = null,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            return GetCustomSettingsMetaDataAsync(AlertProduct, AlertType, ownerId, hid, companyId, osType, platformType, cancellationToken);
        }

        public Task<SettingsData> GetCustomSettingsAsync(
            string product,
            string settingsType,
            Guid ownerId,
            string hid,
            string companyId = null,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Public, product, settingsType, Data);
            var url = Url(route, ownerId, hid, companyId, osType, platformType);
            return HttpHelper.GetAsync<SettingsData>(_httpClient, url, null, cancellationToken);
        }

        public Task<SettingsMetaData> GetCustomSettingsMetaDataAsync(
            string product,
            string settingsType,
            Guid ownerId,
            string hid,
            string companyId = null,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Public, product, settingsType, Metadata);
            var url = Url(route, ownerId, hid, companyId, osType, platformType);
            return HttpHelper.GetAsync<SettingsMetaData>(_httpClient, url, null, cancellationToken);
        }

        public Task<SettingsData> GetGlobalCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Global, product, settingsType, Data);
            var url = Url(route, osType: osType, platformType: platformType);
            return HttpHelper.GetAsync<SettingsData>(_httpClient, url, providerAccessToken, cancellationToken);
        }

        public Task<SettingsData> GetCompanyCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string companyId,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Company, product, settingsType, Data);
            var url = Url(route, companyId: companyId, osType: osType, platformType: platformType);
            return HttpHelper.GetAsync<SettingsData>(_httpClient, url, providerAccessToken, cancellationToken);
        }

        public Task<SettingsData> GetComputerCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string hid,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Computer, product, settingsType, Data);
            var url = Url(route, hid: hid);
            return HttpHelper.GetAsync<SettingsData>(_httpClient, url, providerAccessToken, cancellationToken);
        }

        public Task<SettingsMetaData> SaveGlobalCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string settingsBody,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Global, product, settingsType, Data);
            var url = Url(route, osType: osType, platformType: platformType);
            return HttpHelper.PostAsync<SettingsMetaData>(_httpClient, url, Body(settingsBody), providerAccessToken, cancellationToken);
        }

        public Task<SettingsMetaData> SaveCompanyCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string settingsBody,
            string companyId,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Company, product, settingsType, Data);
            var url = Url(route, companyId: companyId, osType: osType, platformType: platformType);
            return HttpHelper.PostAsync<SettingsMetaData>(_httpClient, url, Body(settingsBody), providerAccessToken, cancellationToken);
        }

        public Task<SettingsMetaData> SaveComputerCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string settingsBody,
            string hid,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Computer, product, settingsType, Data);
            var url = Url(route, hid: hid);
            return HttpHelper.PostAsync<SettingsMetaData>(_httpClient, url, Body(settingsBody), providerAccessToken, cancellationToken);
        }

        public Task DeleteGlobalCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Global, product, settingsType, Data);
            var url = Url(route, osType: osType, platformType: platformType);
            return HttpHelper.DeleteAsync(_httpClient, url, providerAccessToken, cancellationToken);
        }

        public Task DeleteCompanyCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string companyId = null,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Company, product, settingsType, Data);
            var url = Url(route, companyId: companyId, osType: osType, platformType: platformType);
            return HttpHelper.DeleteAsync(_httpClient, url, providerAccessToken, cancellationToken);
        }

        public Task DeleteComputerCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string hid = null,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(Computer, product, settingsType, Data);
            var url = Url(route, hid: hid);
            return HttpHelper.DeleteAsync(_httpClient, url, providerAccessToken, cancellationToken);
        }

        public Task<SettingsData> GetCustomSettingsAsync(
            string appAccessToken,
            string product,
            string settingsType,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(App, product, settingsType, Data);
            var url = Url(route, osType: osType, platformType: platformType);
            return HttpHelper.GetAsync<SettingsData>(_httpClient, url, appAccessToken, cancellationToken);
        }

        public Task<SettingsMetaData> GetCustomSettingsMetaDataAsync(
            string appAccessToken,
            string product,
            string settingsType,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default)
        {
            var route = SettingsServiceRoutes.Custom(App, product, settingsType, Metadata);
            var url = Url(route, osType: osType, platformType: platformType);
            return HttpHelper.GetAsync<SettingsMetaData>(_httpClient, url, appAccessToken, cancellationToken);
        }
    }
}
