/*
 * Declares asynchronous management of header alert profiles; every call takes an access token plus
 * product and settings type strings. Profiles can be registered, updated, given a disabled flag,
 * read singly with optional notifications, read with a computers count, deleted singly or in bulk,
 * and listed in pages filtered by search text, profile type and post action type. Further calls
 * report intersections between profiles, resolve them, return statistics and list the profiles for
 * one company.
 */
using SELLARIO.Settings.Models.Page;
using SELLARIO.Settings.Models.Profiles;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SELLARIO.Settings.Client
{
    public interface IProductProfileSettingsClient
    {
        /// <summary>
        /// Register and update take separate request types, RegisterHeaderAlertProfile and
        /// UpdateHeaderAlertProfile, and both return a HeaderAlertProfile.
        /// </summary>
        Task<HeaderAlertProfile> RegisterProfileAsync(
            string accessToken,
            RegisterHeaderAlertProfile data,
            string product,
            string settingsType,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// profileId is passed as its own argument alongside the update data.
        /// </summary>
        Task<HeaderAlertProfile> UpdateProfileAsync(
            string accessToken,
            UpdateHeaderAlertProfile data,
            Guid profileId,
            string product,
            string settingsType,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// The disabled flag is a plain bool, so the same call can set it or clear it.
        /// </summary>
        Task<HeaderAlertProfile> DisableProfileAsync(
            string accessToken,
            bool disabled,
            Guid profileId,
            string product,
            string settingsType,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// includeNotifications defaults to false when omitted.
        /// </summary>
        Task<HeaderAlertProfile> GetProfileAsync(
            string accessToken,
            Guid profileId,
            string product,
            string settingsType,
            bool includeNotifications = false,
            CancellationToken cancellationToken = default);

        Task<HeaderAlertProfileCount> GetProfileComputersCountAsync(
            string accessToken,
            Guid profileId,
            string product,
            string settingsType,
            CancellationToken cancellationToken = default);

        Task DeleteProfileAsync(
            string accessToken,
            Guid profileId,
            string product,
            string settingsType,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Bulk counterpart of DeleteProfileAsync that takes any sequence of profile ids.
        /// </summary>
        Task DeleteProfilesAsync(
            string accessToken,
            IEnumerable<Guid> profileIds,
            string product,
            string settingsType,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// All paging and filter arguments are nullable and default to null. A call with only
        /// token, product and settings type therefore passes no page number, page size, search
        /// text, profile type or post action type.
        /// </summary>
        Task<PageData<HeaderAlertProfile>> ListProfilesAsync(
            string accessToken,
            string product,
            string settingsType,
            int? pageNumber = null,
            int? pageSize = null,
            string search = null,
            HeaderAlertProfileType? profileType = null,
            PostActionType? postActionType = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the same paging and filter arguments as ListProfilesAsync but returns pages of
        /// HeaderAlertProfileCount items.
        /// </summary>
        Task<PageData<HeaderAlertProfileCount>> ListProfileComputersCountAsync(
            string accessToken,
            string product,
            string settingsType,
            int? pageNumber = null,
            int? pageSize = null,
            string search = null,
            HeaderAlertProfileType? profileType = null,
            PostActionType? postActionType = null,
            CancellationToken cancellationToken = default);

        Task<IEnumerable<HeaderAlertProfileIntersection>> ListProfilesIntersectionAsync(
            string accessToken,
            string product,
            string settingsType,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike the list above, this takes applyTo data and an optional profileId and returns a
        /// single intersection.
        /// </summary>
        Task<HeaderAlertProfileIntersection> ListProfileIntersectionAsync(
            string accessToken,
            AlertNotificationApplyToData applyTo,
            string product,
            string settingsType,
            Guid? profileId = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes a sequence of ResolveIntersection items and returns no result.
        /// </summary>
        Task ResolveIntersectionsAsync(
            string accessToken,
            IEnumerable<ResolveIntersection> resolveIntersections,
            string product,
            string settingsType,
            CancellationToken cancellationToken = default);

        Task<HeaderAlertProfileStatistic> GetStatisticAsync(
            string accessToken,
            string product,
            string settingsType,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// companyId is a Guid here, while the custom settings client passes company ids as
        /// strings.
        /// </summary>
        Task<IEnumerable<HeaderAlertProfile>> ListProfilesByCompanyIdAsync(
            string accessToken,
            string product,
            string settingsType,
            Guid companyId,
            CancellationToken cancellationToken = default);
    }
}
