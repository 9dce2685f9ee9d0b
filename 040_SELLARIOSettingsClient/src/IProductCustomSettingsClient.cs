/*
 * Declares asynchronous access to custom settings keyed by a product string and a settings type
 * string. Read, save and delete come at three scopes, global, company and computer (by hid), and
 * each takes a provider access token. Of these scopes, only global and company take OS type and
 * platform filters. Two further reads by owner id and hid, and two by an app access token, return
 * settings data or its metadata. Save calls pass the settings body as a string and return
 * SettingsMetaData.
 */
using SELLARIO.Settings.Models;
using SELLARIO.Settings.Models.Enums;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SELLARIO.Settings.Client
{
    public interface IProductCustomSettingsClient
    {
        /// <summary>
        /// Owner-scoped read: when omitted, companyId defaults to null and both OS filters default
        /// to Undefined.
        /// </summary>
        Task<SettingsData> GetCustomSettingsAsync(
            string product,
            string settingsType,
            Guid ownerId,
            string hid,
            string companyId = null,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the same parameters as the owner-scoped read above but returns SettingsMetaData
        /// instead of SettingsData.
        /// </summary>
        Task<SettingsMetaData> GetCustomSettingsMetaDataAsync(
            string product,
            string settingsType,
            Guid ownerId,
            string hid,
            string companyId = null,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Global scope takes no company id or hid, only product, settings type and the optional OS
        /// filters.
        /// </summary>
        Task<SettingsData> GetGlobalCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// companyId is required here, unlike DeleteCompanyCustomSettingsAsync, where it defaults
        /// to null.
        /// </summary>
        Task<SettingsData> GetCompanyCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string companyId,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Computer scope is chosen by hid alone and takes no OS filters.
        /// </summary>
        Task<SettingsData> GetComputerCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string hid,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// settingsBody is passed as a string, and the call returns metadata rather than
        /// SettingsData.
        /// </summary>
        Task<SettingsMetaData> SaveGlobalCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string settingsBody,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// settingsBody comes before companyId, so callers passing arguments by position must keep
        /// that order.
        /// </summary>
        Task<SettingsMetaData> SaveCompanyCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string settingsBody,
            string companyId,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);

        Task<SettingsMetaData> SaveComputerCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string settingsBody,
            string hid,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete calls return a bare Task, so no metadata comes back.
        /// </summary>
        Task DeleteGlobalCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// companyId is optional here, although the matching Get and Save calls require it.
        /// </summary>
        Task DeleteCompanyCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string companyId = null,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// hid defaults to null here, while the matching Get and Save calls require it.
        /// </summary>
        Task DeleteComputerCustomSettingsAsync(
            string providerAccessToken,
            string product,
            string settingsType,
            string hid = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// This overload takes an app access token instead of owner id, hid and company id. A call
        /// with three strings binds here, because the owner-scoped overload needs a Guid as its
        /// third argument.
        /// </summary>
        Task<SettingsData> GetCustomSettingsAsync(
            string appAccessToken,
            string product,
            string settingsType,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Metadata counterpart of the app-token read; it is told apart from the owner-scoped
        /// metadata overload in the same way, by the type of the third argument.
        /// </summary>
        Task<SettingsMetaData> GetCustomSettingsMetaDataAsync(
            string appAccessToken,
            string product,
            string settingsType,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);
    }
}
