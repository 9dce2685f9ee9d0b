using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace CYRORIO.Agent.Legacy.Tests;

/// <summary>Runs stubs/LegacyServer (node) on a free 127.0.0.1 port for the tests of a class.</summary>
public sealed class LegacyServerFixture : IDisposable
{
    private readonly Process _node;
    public string Url { get; }

    public LegacyServerFixture()
    {
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "LegacyServer"))) dir = Path.GetDirectoryName(dir)!;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var psi = new ProcessStartInfo("node", "server.js") { WorkingDirectory = Path.Combine(dir, "stubs", "LegacyServer"), RedirectStandardOutput = true };
        psi.Environment["PORT"] = port.ToString();
        _node = Process.Start(psi)!;
        while (_node.StandardOutput.ReadLine() is { } line && !line.StartsWith("listening")) { }
        _ = _node.StandardOutput.ReadToEndAsync();
        Url = $"http://127.0.0.1:{port}";
    }

    public void Dispose()
    {
        _node.Kill();
        _node.WaitForExit();
    }
}
