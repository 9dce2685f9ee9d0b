/*
 * Declares three asynchronous reads scoped to an owner id and a hid: a header alert profile, the
 * alert settings data, and that data's metadata. The two settings reads take the same optional
 * company id and OS filters.
 */
using SELLARIO.Settings.Models;
using SELLARIO.Settings.Models.Enums;
using SELLARIO.Settings.Models.Profiles;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SELLARIO.Settings.Client
{
    public interface ICyrorioAlertSettingsClient
    {
        /// <summary>
        /// The OS filters here are nullable and default to null, while the other two calls default
        /// to Undefined.
        /// </summary>
        Task<HeaderAlertProfile> GetCyrorioHeaderAlertProfileAsync(
            Guid ownerId, 
            string hid,
            OsType? osType = null,
            OsPlatformType? platformType = null,
            CancellationToken cancellationToken = default);

        Task<SettingsData> GetCyrorioAlertSettingsAsync(
            Guid ownerId,
            string hid,
            string companyId = null,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);

        Task<SettingsMetaData> GetCyrorioAlertSettingsMetaDataAsync(
            Guid ownerId,
            string hid,
            string companyId = null,
            OsType osType = OsType.Undefined,
            OsPlatformType platformType = OsPlatformType.Undefined,
            CancellationToken cancellationToken = default);
    }
}
