/*
 * Declares asynchronous storage of named settings per product, each call using one access token
 * and optionally narrowed by hid and owner id. A single setting can be saved, read, read as
 * metadata or deleted. Lists can be read by an array of names or by product and type. All settings
 * for a hid can be deleted at once, and that call returns OperationResultData.
 */
using SELLARIO.Settings.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SELLARIO.Settings.Client
{
    public interface ISettingsClient
    {
        /// <summary>
        /// Single-setting calls put product and settingsName before the token, while the list calls
        /// put the token first.
        /// </summary>
        Task DeleteSettingsAsync(
            string product,
            string settingsName,
            string accessToken,
            string hid = null,
            Guid? ownerId = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// hid is required here, and type is the only optional narrowing.
        /// </summary>
        Task<OperationResultData> DeleteAllSettingsAsync(
            string providerAccessToken,
            string hid,
            string product,
            string type = null,
            CancellationToken cancellationToken = default);

        Task<SettingsData> GetSettingsAsync(
            string product,
            string settingsName,
            string accessToken,
            string hid = null,
            Guid? ownerId = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Passing a string array as the third argument selects this overload; passing a string
        /// selects the type-filtered overload below.
        /// </summary>
        Task<List<SettingsData>> GetSettingsListAsync(
            string accessToken,
            string product,
            string[] settings,
            string hid = null,
            Guid? ownerId = null,
            CancellationToken cancellationToken = default);

        Task<List<SettingsData>> GetSettingsListAsync(
            string accessToken,
            string product = null, 
            string type = null,
            string hid = null,
            Guid? ownerId = null,
            CancellationToken cancellationToken = default);

        Task<SettingsMetaData> GetSettingsMetaDataAsync(
            string product,
            string settingsName,
            string accessToken,
            string hid = null,
            Guid? ownerId = null,
            CancellationToken cancellationToken = default);

        Task<List<SettingsMetaData>> GetSettingsMetaDataListAsync(
            string accessToken,
            string product = null,
            string type = null,
            string hid = null,
            Guid? ownerId = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// settingsBody comes before accessToken, so callers passing arguments by position must not
        /// swap these two strings.
        /// </summary>
        Task<SettingsMetaData> SaveSettingsAsync(
            string product,
            string settingsName,
            string settingsBody,
            string accessToken,
            string hid = null,
            Guid? ownerId = null,
            CancellationToken cancellationToken = default);
    }
}
