/*
 * Contract for running one command envelope and returning its result, with the cancellation token
 * passed through to the implementation.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;
using Cyrorio.Agent.Collectors;
using Cyrorio.Contracts;
using Cyrorio.Agent.Infrastructure;
using Cyrorio.Agent.Services;

namespace Cyrorio.Agent.Jobs;

public interface IAgentCommandExecutor
{
    Task<AgentCommandResult> ExecuteAsync(AgentCommandEnvelope command, CancellationToken cancellationToken);
}
