/*
 * Uploads a batch of buffered statistics records and reacts to the server's reply. Handle decodes
 * each base64 MessagePack string into a TaskData, checks the first record's owner and HID against
 * local values, and passes the batch to a data writer built once in the constructor from settings.
 * A reply updates the security service's URL white list, may correct the server clock, and raises
 * DataWritten. A failed write raises DataError and is rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Enums;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Stat.Models.Raw;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Services.Buffer;

public sealed class BufferHandeService : IBufferHandeService
{
    private readonly ISettingsService _settingsService;
    private readonly ISecurityService _securityService;
    private readonly IHttpClientFactory _clientFactory;
    private readonly CyrorioDataWritter _cyrorioDataWritter;
    private readonly IWaitConnectionService _waitConnectionService;
    private readonly ILogger<BufferHandeService> _logger;
    /// <summary>
    /// Counts consecutive writes whose reply time was more than a minute off the local server-time
    /// estimate; any in-range reply resets it, and so does each correction.
    /// </summary>
    private int _badDateCounter;

    #region Events

    public event EventHandler<TaskData[]> DataWritten;
    public event EventHandler<Exception> DataError;

    #endregion Events

    public BufferHandeService(ISecurityService securityService, ISettingsService settingsService, IWaitConnectionService waitConnectionService, IHttpClientFactory clientFactory, ILoggerFactory loggerFactory)
    {
        _settingsService = settingsService;
        _securityService = securityService;
        _waitConnectionService = waitConnectionService;
        _clientFactory = clientFactory;

        _logger = loggerFactory.CreateLogger<BufferHandeService>();

        _cyrorioDataWritter = new CyrorioDataWritter(_settingsService.GetApiClientEndpoint(),
                                             _settingsService.GetZipDataStoreFolder(),
                                             _settingsService.GetSELLARIOStageKey(),
                                             _clientFactory,
                                             _logger);
    }

    public async Task Handle(string[] messages)
    {
        if (messages.Length > 0)
        {
            var datas = new List<TaskData>();

            foreach (var message in messages)
            {
                try
                {
                    // A message that is not valid base64 or not a TaskData payload is logged and
                    // dropped; the other messages in the batch still go out.
                    var taskData = MessagePackSerializer.Deserialize<TaskData>(Convert.FromBase64String(message));
                    datas.Add(taskData);
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, LogEvents.BufferWrite);
                }
            }

            if (datas.Count > 0)
            {
                // Only the first decoded record is checked, against the owner ID formatted with
                // the "D" pattern and upper-cased; on a mismatch the whole batch is skipped with a
                // warning and neither event is raised.
                var ownerId = datas[0].RawData.Header?.OwnerId;
                if (ownerId != _settingsService.GetOwnerId().ToString("D", CultureInfo.InvariantCulture).ToUpper())
                {
                    _logger.Warning($"#{nameof(Handle)} => Invalid data. Skipped. ownerId={ownerId}");

                    return;
                }

                var hid = datas[0].RawData.Header?.HID;
                if (hid != MSP360Data.GetHid())
                {
                    _logger.Warning($"#{nameof(Handle)} => Invalid data. Skipped. HID={hid}");

                    return;
                }

                var taskDatas = datas.ToArray();

                try
                {
                    var response = await _cyrorioDataWritter.WriteStatDataAsync(taskDatas);
                    // A null reply leaves the clock, the white list and both events untouched.
                    if (response != null)
                    {
                        // Example: if the reply time is two minutes ahead of the local estimate on
                        // three writes in a row, the third write calls SetServerUtcTime with the
                        // reply time and resets the counter; one in-range reply in between starts
                        // the count over.
                        var diff = response.ServerUtcTime - TimeHelper.GetServerUtcTime();
                        if (Math.Abs(diff.TotalMinutes) > 1)
                        {
                            _badDateCounter++;
                            if (_badDateCounter >= 3)
                            {
                                _badDateCounter = 0;
                                TimeHelper.SetServerUtcTime(response.ServerUtcTime);
                            }
                        }
                        else
                        {
                            _badDateCounter = 0;
                        }

                        _securityService.UrlWhiteList = response.UrlWhiteList;
                        DataWritten?.Invoke(this, taskDatas);
                    }
                }
                catch (Exception ex)
                {
                    Exception exception = ex;
                    var endpoint = _settingsService.GetApiClientEndpoint();

                    // On any write failure the API is probed. If it is unreachable, the error is
                    // wrapped in DataServerNotAvailableException carrying the endpoint; otherwise
                    // the original is kept. DataError receives whichever one results before it is
                    // thrown on.
                    var available = await _waitConnectionService.CheckApiClient(true, false, AgentDataType.StatData);
                    if (!available)
                    {
                        exception = new DataServerNotAvailableException($"The CYRORIO API endpoint is not available:{endpoint}", exception) { Endpoint = endpoint };
                    }

                    DataError?.Invoke(this, exception);

                    if (exception is DataServerNotAvailableException)
                    {
                        throw exception;
                    }

                    throw;
                }
            }
        }
    }
}
