/*
 * Runs a background loop that accepts one local named-pipe client at a time, reads a
 * length-prefixed issue report from it, finds the reporting Windows account by impersonating the
 * client, and forwards the report with this agent's stored identity to the API client.
 * ExecuteAsync owns the pipe, the per-connection time limit and the single result byte.
 * HandleAsync parses the frame, copies any evidence into a self-deleting spool file and performs
 * the upload. A fresh pipe instance is created per connection, so clients are served strictly in
 * sequence.
 */
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Cyrorio.Agent.Configuration;
using Cyrorio.Agent.Infrastructure;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Services;

/// <summary>A local-only pipe for user-reported issues, served by the agent service.
/// The network identity is denied, interactive users may read and write, and the service account keeps full control;
/// which user reported the issue is obtained by impersonating the connected client.</summary>
[SupportedOSPlatform("windows")]
internal sealed class UserIssuePipe(AgentIdentityStore identities, IAgentApiClient api, IOptions<AgentOptions> options, ILogger<UserIssuePipe> logger)
    : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The ACL is built once and reused for every pipe instance the loop creates.
        var acl = new PipeSecurity();
        acl.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, AccessControlType.Deny));
        acl.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.InteractiveSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
        using var service = WindowsIdentity.GetCurrent();
        acl.AddAccessRule(new PipeAccessRule(service.User!, PipeAccessRights.FullControl, AccessControlType.Allow));
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // A limit of one instance plus FirstPipeInstance makes creation fail with an
                // IOException if the name is already owned elsewhere; that lands in the warning
                // branch and is retried after the delay.
                using var pipe = NamedPipeServerStreamAcl.Create(
                    "Keystone.Cyrorio.UserIssues.v1", PipeDirection.InOut, 1, PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous | PipeOptions.FirstPipeInstance, 0, 0, acl);
                await pipe.WaitForConnectionAsync(stoppingToken);
                // The linked source still honours a stop request, while the 50-second limit covers
                // reading, uploading and the reply together; a timeout alone is told apart by the
                // exception filters below.
                using var deadline = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
                deadline.CancelAfter(TimeSpan.FromSeconds(50));
                var result = await HandleAsync(pipe, deadline.Token);
                // The reply is one byte, 1 for accepted and 0 for rejected; on an exception no
                // reply is written.
                await pipe.WriteAsync(new[] { (byte)(result ? 1 : 0) }, deadline.Token);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested) { return; }
            catch (OperationCanceledException) { logger.LogDebug("A local issue submission timed out"); }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException or DecoderFallbackException or System.Security.SecurityException or IdentityNotMappedException)
            {
                logger.LogWarning("Local issue submission stopped ({ErrorType})", error.GetType().Name);
                // The pause keeps a persistent failure, such as a pipe name held by another
                // process, from spinning the loop.
                await Task.Delay(TimeSpan.FromMilliseconds(200), stoppingToken);
            }
        }
    }

    /// <returns>Whether the issue was accepted.</returns>
    private async Task<bool> HandleAsync(NamedPipeServerStream pipe, CancellationToken ct)
    {
        // Header layout: bytes 0–15 conversation GUID, byte 16 evidence kind, 17–20 message length
        // as little-endian Int32, 21–28 evidence size as little-endian Int64.
        var header = new byte[29];
        await pipe.ReadExactlyAsync(header, ct);
        var conversationId = new Guid(header.AsSpan(0, 16));
        var evidence = (IssueEvidence)header[16];
        var messageLength = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(17, 4));
        var size = BinaryPrimitives.ReadInt64LittleEndian(header.AsSpan(21, 8));
        // All header checks run before any body buffer is allocated, so a claimed length above
        // 2000 bytes is rejected without reading further.
        if (conversationId == Guid.Empty || messageLength is < 1 or > 2000
            || !UserIssueProtocol.IsValidEvidence(evidence, size)) return false;
        var messageBytes = new byte[messageLength];
        await pipe.ReadExactlyAsync(messageBytes, ct);
        // The throwing UTF-8 decoder turns invalid bytes into a DecoderFallbackException, which
        // ExecuteAsync catches; the 500-character limit applies after trimming.
        var message = new System.Text.UTF8Encoding(false, true).GetString(messageBytes).Trim();
        if (message.Length is < 1 or > 500) return false;
        SecurityIdentifier? reporterSid = null;
        // Only the SID is captured while impersonating; name translation happens after reverting,
        // and an unmappable SID throws IdentityNotMappedException to ExecuteAsync.
        pipe.RunAsClient(() =>
        {
            using var reporter = WindowsIdentity.GetCurrent(true);
            reporterSid = reporter?.User;
        });
        var reporter2 = reporterSid?.Translate(typeof(NTAccount))?.Value;
        if (string.IsNullOrWhiteSpace(reporter2))
        {
            logger.LogWarning("The issue pipe could not identify its local caller");
            return false;
        }
        var identity = await identities.LoadAsync(ct);
        if (identity is null) return false;
        if (evidence == IssueEvidence.None) return await api.UploadUserIssueAsync(identity, conversationId, reporter2, message, evidence, null, ct);
        // Evidence is spooled to a temporary file that is deleted when closed.
        var spool = Path.Combine(options.Value.ResolvedDataDirectory, $"user-issue-{Guid.NewGuid():N}.tmp");
        // CreateNew with a random name avoids reusing an existing file, and DeleteOnClose removes
        // it when the stream is disposed after the upload.
        await using var spoolStream = new FileStream(
            spool, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 65536, FileOptions.DeleteOnClose | FileOptions.Asynchronous);
        var buffer = new byte[65536];
        var remaining = size;
        while (remaining > 0)
        {
            // For a size of 150000 this reads 65536, 65536, then 18928 bytes.
            var request = (int)Math.Min(remaining, buffer.Length);
            await pipe.ReadExactlyAsync(buffer.AsMemory(0, request), ct);
            await spoolStream.WriteAsync(buffer.AsMemory(0, request), ct);
            remaining -= request;
        }
        // Rewinding lets the upload read the spooled evidence from its start.
        spoolStream.Position = 0;
        return await api.UploadUserIssueAsync(identity, conversationId, reporter2, message, evidence, spoolStream, ct);
    }
}
