using System.Net.Http;
using CYRORIO.DataProvider;
using CYRORIO.DataProvider.Services.AsyncCall;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugins.Extensions.ProcessAsyncExecutor;
using static CYRORIO.Plugin.Software.SoftwareStrings;

namespace CYRORIO.Plugin.Software;

/// <summary>
/// Downloads the installer from URL and runs it with ARGUMENTS, without InstallProduct's length and hash checks.
/// </summary>
public class InstallProductSimple : IPluginCommandHandler
{
    private readonly IHttpClientFactory _clientFactory;
    private readonly IScheduleEnforcer _scheduleEnforcer;

    public InstallProductSimple(IHttpClientFactory clientFactory, IScheduleEnforcer scheduleEnforcer)
    {
        _clientFactory = clientFactory;
        _scheduleEnforcer = scheduleEnforcer;
    }

    [PluginCommand("InstallProductSimple", Description = "Download and run an installer", Affect = SideEffect.External,
        ConcurrencyGroup = "Install-Uninstall Mutual Exclusive Group", AsyncCallStrategy = typeof(TrackAsyncOperationStatusAndPublishAsyncOperationResultWhenCompleted))]
    public async Task<bool> Execute([ID("URL")] string url, [ID("ARGUMENTS")] string arguments, IProgress<string> progress,
        CancellationToken cancellationToken, [ID("TIMEOUT")] int timeout = 3600)
    {
        WinGet.SoftwareWinGet.ClearCache();
        progress.Report(DOWNLOADING + url + ELLIPSIS);
        using HttpResponseMessage response = await _clientFactory.CreateClient(SOFTWARE_PROVIDER_HTTPCLIENT_NAME).GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            progress.Report(DOWNLOADING_FAILED1 + url + DOWNLOADING_FAILED2 + response.ReasonPhrase + DOWNLOADING_FAILED3 + response.StatusCode + DOWNLOADING_FAILED4);
            return false;
        }

        DirectoryInfo folder = new DirectoryInfo(Path.GetTempPath()).CreateSubdirectory(Guid.NewGuid().ToString(TEMP_FOLDER_NAME_FORMAT));
        try
        {
            string installerFile = Path.Combine(folder.FullName, Path.GetFileName(response.Content.Headers.ContentDisposition?.FileName?.Trim('"') ?? url));
            using (FileStream file = File.Create(installerFile))
                await response.Content.CopyToAsync(file, cancellationToken);
            int returnCode = await ProcessAsyncExecutor.RunAsyncWithTimeout(installerFile, arguments, progress, progress, TimeSpan.FromSeconds(timeout), cancellationToken);
            _scheduleEnforcer.Enforce();
            return returnCode == 0;
        }
        finally
        {
            folder.Delete(true);
        }
    }
}
