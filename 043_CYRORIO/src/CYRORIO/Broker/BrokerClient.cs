using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace Cyrorio.Broker;

/// <summary>
/// Client of the privileged broker service (broker\Cyrorio.Broker.exe beside the agent folder), which
/// runs the operations the LocalService agent may not. One JSON line out, one JSON line back.
/// </summary>
public sealed class BrokerClient(string pipeName)
{
    public sealed record BrokerReply(bool Succeeded, string? Error);

    public async Task<BrokerReply> RequestAsync(string operation, TimeSpan connectTimeout, CancellationToken cancellationToken)
    {
        await using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        try
        {
            await pipe.ConnectAsync(connectTimeout, cancellationToken).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            return new(false, $"The broker pipe '{pipeName}' did not answer within {connectTimeout.TotalSeconds:0} s.");
        }

        if (OperatingSystem.IsWindows() && !IsExpectedServer(pipe))
        {
            return new(false, "The broker pipe is not served by the installed broker executable.");
        }

        var request = JsonSerializer.Serialize(new { operation }) + "\n";
        await pipe.WriteAsync(Encoding.UTF8.GetBytes(request), cancellationToken).ConfigureAwait(false);
        using var reader = new StreamReader(pipe, Encoding.UTF8, false, 1024, leaveOpen: true);
        var reply = await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false);
        return reply is null
            ? new(false, "The broker closed the pipe without a reply.")
            : JsonSerializer.Deserialize<BrokerReply>(reply, new JsonSerializerOptions(JsonSerializerDefaults.Web)) ?? new(false, "Empty broker reply.");
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static bool IsExpectedServer(NamedPipeClientStream pipe)
    {
        if (!GetNamedPipeServerProcessId(pipe.SafePipeHandle, out var processId)) return false;
        using var server = System.Diagnostics.Process.GetProcessById((int)processId);
        var expected = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "broker", "Cyrorio.Broker.exe"));
        return string.Equals(server.MainModule?.FileName, expected, StringComparison.OrdinalIgnoreCase);
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetNamedPipeServerProcessId(Microsoft.Win32.SafeHandles.SafePipeHandle pipe, out uint serverProcessId);
}
