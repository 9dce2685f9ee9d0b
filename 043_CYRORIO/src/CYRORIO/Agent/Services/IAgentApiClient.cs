/*
 * Contract for the agent's calls to its server: enrolling, leasing commands, sending spooled
 * envelopes and command results, and uploading a user issue with optional evidence. Each call
 * other than enrollment takes an AgentIdentity; the sending calls report a bool outcome, and
 * enrollment may yield null.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;
using Cyrorio.Agent.Collectors;
using Cyrorio.Contracts;
using Cyrorio.Agent.Infrastructure;
using System.Security.Cryptography.X509Certificates;

namespace Cyrorio.Agent.Services;

public interface IAgentApiClient
{
    Task<EnrollmentResponse?> EnrollAsync(EnrollmentRequest request, CancellationToken cancellationToken);
    Task<IReadOnlyList<AgentCommandEnvelope>> LeaseCommandsAsync(AgentIdentity identity, CancellationToken cancellationToken);
    Task<bool> SendSpoolEnvelopeAsync(AgentIdentity identity, AgentSpoolEnvelope envelope, CancellationToken cancellationToken);
    Task<bool> SendCommandResultAsync(AgentIdentity identity, AgentCommandResult result, CancellationToken cancellationToken);
    Task<bool> UploadUserIssueAsync(AgentIdentity identity, Guid issueId, string? reporter, string description, IssueEvidence kind, Stream? evidence, CancellationToken ct);
}
