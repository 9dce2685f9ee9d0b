using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Models.Commands;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Utils.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Agent.Commands
{
    public class CommandDownload
    {
        private readonly ISoftwareService _softwareService;
        private readonly ILogger _logger;

        public CommandDownload(ISoftwareService softwareService, ILogger logger)
        {
            _softwareService = softwareService;
            _logger = logger;
        }

        /// <summary>Downloads the file; runs it when asked, waiting at most WaitTimeInSeconds.</summary>
        public void Execute(DownloadData data, CancellationToken cancellationToken)
        {
            var result = _softwareService.Download(data.Url, filePath: Path.Combine(data.FilePath ?? string.Empty, data.FileName ?? string.Empty), temporary: data.Temporary, cancellationToken: cancellationToken).Result;
            _logger.Information($"Downloaded {data.Url} to {result.FilePath}");
            if (data.Run)
            {
                using var process = AppHelper.Run(string.IsNullOrEmpty(data.Command) ? result.FilePath : data.Command, data.Arguments, Path.GetDirectoryName(result.FilePath));
                process?.WaitForExit(TimeSpan.FromSeconds(data.WaitTimeInSeconds));
            }
        }
    }
}
