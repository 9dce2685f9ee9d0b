/*
 * Packs agent data into zip archives and uploads them to a server, keeping a local copy of each
 * upload. WriteStatDataAsync and WriteGroupTaskDataAsync each build a list of named zip entries
 * that starts with owner and HID entries and continues with JSON payloads. Both pass that list to
 * WriteZipToServerAsync. It first checks the computer license, using an hour-long static cache. It
 * then zips the entries, rejects oversized archives, posts the bytes, parses the reply, and writes
 * the archive to disk. The license cache is static, so all instances share its results.
 */
using System.Runtime.Caching;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Enums;
using CYRORIO.Agent.Extensions;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Services.GroupTasks.Models;
using CYRORIO.Stat.Models;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Helpers.Zip;
using System.Net.Http.Headers;
using System;

namespace CYRORIO.Agent.Helpers;

public class CyrorioDataWritter
{
    /// <summary>
    /// Placeholder tokens that are replaced by plain string substitution in both URL templates; a
    /// token missing from a template is simply left unchanged.
    /// </summary>
    private const string SERVER_ENDPOINT_VALUE = "{serverEndpoint}";
    private const string OWNERID_VALUE = "{ownerId}";
    private const string HID_VALUE = "{hid}";
    private const string DATATYPE_VALUE = "{dataType}";
    private const string MBSSTAGEKEY_VALUE = "{sellarioStageKey}";
    private static readonly string _statFileUrl = AppUrlHelper.STAT_ADDDATA_DONE_URL;
    /// <summary>
    /// The stage key fills the path segment right after "v", and appName and version are filled
    /// from the agent's product name and assembly version.
    /// </summary>
    private static readonly string _licenseUrl = "{serverEndpoint}/api/v{sellarioStageKey}/computerservice/{ownerId}/{hid}/license?appName={appName}&version={version}";    
    /// <summary>
    /// One process-wide cache shared by every instance; it only ever holds bool license results.
    /// </summary>
    private static readonly MemoryCache _memoryCache = new MemoryCache("StatZipEntry");
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger _logger;
    public string ServerEndpoint { get; private set; }
    public string SellarioStageKey { get; private set; }
    public string ZipStoreFolder { get; private set; }

    /// <summary>
    /// Archives of this many bytes or more are refused before any network call.
    /// </summary>
    private const int MAX_FILE_SIZE = 1000000;
    private const string MAX_FILE_DIR_WIN = "C:\\Temp\\";
    private const string MAX_FILE_DIR_NIX = "/var/log/cyrorio/";
    private const string LICENSE_CACHE_KEY = "cyrorio_license_state";
    private const double LICENSE_CACHE_MINUTES = 60;

    /// <summary>
    /// Values are stored as given, without validation; an empty ZipStoreFolder later disables the
    /// local copy.
    /// </summary>
    public CyrorioDataWritter(string serverEndpoint, string zipStoreFolder, string sellarioStageKey, IHttpClientFactory clientFactory, ILogger logger)
    {
        ServerEndpoint = serverEndpoint;
        ZipStoreFolder = zipStoreFolder;
        SellarioStageKey = sellarioStageKey;
        _httpClientFactory = clientFactory;
        _logger = logger;
    }

    public async Task<AddDataResponseData> WriteStatDataAsync(TaskData[] taskDataArray)
    {
        if (taskDataArray == null || taskDataArray.Length == 0) return null;
        // Owner and HID are taken from the first element alone, so it must be non-null with a
        // GUID-formatted OwnerId; Guid.Parse throws otherwise.
        Guid ownerId = Guid.Parse(taskDataArray[0].RawData.Header.OwnerId);
        string hid = taskDataArray[0].RawData.Header.HID;
        List<DataZipEntry> dataEntries = new()
            {
                new(AddDataCons.OWNERID, ownerId.ToString(AddDataCons.DEF_GUID_FORMAT).ToUpper() ?? string.Empty),
                    new(AddDataCons.HID, hid ?? string.Empty)
            };

        // The counter only advances for non-null items, so entry numbers stay contiguous: items
        // [A, null, B] give entries numbered 1 for A and 2 for B.
        int i = 0;
        foreach (TaskData taskData in taskDataArray)
        {
            if (taskData != null)
            {
                string rawDataType = taskData.RawData.Type;
                // This name is only used in the debug log; the zip entry name is built separately
                // below.
                string fileName = $"{taskData.RawData.Id}_{rawDataType}_{taskData.RawData.Header.UtcTime}";
                _logger.Debug($"WriteStatDataAsync - Add record [{fileName}] to zip content");
                string rawDataJson = JsonConvert.SerializeObject(taskData.RawData);
                i++;
                dataEntries.Add(new($"{AddDataCons.JSON_RAW_DATA_ENTRY}{i}_{rawDataType}{AddDataCons.JSON_NAME_POSTFIX}", rawDataJson ?? string.Empty));
            }
        }
        // Yields the distinct raw types in sorted order, so types b, a, b become "a", the divider,
        // then "b". The string is only used in log messages downstream.
        string dataTypes = string.Join(
                    AddDataCons.JSON_TYPES_DIVIDER,
                    taskDataArray
                    .Select((taskData) => taskData.RawData.Type)
                    .Distinct()
                    .OrderBy((type) => type));

        using HttpClient client = _httpClientFactory.CreateClientWithRequestId(ClientType.Stat, hid);
        return await WriteZipToServerAsync(client, ServerEndpoint, ownerId, hid, dataType: AgentDataType.StatData, SellarioStageKey, dataEntries, dataTypes, _logger, ZipStoreFolder);
    }

    public async Task<AddDataResponseData> WriteGroupTaskDataAsync(
        Guid ownerId,
        string hid,
        GroupTaskData[] tasks,
        GroupTaskReportData[] reports)
    {
        if (tasks == null)
        {
            // Null arrays are treated as empty, so the emptiness check below covers both cases.
            tasks = Array.Empty<GroupTaskData>();
        }
        if (reports == null)
        {
            reports = Array.Empty<GroupTaskReportData>();
        }

        if (tasks.Length == 0 && reports.Length == 0)
        {
            return null;
        }

        List<DataZipEntry> dataEntries = new()
        {
            new(AddDataCons.OWNERID, ownerId.ToString(AddDataCons.DEF_GUID_FORMAT).ToUpper() ?? string.Empty),
            new(AddDataCons.HID, hid ?? string.Empty)
        };
        // Both projections are lazy: Any, serialization and Count each re-run them. Computer name,
        // time zone and GetLastMessageReport are therefore evaluated on every pass. A task with no
        // last report gets progress 0 and default state and actions.
        var taskEntries = tasks.Select(x => new RawRegisterTaskData()
        {
            OwnerId = ownerId,
            GroupTaskGuid = x.GroupTaskGuid,
            TaskGuid = x.TaskGuid,
            Hid = hid,
            ComputerName = AppHelper.GetComputerName(),
            Tz = AppHelper.GetTimeZone(),
            SourceMode = x.SourceMode,
            Forced = x.Forced,
            DateStart = x.DateStart,
            DateNext = x.DateNext,
            DateEnd = x.DateEnd,
            Progress = x.GetLastMessageReport()?.Progress ?? 0,
            State = x.GetLastMessageReport()?.State ?? default,
            Actions = x.GetLastMessageReport()?.Actions ?? default,
        });
        // TaskReportGuid is freshly generated on each enumeration; the GUIDs that reach the zip
        // are the ones produced during serialization.
        var reportEntries = reports.Select(x => new RawRegisterTaskReportData
        {
            OwnerId = ownerId,
            TaskGuid = x.TaskGuid,
            TaskReportGuid = Guid.NewGuid(),
            DateReport = x.DateReport,
            Message = x.Message,
            Progress = x.Progress,
            State = x.State,
            Actions = x.Actions,
            Result = x.Result.CutReport(),
            Error = x.Error.CutReport(),
        });

        // Select keeps the element count, so this is true exactly when tasks is non-empty; the
        // guard above ensures at least one of the two payloads is added.
        if (taskEntries.Any())
        {
            _logger.Debug($"WriteGroupTaskDataAsync - Adding tasks to zip content");
            var registerTaskDataJson = JsonConvert.SerializeObject(taskEntries);
            dataEntries.Add(new(AddDataCons.JSON_RAW_TASK_DATA, registerTaskDataJson ?? string.Empty));
        }
        if (reportEntries.Any())
        {
            _logger.Debug($"WriteGroupTaskDataAsync - Adding reports to zip content");
            var registerTaskReportDataJson = JsonConvert.SerializeObject(reportEntries);
            dataEntries.Add(new(AddDataCons.JSON_RAW_TASK_REPORT_DATA, registerTaskReportDataJson ?? string.Empty));
        }
        // Task count then report count, for example two tasks and no reports give "2, 0"; it is
        // used only for logging.
        string dataTypes = $"{taskEntries.Count()}, {reportEntries.Count()}";

        using HttpClient client = this._httpClientFactory.CreateClientWithRequestId(ClientType.Stat, hid);
        return await WriteZipToServerAsync(client, ServerEndpoint, ownerId, hid, dataType: AgentDataType.GroupTaskData, SellarioStageKey, dataEntries, dataTypes, _logger, ZipStoreFolder);
    }

    /// <summary>
    /// Defaults to valid: a null response or any exception during the request leaves isValid true,
    /// and only an explicit Valid of false blocks the upload.
    /// </summary>
    private static async Task<bool> CheckComputerLicenseAsync(HttpClient client, string serverEndpoint, Guid ownerId, string hid, string sellarioStageKey, ILogger logger)
    {
        string url = _licenseUrl
            .Replace(SERVER_ENDPOINT_VALUE, serverEndpoint)
            .Replace(OWNERID_VALUE, ownerId.ToString(AddDataCons.DEF_GUID_FORMAT).ToUpper())
            .Replace(HID_VALUE, hid)
            .Replace(MBSSTAGEKEY_VALUE, sellarioStageKey)
            .Replace("{appName}", CYRORIO.Agent.Constants.AgentConstants.GetCyrorioAgentProductName())
            .Replace("{version}", AppHelper.GetCyrorioAgentAssemblyVersion()?.ToString());

        logger.Debug($"CheckComputerLicense()- To [{serverEndpoint}] with token [{sellarioStageKey}");
        bool isValid = true;
        try
        {
            ComputerLicenseResponeData taskResponse = await client.GetAsync<ComputerLicenseResponeData>(url, default);
            if (taskResponse != null)
            {
                isValid = taskResponse.Valid;
            }
        }
        catch (Exception ex)
        {
            logger.Error($"CheckComputerLicense() failed: {ex.Message}");
        }
        return isValid;
    }

    /// <summary>
    /// Both true and false results are cached, so a negative answer blocks uploads for that key
    /// until the hour expires. Concurrent misses may each call the server; MemoryCache.Add keeps
    /// the first stored value.
    /// </summary>
    private static async Task<bool> CheckComputerLicenseCachedAsync(HttpClient client, string serverEndpoint, Guid ownerId, string hid, string sellarioStageKey, ILogger logger)
    {
        // Create cache key based on server, ownerId, hid and stage key to avoid repeated calls
        string cacheKey = $"{LICENSE_CACHE_KEY}_{serverEndpoint}_{ownerId}_{hid}_{sellarioStageKey}";
        
        // Check cache first
        var cachedItem = _memoryCache.GetCacheItem(cacheKey);
        if (cachedItem != null)
        {
            // The cast is safe only because this method alone writes these keys, always with a
            // bool.
            return (bool)cachedItem.Value;
        }

        // If not in cache, make the actual license check
        bool result = await CheckComputerLicenseAsync(client, serverEndpoint, ownerId, hid, sellarioStageKey, logger);
        
        // Cache the result for 1 hour
        _memoryCache.Add(cacheKey, result, DateTimeOffset.Now.AddMinutes(LICENSE_CACHE_MINUTES));
        
        return result;
    }

    /// <summary>
    /// The steps run in a fixed order: license check, zip, size limit, post, reply parsing,
    /// optional debug dump, then the local copy. Both public callers always include the owner and
    /// HID entries, so the empty check only matters for other callers.
    /// </summary>
    private static async Task<AddDataResponseData> WriteZipToServerAsync(HttpClient client, string serverEndpoint, Guid ownerId, string hid, AgentDataType dataType, string sellarioStageKey, IEnumerable<BaseZipEntry> dataEntries, string dataTypes, ILogger logger, string zipStoreFolder)
    {
        if (!dataEntries.Any()) return null;

        if (!await CheckComputerLicenseCachedAsync(client, serverEndpoint, ownerId, hid, sellarioStageKey, logger))
        {
            logger.Error($"WriteZipToServerAsync() failed: The agent is not licensed");
            return null;
        }

        byte[] zipBytes = ZipHelper.CreateZipData(dataEntries);

        // For example, 999,999 bytes is uploaded but 1,000,000 bytes is rejected, and null is
        // returned.
        if (zipBytes.Length >= MAX_FILE_SIZE)
        {
            logger.Error($"WriteZipToServerAsync() failed: Too large raw data file {zipBytes.Length}");
            return null;
        }

        ByteArrayContent stat = new(zipBytes);
        try
        {
            stat.Headers.ContentType = new MediaTypeHeaderValue(ContentType.ZIP);
            // The data type is inserted as its integer value, not its name.
            string url = _statFileUrl
                  .Replace(SERVER_ENDPOINT_VALUE, serverEndpoint)
                  .Replace(OWNERID_VALUE, ownerId.ToString(AddDataCons.DEF_GUID_FORMAT).ToUpper())
                  .Replace(HID_VALUE, hid)
                  .Replace(DATATYPE_VALUE, $"{(int)dataType}")
                  .Replace(MBSSTAGEKEY_VALUE, sellarioStageKey);

            logger.Debug($"WriteZipToServerAsync() - To [{serverEndpoint}] with token [{sellarioStageKey}");
            using var response = await client.PostAsync(url, stat);
            await response.RethrowExceptionAsync();
            AddDataResponseData? statDataResponse = JsonConvert.DeserializeObject<AddDataResponseData>(await response.Content.ReadAsStringAsync());
            // A null reply is only warned about: the archive is still saved locally and null is
            // returned.
            if (statDataResponse == null)
            {
                logger.Warning($"WriteZipToServerAsync() return [Null] response, {dataTypes} not updated");
            }
            else
            {
                // A server-reported error throws here, which skips the local copy; the finally
                // block still disposes the content.
                if (statDataResponse?.Error == true) throw new ProblemException(statDataResponse.ErrorCode, statDataResponse.ErrorText, AppHelper.GetComputerName(), ProblemPriority.Normal);

                try
                {
                    // The debug dump happens only at Debug level and only if the fixed directory
                    // already exists. Its name changes once per UTC hour, so later uploads in the
                    // same hour overwrite it.
                    if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
                    {
                        string maxFileDir = string.Empty;
                        if (OperatingSystem.IsWindows())
                        {
                            maxFileDir = MAX_FILE_DIR_WIN;
                        }
                        else
                        {
                            maxFileDir = MAX_FILE_DIR_NIX;
                        }

                        if (Directory.Exists(maxFileDir))
                        {
                            File.WriteAllBytes($"{maxFileDir}{DateTime.UtcNow:yyMMddTHH}.zip", zipBytes);
                        }
                    }
                }
                catch { }

                logger.Information($"WriteZipToServer() {dataTypes} stored UTC [{statDataResponse.ServerUtcTime}]");
            }

            //folder stat - old stat, group task - new data
            string zipFolder = "stat";
            if (dataType == AgentDataType.GroupTaskData)
            {
                zipFolder = "grouptask";
            }
            WriteZipToFolder(zipFolder, zipStoreFolder, zipBytes, logger);

            return statDataResponse;
        }
        finally
        {
            // This runs on every exit path, including thrown exceptions, so the content is always
            // disposed.
            stat?.Dispose();
        }
    }

    /// <summary>
    /// A blank folder skips saving, and a missing folder is created. Files are named
    /// prefix_yyMMddTHH.zip in UTC, so uploads of the same type within one hour overwrite each
    /// other. Failures are logged only at Debug level and never propagate to the caller.
    /// </summary>
    private static void WriteZipToFolder(string folderName, string folder, byte[] zipBytes, ILogger logger)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(folder))
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                File.WriteAllBytes(Path.Combine($"{folder}", $"{folderName}_{DateTime.UtcNow:yyMMddTHH}.zip"), zipBytes);
            }
        }
        catch (Exception ex)
        {
            logger.Debug(ex, $"Failed to save zip to {folder}");
        }
    }
}
