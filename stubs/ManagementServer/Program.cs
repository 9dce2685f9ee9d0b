// Stand-in for the management server of the modern agent (Cyrorio.Agent): enrollment with a device
// certificate, one-command leases, heartbeat/telemetry/inventory/command-result posts, user-issue
// upload, and a small user API to queue jobs and read back what devices sent. State is kept in a
// JSON file (--StateFile) so a restarted server still knows its devices.
// Start: dotnet ManagementServer.dll [--urls http://127.0.0.1:5080] --EnrollmentToken <token> [--StateFile management-state.json]
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Cyrorio.Agent.Infrastructure;
using Cyrorio.Contracts;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
// Loopback only, unless --urls says otherwise.
if (builder.Configuration["urls"] is null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();
var enrollmentToken = app.Configuration["EnrollmentToken"] ?? string.Empty;
var store = new StateStore(app.Configuration["StateFile"] ?? "management-state.json");
using var caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
using var ca = CreateCertificateAuthority(caKey);

app.MapPost("/api/agent/enroll", (EnrollmentRequest request, HttpRequest http) =>
{
    if (enrollmentToken.Length == 0 || request.Token != enrollmentToken)
    {
        app.Logger.LogWarning("Enrollment of {Host} refused: wrong token", request.Hostname);
        return Results.Unauthorized();
    }
    var deviceId = Guid.NewGuid();
    using var publicKey = ECDsa.Create();
    publicKey.ImportFromPem(request.PublicKeyPem);
    var certificateRequest = new CertificateRequest($"CN={deviceId}", publicKey, HashAlgorithmName.SHA256);
    var expiresAt = DateTimeOffset.UtcNow.AddDays(365);
    using var certificate = certificateRequest.Create(ca, DateTimeOffset.UtcNow.AddMinutes(-5), expiresAt, RandomNumberGenerator.GetBytes(16));
    store.Update(state => state.Devices[deviceId] = new Device { Id = deviceId, Hostname = request.Hostname, OperatingSystem = request.OperatingSystem, AgentVersion = request.AgentVersion, EnrolledAt = DateTimeOffset.UtcNow });
    app.Logger.LogInformation("Enrolled {Host} as {DeviceId}", request.Hostname, deviceId);
    return Results.Ok(new EnrollmentResponse(deviceId, certificate.ExportCertificatePem(), ca.ExportCertificatePem(),
        new Uri($"ws://{http.Host}/api/agent/ws"), 60, expiresAt));
});

var agent = app.MapGroup("/api/agent/devices/{deviceId:guid}").AddEndpointFilter(async (context, next) =>
    Guid.TryParse(context.HttpContext.GetRouteValue("deviceId")?.ToString(), out var id) && store.Read(state => state.Devices.ContainsKey(id))
        ? await next(context) : Results.NotFound());

// At most one command per lease: the oldest pending one, as queued (expired or not: the agent judges).
agent.MapPost("/commands/lease", (Guid deviceId) => store.Update(state =>
{
    var job = state.Jobs.FirstOrDefault(job => job.LeaseTo == deviceId && job.State == JobState.Pending);
    if (job is null) return new { commands = Array.Empty<AgentCommandEnvelope>() };
    job.State = JobState.Leased;
    return new { commands = new[] { job.Envelope } };
}));

foreach (var kind in new[] { "heartbeat", "telemetry", "inventory" })
{
    agent.MapPost("/" + kind, (Guid deviceId, JsonElement body, HttpRequest request) => store.Update(state =>
    {
        // The agent may resend a spooled envelope; its id is kept once.
        var envelopeId = request.Headers["X-Envelope-Id"].ToString();
        if (envelopeId.Length > 0 && !state.SeenEnvelopes.Add(envelopeId)) return Results.Ok();
        var device = state.Devices[deviceId];
        (kind == "heartbeat" ? device.Heartbeats : kind == "telemetry" ? device.Telemetry : device.Inventory).Add(body);
        device.LastSeenAt = DateTimeOffset.UtcNow;
        return Results.Ok();
    }));
}

agent.MapPost("/command-results", (Guid deviceId, AgentCommandResult result) => store.Update(state =>
{
    var job = state.Jobs.FirstOrDefault(job => job.Envelope.CommandId == result.CommandId);
    if (job is null) return Results.NotFound();
    job.Results.Add(result);
    job.State = result.State;
    if (result.State == JobState.Running) job.StartedAt = result.OccurredAt;
    if (result.State is not (JobState.Accepted or JobState.Running))
        (job.CompletedAt, job.Output, job.Error, job.ExitCode) = (result.OccurredAt, result.Output, result.Error, result.ExitCode);
    return Results.Ok();
}));

agent.MapPost("/user-issues", async (Guid deviceId, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var kind = Enum.Parse<IssueEvidence>(form["evidenceKind"].ToString());
    var file = form.Files.GetFile("evidence");
    if (!Guid.TryParse(form["issueId"], out var issueId) || form["description"].ToString().Length is < 1 or > UserIssueProtocol.DescriptionLimit
        || !UserIssueProtocol.IsValidEvidence(kind, file?.Length ?? 0)
        || (file is not null && (file.ContentType != UserIssueProtocol.MediaType(kind) || file.FileName != UserIssueProtocol.FileName(kind))))
        return Results.BadRequest();
    string? sha256 = null;
    if (file is not null)
    {
        await using var evidence = file.OpenReadStream();
        sha256 = Convert.ToHexStringLower(await SHA256.HashDataAsync(evidence));
    }
    store.Update(state => { state.Devices[deviceId].Issues.Add(new Issue(issueId, form["reporter"].ToString(), form["description"].ToString(), kind, file?.Length ?? 0, sha256, DateTimeOffset.UtcNow)); return true; });
    return Results.Ok();
});

// User API.
app.MapGet("/api/devices", () => store.Read(state => state.Devices.Values.Select(device => new { device.Id, device.Hostname, device.OperatingSystem, device.EnrolledAt, device.LastSeenAt }).ToList()));
app.MapGet("/api/devices/{deviceId:guid}", (Guid deviceId) => store.Read(state => state.Devices.TryGetValue(deviceId, out var device) ? Results.Ok(device) : Results.NotFound()));
app.MapPost("/api/devices/{deviceId:guid}/jobs", (Guid deviceId, CreateJobRequest request, HttpRequest http) => store.Update(state =>
{
    if (!state.Devices.ContainsKey(deviceId)) return Results.NotFound();
    var commandId = Guid.NewGuid();
    var now = DateTimeOffset.UtcNow;
    var envelope = new AgentCommandEnvelope(commandId, deviceId, request.Kind, now, now.AddSeconds(request.TimeoutSeconds),
        commandId.ToString("N"), CommandIntegrity.ComputePayloadHash(request.Payload), request.Payload);
    var job = new Job { Envelope = envelope, LeaseTo = deviceId, CreatedAt = now, RequestedBy = http.Headers["X-User"].ToString() };
    state.Jobs.Add(job);
    return Results.Ok(job.ToDto());
}));
// Queues an envelope exactly as given, for trying the agent's checks (expired, wrong device, wrong hash).
app.MapPost("/api/devices/{deviceId:guid}/commands", (Guid deviceId, AgentCommandEnvelope envelope) => store.Update(state =>
{
    state.Jobs.Add(new Job { Envelope = envelope, LeaseTo = deviceId, CreatedAt = DateTimeOffset.UtcNow });
    return Results.Ok();
}));
app.MapGet("/api/devices/{deviceId:guid}/jobs", (Guid deviceId) => store.Read(state => state.Jobs.Where(job => job.LeaseTo == deviceId).Select(job => job.ToDto()).ToList()));
app.MapGet("/api/jobs/{commandId:guid}", (Guid commandId) => store.Read(state =>
    state.Jobs.FirstOrDefault(job => job.Envelope.CommandId == commandId) is { } job ? Results.Ok(new { job = job.ToDto(), job.Results }) : Results.NotFound()));
// Leases the same command again (a lost lease), so the agent's completion journal is exercised.
app.MapPost("/api/jobs/{commandId:guid}/requeue", (Guid commandId) => store.Update(state =>
{
    var job = state.Jobs.FirstOrDefault(job => job.Envelope.CommandId == commandId);
    if (job is null) return Results.NotFound();
    job.State = JobState.Pending;
    return Results.Ok();
}));

app.Run();

static X509Certificate2 CreateCertificateAuthority(ECDsa key)
{
    var request = new CertificateRequest("CN=Management server stand-in CA", key, HashAlgorithmName.SHA256);
    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
    return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
}

sealed class StateStore(string path)
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly State _state = File.Exists(path) ? JsonSerializer.Deserialize<State>(File.ReadAllText(path), JsonOptions)! : new State();

    public T Read<T>(Func<State, T> read)
    {
        lock (_state) return read(_state);
    }

    public T Update<T>(Func<State, T> change)
    {
        lock (_state)
        {
            var result = change(_state);
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(_state, JsonOptions));
            File.Move(path + ".tmp", path, overwrite: true);
            return result;
        }
    }
}

sealed class State
{
    public Dictionary<Guid, Device> Devices { get; set; } = [];
    public List<Job> Jobs { get; set; } = [];
    public HashSet<string> SeenEnvelopes { get; set; } = [];
}

sealed class Device
{
    public Guid Id { get; set; }
    public string Hostname { get; set; } = string.Empty;
    public string OperatingSystem { get; set; } = string.Empty;
    public string AgentVersion { get; set; } = string.Empty;
    public DateTimeOffset EnrolledAt { get; set; }
    public DateTimeOffset? LastSeenAt { get; set; }
    public List<JsonElement> Heartbeats { get; set; } = [];
    public List<JsonElement> Telemetry { get; set; } = [];
    public List<JsonElement> Inventory { get; set; } = [];
    public List<Issue> Issues { get; set; } = [];
}

sealed record Issue(Guid IssueId, string Reporter, string Description, IssueEvidence Evidence, long EvidenceBytes, string? EvidenceSha256, DateTimeOffset ReceivedAt);

sealed class Job
{
    public AgentCommandEnvelope Envelope { get; set; } = null!;
    public Guid LeaseTo { get; set; }
    public JobState State { get; set; } = JobState.Pending;
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? StartedAt { get; set; }
    public DateTimeOffset? CompletedAt { get; set; }
    public string? RequestedBy { get; set; }
    public string? Output { get; set; }
    public string? Error { get; set; }
    public int ExitCode { get; set; }
    public List<AgentCommandResult> Results { get; set; } = [];

    public JobDto ToDto() => new(Envelope.CommandId, LeaseTo, Envelope.Kind, State, CreatedAt, Envelope.ExpiresAt, StartedAt, CompletedAt, RequestedBy, Output, Error, ExitCode);
}
