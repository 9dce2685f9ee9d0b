/*
 * Downloads a remote file to disk while computing its SHA-256 hash as the bytes pass through, and
 * can ask the API server whether that hash is accepted. Download opens the response, picks a
 * target path, registers the file for later deletion or unregisters it, then copies the response
 * through a HashStream into the file. When checkHash is set, the hex digest goes to
 * CheckSoftwareHash, which posts it with owner and agent data from the settings service and
 * returns the server's Valid flag. Errors are not caught in Download, so they reach its caller.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Extensions;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.IO;
using CYRORIO.Utils.Models;

namespace CYRORIO.Agent.Services.Support
{
    public sealed class SoftwareService : ISoftwareService
    {
        private readonly ISettingsService _settingsService;
        private readonly ISecurityService _securityService;
        private readonly IHttpClientFactory _httpClientFactory;

        private readonly ILogger<SoftwareService> _logger;

        public SoftwareService(ISettingsService settingsService, ISecurityService securityService, IHttpClientFactory clientFactory, ILoggerFactory loggerFactory)
        {
            _settingsService = settingsService;
            _securityService = securityService;
            _httpClientFactory = clientFactory;
            // _logger is null when no factory is supplied.
            _logger = loggerFactory?.CreateLogger<SoftwareService>();
        }

        /// <summary>
        /// Result fields start from the arguments; FilePath may be replaced by a generated path,
        /// Hash is always filled after the copy, and Valid keeps its default unless checkHash is
        /// true.
        /// </summary>
        public async Task<DownloadResult> Download(string path, string filePath, bool temporary = true, bool checkHash = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            _logger.Information($@"{Constant.UEKo2s}{path}{Constant.ZwdATL}{filePath}{Constant.Wfw8Vf}{temporary}{Constant.Q5w4j4}");

            var downloadResult = new DownloadResult
            {
                Path = path,
                FilePath = filePath,
                Temporary = temporary
            };

            HttpClient httpClient = null;
            var streamResult = null as StreamData;
            var responseStream = null as Stream;
            var httpResponseMessage = null as HttpResponseMessage;

            SHA256 sha256 = null;
            HashStream hashStream = null;
            FileStream fileStream = null;

            // The usings nest client, stream result, stream and response so each outlives what is
            // read from it, and all are disposed in reverse order once the file is written.
            using (httpClient = _httpClientFactory.CreateClientWithRequestId(Constant.pOW4tm, MSP360Data.GetHid()))
            {
                if (httpClient != null)
                {
                    // HttpClient's default timeout is 100 seconds, which a large file could
                    // exceed.
                    httpClient.Timeout = TimeSpan.FromMinutes(10);
                }

                using (streamResult = await StreamHelper.GetStreamAsync(httpClient, path, cancellationToken))
                {
                    using (responseStream = streamResult.Stream)
                    {
                        using (httpResponseMessage = streamResult.Response)
                        {
                            if (httpResponseMessage != null)
                            {
                                // IsWhiteList is only evaluated when a response object exists;
                                // otherwise it keeps its default.
                                downloadResult.IsWhiteList = _securityService.CheckUrlInWhiteList(path);
                            }

                            if (string.IsNullOrWhiteSpace(downloadResult.FilePath))
                            {
                                // The file name comes first from the Content-Disposition header;
                                // Path.GetFileName drops any directory part the server sent.
                                string fileName = Path.GetFileName(httpResponseMessage?.Content?.Headers?.ContentDisposition?.FileName);

                                if (string.IsNullOrWhiteSpace(fileName))
                                {
                                    // Fallback strips the query before taking the last segment, so
                                    // a path ending in /tools/setup.exe?v=2 gives setup.exe.
                                    fileName = Path.GetFileName(path.Split('?')[0]);
                                }

                                // Each generated path gets its own GUID folder under the temp
                                // directory, so two downloads of setup.exe never collide.
                                downloadResult.FilePath = Path.Combine(
                                    Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()),
                                    fileName);
                            }

                            string fileDir = Path.GetDirectoryName(downloadResult.FilePath);
                            // Needed for both generated and caller paths; CreateDirectory does
                            // nothing if the folder already exists.
                            Directory.CreateDirectory(fileDir);

                            if (temporary)
                            {
                                // Both file and folder are registered so the GUID folder can go
                                // along with its file.
                                DeleteFileHelper.Register(downloadResult.FilePath);
                                DeleteFileHelper.Register(fileDir);
                            }
                            else
                            {
                                // A kept download only has its file passed to Reset; its folder is
                                // not registered here.
                                DeleteFileHelper.Reset(downloadResult.FilePath);
                            }

                            using (sha256 = SHA256.Create())
                            {
                                using (hashStream = new HashStream(responseStream, sha256))
                                {
                                    hashStream.Position = 0;

                                    // FileMode.Create overwrites an existing file, and
                                    // FileShare.None blocks other opens until the copy and hash
                                    // check finish.
                                    using (fileStream = new FileStream(downloadResult.FilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                                    {
                                        await hashStream.CopyToAsync(fileStream, cancellationToken);
                                        // The hash is read only after CopyToAsync finishes, so it
                                        // covers every byte written to the file.
                                        downloadResult.Hash = BitConverter.ToString(hashStream.Hash()).Replace(Constant.wiVo0n, string.Empty);

                                        if (checkHash)
                                        {
                                            // Any exception from the server check escapes Download
                                            // after the streams are disposed, leaving the file on
                                            // disk.
                                            downloadResult.Valid = await CheckSoftwareHash(downloadResult.Hash);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            _logger.Information($@"{Constant.xYQ3XH}{downloadResult.Path}{Constant.ZwdATL}{downloadResult.FilePath}{Constant.Wfw8Vf}{downloadResult.Temporary}{Constant.Vcz26Y}{downloadResult.IsWhiteList}{Constant.C62OLe}{downloadResult.Hash}{Constant.dnyvar}{downloadResult.Valid}");

            return downloadResult;
        }

        public async Task<bool> CheckSoftwareHash(string hash)
        {
            string endPoint = null;
            var data = new CheckSoftwareHashRequestData
            {
                Hash = hash
            };

            try
            {
                // PrepareData must run first: it supplies data.Computer.HID and
                // data.SELLARIOStageKey, which are read below.
                RequestDataHelper.PrepareData(data,
                    _settingsService.GetOwnerId(),
                    _settingsService.IsNetworkAgent(),
                    _settingsService.GetSELLARIOStageKey(),
                    _logger);

                string baseUrl = _settingsService.GetApiClientEndpoint();
                endPoint = baseUrl + Constant.zieufk;

                _logger.Information(Resources.GknUiQ(baseUrl, data.SELLARIOStageKey));

                using var httpClient = _httpClientFactory.CreateClientWithRequestId(Constant.pOW4tm, data.Computer.HID);

                var responseData = await httpClient.PostAsync<CheckSoftwareHashRequestData, CheckSoftwareHashResponseData>(endPoint, data);

                // A server-reported error becomes a low-priority ProblemException carrying the
                // server's code and text.
                if (responseData?.Error == true)
                {
                    throw new ProblemException(responseData.ErrorCode, responseData.ErrorText, AppHelper.GetComputerName(), ProblemPriority.Low);
                }

                _logger.Information(Resources.Gkt6wN(baseUrl, data.SELLARIOStageKey, responseData.Valid));

                return responseData.Valid;
            }
            catch (Exception e)
            {
                // Logged and rethrown unchanged, so Download sees the original exception.
                _logger.Error(e);
                throw;
            }
        }
    }
}
