/*
 * Sends one problem report to a local service over a named pipe and returns whether the service
 * acknowledged it. A single 55-second deadline covers the whole exchange. The exchange runs in
 * this order: connect, check that the pipe server is owned by the Local Service or Local System
 * account, write a fixed 29-byte header, then the UTF-8 description, then the optional evidence
 * stream, and finally read a one-byte reply.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Cyrorio.Contracts;

namespace Keystone.UserSupport
{
    internal static class IssueSubmission
    {
        internal static async Task<bool> SendAsync(
            Guid id,
            string description,
            IssueEvidence kind,
            Stream evidence)
        {
            byte[] reportText = Encoding.UTF8.GetBytes(description);
            // A null evidence stream is announced as 0 bytes and nothing is copied for it later; a
            // non-null stream must support Length.
            long evidenceBytes = evidence?.Length ?? 0L;
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(55)))
            {
                CancellationToken token = timeout.Token;
                using (var pipe = new NamedPipeClientStream("."
                    , "Keystone.Cyrorio.UserIssues.v1",
                    PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes
                    | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes
                    | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions
                    | PipeAccessRights.Synchronize,
                    PipeOptions.Asynchronous,
                    TokenImpersonationLevel.Impersonation,
                    HandleInheritability.None))
                using (token.Register(pipe.Dispose))
                {
                    // When the deadline passes, the registered callback disposes the pipe, so a
                    // pending write or read ends with an exception instead of hanging;
                    // ConnectAsync separately gives up after 3 seconds.
                    await pipe.ConnectAsync(3000, token).ConfigureAwait(false);
                    SecurityIdentifier owner = pipe.GetAccessControl().GetOwner(typeof(SecurityIdentifier))
                        as SecurityIdentifier;
                    // Nothing has been written when this returns false, so neither description nor
                    // evidence reaches a server owned by any other account.
                    if (owner == null || (!owner.IsWellKnown(WellKnownSidType.LocalServiceSid)
                        && !owner.IsWellKnown(WellKnownSidType.LocalSystemSid)))
                    {
                        return false;
                    }

                    // Header layout as BinaryWriter writes it, little-endian: 16-byte id, 1-byte
                    // kind, 4-byte description length, 8-byte evidence length, so 16 + 1 + 4 + 8 =
                    // 29 bytes.
                    using (var metadata = new MemoryStream(29))
                    {
                        using (var writer = new BinaryWriter(metadata, Encoding.UTF8, true))
                        {
                            writer.Write(id.ToByteArray());
                            writer.Write((byte)kind);
                            writer.Write(reportText.Length);
                            writer.Write(evidenceBytes);
                        }

                        byte[] sizes = metadata.ToArray();
                        await pipe.WriteAsync(sizes, 0, sizes.Length, token).ConfigureAwait(false);
                    }
                    await pipe.WriteAsync(reportText, 0, reportText.Length, token).ConfigureAwait(false);
                    if (evidence != null)
                    {
                        await evidence.CopyToAsync(pipe, 65536, token).ConfigureAwait(false);
                    }

                    byte[] response = new byte[1];
                    // Success needs exactly one byte with value 0x01; a server that closes the
                    // pipe (0 bytes read) or answers anything else yields false.
                    return await pipe.ReadAsync(response, 0, 1, token).ConfigureAwait(false) == 1
                        && response[0] == 0x01;
                }
            }
        }
    }
}
