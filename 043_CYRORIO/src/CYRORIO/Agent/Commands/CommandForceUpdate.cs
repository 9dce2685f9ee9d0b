using CYRORIO.Agent.Commands.Models;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Utils.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Agent.Commands
{
    public static class CommandForceUpdate
    {
        /// <summary>Downloads the build from a white-listed URL (hash checked by the API) and starts it; the task data hashes
        /// are reset so the updated agent reports all data again.</summary>
        public static async Task<CommandSellarioResultData> ExecuteAsync(ISoftwareService softwareService, ISecurityService securityService, ITaskDataFactory taskDataFactory,
            string buildUrl, ILogger logger, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(buildUrl))
            {
                return CommandSellarioResultData.Failure(ErrorConstants.ERROR_GETTER_URL_EMPTY);
            }
            securityService.CheckUrlInWhiteList(buildUrl);
            var build = await softwareService.Download(buildUrl, checkFileHash: true, cancellationToken: cancellationToken);
            taskDataFactory.ResetHashes();
            logger.Information($"Update: running {build.FilePath}");
            AppHelper.Run(build.FilePath, string.Empty, Path.GetDirectoryName(build.FilePath));
            return CommandSellarioResultData.Success();
        }
    }
}
