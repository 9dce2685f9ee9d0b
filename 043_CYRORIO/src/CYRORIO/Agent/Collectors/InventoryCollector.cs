/*
 * Builds an inventory snapshot of a machine: its hardware, installed software, pending updates, OS
 * name and lifecycle state. On Windows, CollectAsync reads WMI, the registry uninstall keys and,
 * when asked, the Windows Update Agent through COM. These run one after another, each on a
 * thread-pool task. On other systems only runtime-derived hardware and the disks are reported,
 * with no software and no patches. Pending updates are kept as JSON in the agent's data directory,
 * and the FailedPatchScan sentinel connects the update search to that cache: its reference
 * identity, not its contents, tells CollectAsync the scan threw.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.Extensions.Options;
using Cyrorio.Agent.Configuration;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Collectors;

/// <summary>
/// The options value is read once, when the _patchCachePath field initializer runs at construction,
/// so a later change to the data directory does not move the cache.
/// </summary>
public sealed class InventoryCollector(
    IOptions<AgentOptions> options,
    ILogger<InventoryCollector> logger) : IInventoryCollector
{
    /// <summary>
    /// When includePatchScan is false, no COM search runs and patches come from the cache. Off
    /// Windows the flag is ignored and patches stay empty.
    /// </summary>
    public async Task<InventorySnapshot> CollectAsync(
        bool includePatchScan,
        CancellationToken cancellationToken)
    {
        var operatingSystemName = GetOperatingSystemName();
        // The same version feeds both the product-name normalization and the lifecycle classifier.
        var operatingSystemVersion = Environment.OSVersion.Version;
        var collectedAt = DateTimeOffset.UtcNow;
        // Initialized here because the non-Windows branch never assigns it.
        IReadOnlyList<PatchStatusDto> patches = [];
        HardwareInventoryDto hardware;
        IReadOnlyList<SoftwareInventoryItemDto> software;

        if (OperatingSystem.IsWindows())
        {
            (hardware, software, patches) = await CollectWindowsAsync(
                collectedAt,
                includePatchScan,
                cancellationToken).ConfigureAwait(false);
            // Save only after a scan that succeeded and otherwise load the last saved list, so a
            // run that skips or fails the update scan still reports the pending updates it last
            // found. On a fresh machine with no cache that list is empty.
            if (includePatchScan && !ReferenceEquals(patches, FailedPatchScan))
            {
                await SavePatchCacheAsync(patches, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                patches = await LoadPatchCacheAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        else
        {
            hardware = CollectPortableHardware(collectedAt);
            software = [];
        }

        // Classified against a fresh UTC date rather than collectedAt, so the same OS can move to
        // another lifecycle state on later runs without any change on the machine.
        var lifecycleState = WindowsLifecycleClassifier.Classify(
            operatingSystemName,
            operatingSystemVersion,
            DateOnly.FromDateTime(DateTime.UtcNow));

        logger.LogInformation(
            "Inventory collected for {OperatingSystem}; lifecycle={Lifecycle}; software={SoftwareCount}; patches={PatchCount}",
            operatingSystemName,
            lifecycleState,
            software.Count,
            patches.Count);

        return new InventorySnapshot(
            hardware,
            software,
            patches,
            operatingSystemName,
            operatingSystemVersion,
            lifecycleState);
    }

    /// <summary>
    /// Off Windows the runtime's OS description is used as is. On Windows the registry product name
    /// is normalized together with the OS version.
    /// </summary>
    public string GetOperatingSystemName()
    {
        if (!OperatingSystem.IsWindows())
        {
            return RuntimeInformation.OSDescription;
        }

        return WindowsOperatingSystemIdentity.NormalizeProductName(
            GetWindowsProductName(),
            Environment.OSVersion.Version);
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static async Task<(
        HardwareInventoryDto Hardware,
        IReadOnlyList<SoftwareInventoryItemDto> Software,
        IReadOnlyList<PatchStatusDto> Patches)> CollectWindowsAsync(
        DateTimeOffset collectedAt,
        bool includePatchScan,
        CancellationToken cancellationToken)
    {
        // The three collectors are awaited in turn, not concurrently. The token only stops a task
        // that has not started yet, because the synchronous collectors never observe it once
        // running.
        var hardware = await Task.Run(
            () => CollectWindowsHardware(collectedAt),
            cancellationToken).ConfigureAwait(false);
        var software = await Task.Run(
            CollectWindowsSoftware,
            cancellationToken).ConfigureAwait(false);
        // With the scan off this is a fresh empty list, not the sentinel, but CollectAsync still
        // loads the cache because includePatchScan is false.
        var patches = includePatchScan
            ? await Task.Run(() => CollectPendingWindowsUpdates(collectedAt), cancellationToken)
                .ConfigureAwait(false)
            : [];

        return (hardware, software, patches);
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static HardwareInventoryDto CollectWindowsHardware(DateTimeOffset collectedAt)
    {
        // QueryFirst yields an empty dictionary when a query fails or returns nothing. Every field
        // then falls back: strings to "Unknown", the processor count to Environment.ProcessorCount
        // and memory to 0.
        var computerSystem = QueryFirst(
            "SELECT Manufacturer, Model, TotalPhysicalMemory FROM Win32_ComputerSystem");
        var bios = QueryFirst("SELECT SerialNumber, SMBIOSBIOSVersion FROM Win32_BIOS");
        // Only the first Win32_Processor row is kept, so on a multi-socket machine the name and
        // logical processor count describe one socket.
        var processor = QueryFirst(
            "SELECT Name, NumberOfLogicalProcessors FROM Win32_Processor");

        return new HardwareInventoryDto(
            GetString(computerSystem, "Manufacturer", "Unknown"),
            GetString(computerSystem, "Model", "Unknown"),
            GetString(bios, "SerialNumber", "Unknown"),
            GetString(processor, "Name", "Unknown"),
            GetInt32(processor, "NumberOfLogicalProcessors", Environment.ProcessorCount),
            GetInt64(computerSystem, "TotalPhysicalMemory", 0),
            GetString(bios, "SMBIOSBIOSVersion", "Unknown"),
            CollectDisks(),
            collectedAt);
    }

    /// <summary>
    /// The processor field carries the process architecture name. Memory is the total available to
    /// the GC, which can be a configured or container limit rather than installed RAM.
    /// </summary>
    private static HardwareInventoryDto CollectPortableHardware(DateTimeOffset collectedAt)
    {
        return new HardwareInventoryDto(
            "Unknown",
            "Unknown",
            "Unknown",
            RuntimeInformation.ProcessArchitecture.ToString(),
            Environment.ProcessorCount,
            GC.GetGCMemoryInfo().TotalAvailableMemoryBytes,
            "Unknown",
            CollectDisks(),
            collectedAt);
    }

    /// <summary>
    /// Only ready fixed drives are listed. A drive that throws while being probed is skipped on its
    /// own, so one failing drive does not drop the others.
    /// </summary>
    private static IReadOnlyList<DiskInventoryDto> CollectDisks()
    {
        var disks = new List<DiskInventoryDto>();
        foreach (var drive in DriveInfo.GetDrives())
        {
            try
            {
                if (!drive.IsReady || drive.DriveType != DriveType.Fixed)
                {
                    continue;
                }

                disks.Add(new DiskInventoryDto(
                    drive.Name,
                    drive.DriveFormat,
                    drive.TotalSize,
                    drive.AvailableFreeSpace));
            }
            catch (IOException)
            {
                continue;
            }
            catch (UnauthorizedAccessException)
            {
                continue;
            }
        }

        return disks;
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static Dictionary<string, object?> QueryFirst(string query)
    {
        // Returns the properties of the first result object only, keyed case-insensitively so the
        // GetString, GetInt32 and GetInt64 lookups do not depend on WMI casing. An empty
        // dictionary stands for no rows, a WMI error or denied access.
        try
        {
            using var searcher = new System.Management.ManagementObjectSearcher(query);
            using var objects = searcher.Get();
            foreach (System.Management.ManagementBaseObject item in objects)
            {
                using (item)
                {
                    return item.Properties
                        .Cast<System.Management.PropertyData>()
                        .ToDictionary(
                            property => property.Name,
                            property => (object?)property.Value,
                            StringComparer.OrdinalIgnoreCase);
                }
            }
        }
        catch (System.Management.ManagementException)
        {
            return new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        }
        catch (UnauthorizedAccessException)
        {
            return new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        }

        return new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static IReadOnlyList<SoftwareInventoryItemDto> CollectWindowsSoftware()
    {
        // Entries are keyed by the name, version and publisher identity, so the second registry
        // view only adds software the first one lacked.
        var items = new Dictionary<string, SoftwareInventoryItemDto>(
            StringComparer.OrdinalIgnoreCase);

        // The 64-bit view is read first, so an identical entry found in both views keeps the "x64"
        // label.
        ReadUninstallKey(
            Microsoft.Win32.RegistryHive.LocalMachine,
            Microsoft.Win32.RegistryView.Registry64,
            "x64",
            items);
        ReadUninstallKey(
            Microsoft.Win32.RegistryHive.LocalMachine,
            Microsoft.Win32.RegistryView.Registry32,
            "x86",
            items);

        return items.Values
            .OrderBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Version, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static void ReadUninstallKey(
        Microsoft.Win32.RegistryHive hive,
        Microsoft.Win32.RegistryView view,
        string architecture,
        Dictionary<string, SoftwareInventoryItemDto> items)
    {
        try
        {
            using var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, view);
            using var uninstallKey = baseKey.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                writable: false);
            // A missing uninstall key adds nothing for this view.
            if (uninstallKey is null)
            {
                return;
            }

            foreach (var subKeyName in uninstallKey.GetSubKeyNames())
            {
                // subKey can be null if the entry vanished between enumeration and opening; the
                // null name then skips it.
                using var subKey = uninstallKey.OpenSubKey(subKeyName, writable: false);
                var name = subKey?.GetValue("DisplayName") as string;
                // Entries without a display name, or flagged as system components, are left out of
                // the inventory.
                if (string.IsNullOrWhiteSpace(name) || IsSystemComponent(subKey?.GetValue("SystemComponent")))
                {
                    continue;
                }

                var version = subKey?.GetValue("DisplayVersion") as string;
                var publisher = subKey?.GetValue("Publisher") as string;
                var installDate = ParseInstallDate(subKey?.GetValue("InstallDate") as string);
                // The fields are joined with the U+001F unit separator so they cannot run
                // together; "A" with version "B1" and "AB" with version "1" stay distinct. The
                // name is trimmed only in the DTO, so "App " and "App" are separate keys that show
                // the same name.
                var identity = $"{name}\u001F{version}\u001F{publisher}";
                items.TryAdd(
                    identity,
                    new SoftwareInventoryItemDto(
                        name.Trim(),
                        version,
                        publisher,
                        installDate,
                        architecture));
            }
        }
        catch (System.Security.SecurityException)
        {
            return;
        }
        catch (UnauthorizedAccessException)
        {
            return;
        }
    }

    /// <summary>
    /// Only an exact eight-digit year-month-day string parses. Null, empty or any other shape gives
    /// null.
    /// </summary>
    private static DateOnly? ParseInstallDate(string? value)
    {
        return DateOnly.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date
            : null;
    }

    /// <summary>
    /// A missing value counts as 0, so it is not a system component. The DWORD 1 or the string "1"
    /// gives true, and unconvertible values give false.
    /// </summary>
    private static bool IsSystemComponent(object? value)
    {
        try
        {
            return Convert.ToInt32(value ?? 0, CultureInfo.InvariantCulture) == 1;
        }
        catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
        {
            return false;
        }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static IReadOnlyList<PatchStatusDto> CollectPendingWindowsUpdates(DateTimeOffset collectedAt)
    {
        // Declared outside the try so the finally block can release whatever was created before a
        // failure.
        object? session = null;
        object? searcher = null;
        object? results = null;

        try
        {
            var sessionType = Type.GetTypeFromProgID("Microsoft.Update.Session", throwOnError: false);
            if (sessionType is null)
            {
                return [];
            }

            session = Activator.CreateInstance(sessionType);
            if (session is null)
            {
                return [];
            }

            searcher = ((dynamic)session).CreateUpdateSearcher();
            // Asks the Windows Update Agent for updates that are neither installed nor hidden,
            // through late-bound dynamic calls.
            results = ((dynamic)searcher!).Search("IsInstalled=0 and IsHidden=0");
            dynamic searchResults = results!;

            var patches = new List<PatchStatusDto>();
            // Capped at 200 entries; with 350 pending updates only the first 200 are reported and
            // cached.
            var count = Math.Min((int)searchResults.Updates.Count, 200);

            for (var index = 0; index < count; index++)
            {
                dynamic update = searchResults.Updates.Item(index);
                string? knowledgeBase = null;
                // Only the first KB article ID is kept; an update without one gets a null
                // knowledge-base value.
                if (update.KBArticleIDs.Count > 0)
                {
                    knowledgeBase = (string)update.KBArticleIDs.Item(0);
                }

                patches.Add(new PatchStatusDto(
                    (string)update.Identity.UpdateID,
                    (string)update.Title,
                    knowledgeBase,
                    (string?)update.MsrcSeverity ?? "Unspecified",
                    (bool)update.RebootRequired,
                    collectedAt));
            }

            return patches;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException
            || ex is System.Runtime.InteropServices.COMException
            || ex is Microsoft.CSharp.RuntimeBinder.RuntimeBinderException
            || ex is InvalidCastException
            || ex is System.Reflection.TargetInvocationException)
        {
            return FailedPatchScan;
        }
        finally
        {
            // Released in reverse order of creation; values that are null or not COM objects are
            // ignored.
            ReleaseComObject(results);
            ReleaseComObject(searcher);
            ReleaseComObject(session);
        }
    }

    /// <summary>
    /// Falls back to the runtime OS description when the key or value is missing, blank, or reading
    /// it raises a SecurityException.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static string GetWindowsProductName()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            if (key?.GetValue("ProductName") is string productName && !string.IsNullOrWhiteSpace(productName))
            {
                return productName;
            }
        }
        catch (System.Security.SecurityException)
        {
        }

        return RuntimeInformation.OSDescription;
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static void ReleaseComObject(object? value)
    {
        if (value is not null && System.Runtime.InteropServices.Marshal.IsComObject(value))
        {
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(value);
        }
    }

    /// <summary>
    /// Whitespace-only values count as missing and give the fallback.
    /// </summary>
    private static string GetString(
        IReadOnlyDictionary<string, object?> values,
        string name,
        string fallback)
    {
        return values.TryGetValue(name, out var value)
            && value is not null
            && !string.IsNullOrWhiteSpace(value.ToString())
                ? value.ToString()!
                : fallback;
    }

    /// <summary>
    /// Missing or null values give the fallback; numeric WMI values are converted with the
    /// invariant culture.
    /// </summary>
    private static int GetInt32(
        IReadOnlyDictionary<string, object?> values,
        string name,
        int fallback)
    {
        return values.TryGetValue(name, out var value) && value is not null
            ? Convert.ToInt32(value, CultureInfo.InvariantCulture)
            : fallback;
    }

    private static long GetInt64(
        IReadOnlyDictionary<string, object?> values,
        string name,
        long fallback)
    {
        return values.TryGetValue(name, out var value) && value is not null
            ? Convert.ToInt64(value, CultureInfo.InvariantCulture)
            : fallback;
    }

    /// <summary>
    /// Returns an empty list when the file is missing, holds JSON null, or cannot be read or
    /// parsed; those errors are logged rather than thrown. Cancellation is not caught and
    /// propagates.
    /// </summary>
    private async Task<IReadOnlyList<PatchStatusDto>> LoadPatchCacheAsync(
        CancellationToken cancellationToken)
    {
        try
        {
            if (!File.Exists(_patchCachePath))
            {
                return [];
            }

            await using var stream = File.OpenRead(_patchCachePath);
            var patches = await System.Text.Json.JsonSerializer.DeserializeAsync<PatchStatusDto[]>(
                stream,
                JsonOptions,
                cancellationToken).ConfigureAwait(false);
            return patches ?? [];
        }
        catch (Exception ex) when (
            ex is IOException
            || ex is System.Text.Json.JsonException
            || ex is UnauthorizedAccessException)
        {
            logger.LogWarning(ex, "The cached Windows Update inventory could not be read");
            return [];
        }
    }

    /// <summary>
    /// Writing to a sibling .tmp file and then moving it over the cache means the cache path holds
    /// either the old file or the complete new one. Write failures are only logged, and a leftover
    /// .tmp file is overwritten by the next save.
    /// </summary>
    private async Task SavePatchCacheAsync(
        IReadOnlyList<PatchStatusDto> patches,
        CancellationToken cancellationToken)
    {
        try
        {
            // GetDirectoryName cannot return null here because the path always ends in a file name
            // joined to a directory.
            Directory.CreateDirectory(Path.GetDirectoryName(_patchCachePath)!);
            var temporaryPath = $"{_patchCachePath}.tmp";
            await File.WriteAllTextAsync(
                temporaryPath,
                System.Text.Json.JsonSerializer.Serialize(patches, JsonOptions),
                cancellationToken).ConfigureAwait(false);
            File.Move(temporaryPath, _patchCachePath, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            logger.LogWarning(ex, "The Windows Update inventory cache could not be written");
        }
    }

    private readonly string _patchCachePath = Path.Combine(
        options.Value.ResolvedDataDirectory,
        "patch-cache.json");
    /// <summary>
    /// Web defaults use camelCase names and case-insensitive reading. Save and load share these
    /// options so a saved cache reads back with the same shape.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new(
        System.Text.Json.JsonSerializerDefaults.Web);
    /// <summary>
    /// Distinct empty instance returned when the update scan throws, so the cache is kept.
    /// </summary>
    private static readonly IReadOnlyList<PatchStatusDto> FailedPatchScan = new List<PatchStatusDto>();
}
