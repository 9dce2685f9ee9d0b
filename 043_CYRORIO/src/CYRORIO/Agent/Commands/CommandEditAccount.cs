using CYRORIO.Agent.Auth;
using CYRORIO.Agent.Commands.Models;
using CYRORIO.Utils.Helpers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Commands
{
    public static class CommandEditAccount
    {
        /// <summary>Account changes need a token store (IMsTokensManager); the agent registers none, so the command fails.</summary>
        public static Task<CommandSellarioResultData> ExecuteAsync(IMsTokensManager tokensManager, string request, ILogger logger, CancellationToken cancellationToken)
        {
            var args = JsonConvert.DeserializeObject<RmEditAccountArgs>(request);
            logger.Information($"EditAccount: login {args?.Credentials?.Login}, edition {args?.Edition}");
            return Task.FromResult(tokensManager == null
                ? CommandSellarioResultData.Failure("No account token store on this agent")
                : CommandSellarioResultData.Success());
        }
    }
}
