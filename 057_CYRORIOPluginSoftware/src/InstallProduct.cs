using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.DataProvider;
using CYRORIO.DataProvider.Services.AsyncCall;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Software.WinGet;
using CYRORIO.Plugins.Extensions.ProcessAsyncExecutor;
using static CYRORIO.Plugin.Software.SoftwareStrings;

namespace CYRORIO.Plugin.Software;

public class InstallProduct : IPluginCommandHandler
{
    private readonly IHttpClientFactory _clientFactory;
    private readonly IScheduleEnforcer _scheduleEnforcer;
    private readonly LoggerWrapper _logger;

    public InstallProduct(IHttpClientFactory clientFactory, IScheduleEnforcer scheduleEnforcer, LoggerWrapper logger)
    {
        _clientFactory = clientFactory;
        _scheduleEnforcer = scheduleEnforcer;
        _logger = logger;
    }

    [PluginCommand(
        "InstallProduct",
        Description = "TODO: Description",
        Affect = SideEffect.External,
        ConcurrencyGroup = "Install-Uninstall Mutual Exclusive Group",
        AsyncCallStrategy = typeof(
            TrackAsyncOperationStatusAndPublishAsyncOperationResultWhenCompleted)
    )]
    public async Task<bool> Execute([ID("URL")] string url, [ID("HASH")] string hash,
        [ID("LENGTH")] long length, [ID("ARGUMENTS")] string arguments,
        IProgress<string> progress,
        CancellationToken cancellationToken,
        [ID("TIMEOUT")] int timeout = 3600)
    {
        // Runs on every call, including calls that later fail.
        CreateCachedWinGetWrapper();

        HttpClient client = _clientFactory.CreateClient(SOFTWARE_PROVIDER_HTTPCLIENT_NAME);

        progress.Report(DOWNLOADING + url + ELLIPSIS);

        using HttpResponseMessage httpResponse = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

        // The response was read headers-only, so the body is streamed to disk below instead of
        // buffered whole in memory.
        if (!httpResponse.IsSuccessStatusCode)
        {
            progress.Report(DOWNLOADING_FAILED1 + url + DOWNLOADING_FAILED2 + httpResponse.ReasonPhrase + DOWNLOADING_FAILED3 +
                httpResponse.StatusCode +
                DOWNLOADING_FAILED4);
            return false;
        }

        if (httpResponse.Content == null)
        {
            progress.Report(DOWNLOADING_FAILED_NO_DATA1 + url + DOWNLOADING_FAILED2 + httpResponse.ReasonPhrase + DOWNLOADING_FAILED3 +
                httpResponse.StatusCode +
                DOWNLOADING_FAILED4);
            return false;
        }

        // A fresh GUID-named folder per call keeps repeated downloads of the same file name apart.
        DirectoryInfo folder = new DirectoryInfo(Path.GetTempPath()).CreateSubdirectory(Guid.NewGuid().ToString(TEMP_FOLDER_NAME_FORMAT));

        (string? installerFile, string? args) =
            (Path.Combine(folder.FullName, Path.GetFileName(httpResponse.Content.Headers?.ContentDisposition?.FileName?.Trim('"') ?? url)), arguments);
        // The file name comes from Content-Disposition with quotes trimmed, else the URL's last
        // segment: ".../setup.exe" gives "setup.exe".
        try
        {
            // CreateNew throws if the file exists. FileShare.None locks it until this block closes
            // it, before the installer runs.
            using (FileStream fileStream = File.Open(installerFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                using Stream httpContentStream = await httpResponse.Content.ReadAsStreamAsync();
                using SHA256 hashAlgo = SHA256.Create();
                byte[] buffer = new byte[0x8000];
                int read;
                while ((read = await httpContentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    fileStream.Write(buffer, 0, read);
                    // Hashing each chunk as it is written avoids a second read of the file.
                    hashAlgo.TransformBlock(buffer, 0, read, null!, 0);
                }

                // Position equals the bytes written, so a truncated or oversized download is
                // rejected here.
                if (length != fileStream.Position)
                {
                    progress.Report(INVALID_LENGTH1 + length + INVALID_LENGTH2 + fileStream.Position + DOWNLOADING_FAILED4);
                    return false;
                }

                progress.Report(VERIFY_SHA256_begin + fileStream.Position + VERIFY_SHA256_end);

                // Hash stays null until the final block is processed.
                hashAlgo.TransformFinalBlock(buffer, 0, 0);
                // Two hex digits per byte: a 32-byte digest gives 64 characters, compared
                // case-insensitively below.
                string fileHash = hashAlgo.Hash!.Aggregate(new StringBuilder(hashAlgo.Hash!.Length * 2),
                    static (sb, b) => sb.Append($"{b:X2}"))
                    .ToString();
                if (!StringComparer.OrdinalIgnoreCase.Equals(hash, fileHash))
                {
                    progress.Report(INVALID_HASH1 + hash + INVALID_LENGTH2 + fileHash + DOWNLOADING_FAILED4);
                    return false;
                }
            }

            // Timeout is in seconds; the default 3600 is one hour.
            int returnCode = await ProcessAsyncExecutor.RunAsyncWithTimeout(installerFile, args, progress, progress,
                    TimeSpan.FromSeconds(timeout),
                    cancellationToken);

            // Re-applied whatever the return code, unless the run throws.
            _scheduleEnforcer.Enforce();

            return returnCode == 0;
        }
        finally
        {
            // Removing the temp folder.
            try
            {
                // Recursive delete. A failure is only logged so it can't replace the result or an
                // earlier exception.
                folder.Delete(true);
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, REMOVING_FOLDER_warning + folder);
            }
        }
    }

    private static void CreateCachedWinGetWrapper() => WinGet.SoftwareWinGet.ClearCache();
}
