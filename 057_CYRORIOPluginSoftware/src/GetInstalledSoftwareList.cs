/*
 * Builds the installed-software list from the per-machine inventory and, when persistent storage
 * exists, merges in per-user software kept across runs. Cached per-user rows are replaced user by
 * user with a fresh scan. The result is saved back grouped by product, then unioned with the
 * machine list and sorted by name. WinGet records are then matched to entries by name prefix, and
 * matched entries get their package fields set in place. The same collection is returned whether
 * or not WinGet succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.DataProvider;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Software.WinGet;
using CYRORIO.Plugins.Shared.Software;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugin.Software;

public class GetInstalledSoftwareList : IPluginCommandHandler
{
    /// <summary>
    /// Storage key under which the grouped per-user list is saved, so a user missing from a later
    /// scan keeps the software last recorded for them.
    /// </summary>
    private const string PersistentStorageKeyNameSoftwareListPerUser = "PerUserSoftware";

    private readonly ISoftwareInventory _softwareInventory;
    private readonly IPersistentStorage _storage;
    private readonly LoggerWrapper _logger;

    public GetInstalledSoftwareList(ISoftwareInventory softwareInventory, IPersistentStorage storage,
        LoggerWrapper logger)
    {
        _softwareInventory = softwareInventory;
        _storage = storage;
        _logger = logger;
    }

    [PluginCommand("GetInstalledSoftwareList", Description = "TODO: Description",
        IsSheduled = true)]
    public async Task<IReadOnlyCollection<SoftwareInfo>> Execute(CancellationToken ct)
    {
        var softwareListPerMachine =
            await _softwareInventory.GetInstalledSoftwareListPerMachine(ExcludeProducts.Msi | ExcludeProducts.SystemComponents,
                ct);

        IReadOnlyCollection<SoftwareInfo> completeList;
        // Without storage, per-user software is skipped entirely and only the machine list is
        // returned and enriched.
        if (_storage != null)
        {
            // A missing cache becomes an empty array, so on the first run every scanned user
            // counts as new.
            var cachedUserSoftware = _storage.GetValueOrDefault<UsersSoftwareInfo[]>(PersistentStorageKeyNameSoftwareListPerUser) ?? Array.Empty<UsersSoftwareInfo>();
            var usersSoftwareList = await _softwareInventory.GetInstalledSoftwareListPerUser(ct);
            // Example: the cache holds users A and B and the fresh scan reports only B; the result
            // keeps A's cached rows and uses B's fresh rows instead of B's cached ones.
            var listPerUser = ConvertToSoftwareInfoPerUser(cachedUserSoftware, usersSoftwareList);

            // Regroups the per-user rows into one record per (IdentifyingNumber, Name) with all
            // its users; the other fields come from the group's first row, so differing versions
            // across users collapse to one.
            var usersSoftwareInfos = listPerUser.GroupBy(d => (d.IdentifyingNumber, d.Name),
                (b, group) =>
                {
                    var first = group.First();
                    return new UsersSoftwareInfo
                    {
                        IdentifyingNumber = first.IdentifyingNumber,
                        CanUninstall = first.CanUninstall,
                        DataDeleted = first.DataDeleted,
                        Name = first.Name,
                        Vendor = first.Vendor,
                        Version = first.Version,
                        Users = group.Select(d => d.User).ToArray()
                    };
                }).ToArray();
            _storage.SetValue(PersistentStorageKeyNameSoftwareListPerUser, usersSoftwareInfos);

            // UnionBy keeps only the first row for each (IdentifyingNumber, Name) across both
            // sequences, so machine entries win over per-user ones and the same product for
            // several users appears once.
            var concatedList = softwareListPerMachine.UnionBy(listPerUser, d => (d.IdentifyingNumber, d.Name))
                .OrderBy(d => d.Name).ToList();

            completeList = concatedList;
        }
        else
        {
            completeList = softwareListPerMachine;
        }


        var pkgRepo = new SoftwareWinGet();
        _logger.LogDebug("GetSoftwareListWithCache");
        // Records and error come back through out parameters; an empty error is taken as success.
        pkgRepo.GetSoftwareListWithCache(v.af.GetInstalledSoftwareList, out var records, out var error, ct: ct);

        if (string.IsNullOrEmpty(error))
        {
            _logger.LogInformation(v.af.WinGetSoftwareRecords + records?.Count);
            _logger.LogDebug(JsonUtil.SerializeObject(records));


            foreach (var record in records)
            {
                SoftwareInfo? info = null;

                // The first pass runs only when the record mentions the en_US marker and looks
                // only at entries that also contain it. An entry matches when its name starts with
                // the record name, ignoring case, so record "Foo" matches entry "Foo Tool". The
                // first such entry wins.
                if (record.Name.Contains(v.af.en_US) || record.Id.Contains(v.af.en_US))
                {
                    foreach (var key in completeList)
                    {
                        if (key.Name.Contains(v.af.en_US))
                        {
                            if (key.Name.StartsWith(record.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                info = key;
                                break;
                            }
                        }
                    }
                }

                // The ja_JP pass runs only if the en_US pass found nothing, using the same prefix
                // rule.
                if (info == null)
                {
                    if (record.Name.Contains(v.af.ja_JP) || record.Id.Contains(v.af.ja_JP))
                    {
                        foreach (var key in completeList)
                        {
                            if (key.Name.Contains(v.af.ja_JP))
                            {
                                if (key.Name.StartsWith(record.Name, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    info = key;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The last fallback accepts any entry whose name starts with the record name.
                if (info == null)
                {
                    foreach (var key in completeList)
                    {
                        if (key.Name.StartsWith(record.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            info = key;
                            break;
                        }
                    }
                }

                // Entries are changed in place, so the returned list carries the WinGet data.
                // Unmatched records are dropped. If several records hit one entry, the last one's
                // values stay.
                if (info != null)
                {
                    info.AvailableVersion = record.Available;
                    info.PackageID = record.Id;
                    info.PackageSource = record.Source;
                }
            }
        }
        else
        {
            // On a WinGet failure the list is still returned, only without package data.
            _logger.LogWarning(v.af.QueryWinGetInstalledPackageFailed + error);
        }

        return completeList;
    }

    /// <summary>
    /// Expands one grouped record into one SoftwareInfo per user, copying the shared fields to
    /// each.
    /// </summary>
    private IEnumerable<SoftwareInfo> ConvertToSoftwareInfoPerUser(UsersSoftwareInfo b) =>
        b.Users.Select(user => new SoftwareInfo
        {
            CanUninstall = b.CanUninstall,
            DataDeleted = b.DataDeleted,
            IdentifyingNumber = b.IdentifyingNumber,
            Name = b.Name,
            User = user,
            Vendor = b.Vendor,
            Version = b.Version
        });


    /// <summary>
    /// Merges per user: each user found in the fresh scan has all of their cached rows replaced.
    /// Users missing from the scan keep their cached rows. User names are compared without regard
    /// to case.
    /// </summary>
    private IReadOnlyCollection<SoftwareInfo> ConvertToSoftwareInfoPerUser(
        IReadOnlyCollection<UsersSoftwareInfo> cachedUserSoftware,
        IReadOnlyCollection<UsersSoftwareInfo> usersSoftwareList)
    {
        var cachedList = cachedUserSoftware.SelectMany(ConvertToSoftwareInfoPerUser)
            .GroupBy(c => c.User, StringComparer.OrdinalIgnoreCase);

        var usersList =
            usersSoftwareList.SelectMany(ConvertToSoftwareInfoPerUser)
                .GroupBy(u => u.User, StringComparer.OrdinalIgnoreCase);

        // 使用 ExceptBy 和 Concat 一次性完成删除和添加
        var allSoftware = cachedList
            .ExceptBy(usersList.Select(d => d.Key), c => c.Key, StringComparer.OrdinalIgnoreCase)
            .Concat(usersList)
            .SelectMany(entry => entry);

        // The result is materialized because the caller enumerates it twice, for grouping and for
        // the union.
        return allSoftware.ToArray();
    }
}
