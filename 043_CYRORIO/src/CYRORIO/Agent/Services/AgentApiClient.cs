using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Options;
using Cyrorio.Agent.Configuration;
using Cyrorio.Agent.Infrastructure;
using Cyrorio.Contracts;
using Cyrorio.Security;

namespace Cyrorio.Agent.Services;

/// <summary>
/// HTTP client of the management server, relative to AgentOptions.ServerUri. Transport and HTTP
/// failures are logged and returned as null/false, never thrown, so callers back off and spool.
/// Routes: api/agent/enroll, then api/agent/devices/{deviceId}/... (commands/lease, heartbeat,
/// telemetry, inventory, command-results, user-issues). Over HTTPS the device certificate is the
/// client certificate.
/// </summary>
public sealed class AgentApiClient : IAgentApiClient, IDisposable
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _http;
    private readonly ILogger<AgentApiClient> _logger;
    private volatile AgentIdentity? _certificateOwner;

    public AgentApiClient(IOptions<AgentOptions> options, ILogger<AgentApiClient> logger)
    {
        _logger = logger;
        var handler = new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes(5) };
        PrivateServerTrust.Configure(handler, options.Value.ServerTlsRoot);
        handler.SslOptions.LocalCertificateSelectionCallback = (_, _, _, _, _) => _certificateOwner?.ClientCertificate!;
        _http = new HttpClient(handler) { BaseAddress = options.Value.ServerUri, Timeout = TimeSpan.FromSeconds(60) };
    }

    public async Task<EnrollmentResponse?> EnrollAsync(EnrollmentRequest request, CancellationToken cancellationToken) =>
        await SendAsync<EnrollmentResponse>(null, "api/agent/enroll", JsonContent.Create(request, options: JsonOptions), cancellationToken).ConfigureAwait(false);

    public async Task<IReadOnlyList<AgentCommandEnvelope>> LeaseCommandsAsync(AgentIdentity identity, CancellationToken cancellationToken)
    {
        var lease = await SendAsync<AgentLeaseResponse>(identity, DevicePath(identity, "commands/lease"), null, cancellationToken).ConfigureAwait(false);
        // A null list tells the caller the lease failed; an empty one means no work.
        return lease?.Commands!;
    }

    public Task<bool> SendSpoolEnvelopeAsync(AgentIdentity identity, AgentSpoolEnvelope envelope, CancellationToken cancellationToken)
    {
        var route = envelope.Kind switch
        {
            AgentSpoolKind.Heartbeat => "heartbeat",
            AgentSpoolKind.Telemetry => "telemetry",
            AgentSpoolKind.Inventory => "inventory",
            _ => "command-results"
        };
        var content = JsonContent.Create(envelope.Payload, options: JsonOptions);
        content.Headers.Add("X-Envelope-Id", envelope.Id.ToString());
        return PostAsync(identity, DevicePath(identity, route), content, cancellationToken);
    }

    public Task<bool> SendCommandResultAsync(AgentIdentity identity, AgentCommandResult result, CancellationToken cancellationToken) =>
        PostAsync(identity, DevicePath(identity, "command-results"), JsonContent.Create(result, options: JsonOptions), cancellationToken);

    public Task<bool> UploadUserIssueAsync(AgentIdentity identity, Guid issueId, string? reporter, string description, IssueEvidence kind, Stream? evidence, CancellationToken ct)
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(issueId.ToString()), "issueId" },
            { new StringContent(description), "description" },
            { new StringContent(kind.ToString()), "evidenceKind" }
        };
        if (reporter is not null) form.Add(new StringContent(reporter), "reporter");
        if (kind != IssueEvidence.None && evidence is not null)
        {
            var file = new StreamContent(evidence);
            file.Headers.ContentType = new MediaTypeHeaderValue(UserIssueProtocol.MediaType(kind));
            form.Add(file, "evidence", UserIssueProtocol.FileName(kind));
        }
        return PostAsync(identity, DevicePath(identity, "user-issues"), form, ct);
    }

    public void Dispose() => _http.Dispose();

    private static string DevicePath(AgentIdentity identity, string route) => $"api/agent/devices/{identity.DeviceId}/{route}";

    private async Task<bool> PostAsync(AgentIdentity identity, string path, HttpContent content, CancellationToken cancellationToken) =>
        await SendAsync<bool>(identity, path, content, cancellationToken).ConfigureAwait(false);

    /// <summary>Posts and reads T from a 2xx answer (bool: true on 2xx); default on any failure.</summary>
    private async Task<T?> SendAsync<T>(AgentIdentity? identity, string path, HttpContent? content, CancellationToken cancellationToken)
    {
        if (identity is not null) _certificateOwner = identity;
        try
        {
            using var response = await _http.PostAsync(path, content, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Server answered {Status} to {Path}", (int)response.StatusCode, path);
                return default;
            }
            if (typeof(T) == typeof(bool)) return (T)(object)true;
            return await response.Content.ReadFromJsonAsync<T>(JsonOptions, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is HttpRequestException or JsonException or NotSupportedException
            || (exception is TaskCanceledException && !cancellationToken.IsCancellationRequested))
        {
            _logger.LogWarning("Request to {Path} failed: {Error}", path, exception.Message);
            return default;
        }
        finally
        {
            content?.Dispose();
        }
    }
}
