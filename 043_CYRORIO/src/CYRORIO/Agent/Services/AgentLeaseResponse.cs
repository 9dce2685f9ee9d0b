/*
 * Holds a read-only list of agent command envelopes as a positional record, compared by value over
 * that list reference.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Options;
using Cyrorio.Agent.Collectors;
using Cyrorio.Agent.Configuration;
using Cyrorio.Agent.Infrastructure;
using Cyrorio.Agent.Jobs;
using Cyrorio.Broker;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Services;

public sealed record AgentLeaseResponse(IReadOnlyList<AgentCommandEnvelope> Commands);
