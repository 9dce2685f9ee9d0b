using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Cyrorio.Agent.Tests;

/// <summary>
/// Starts the management-server stand-in and the agent (from its own Program) as processes on a free
/// 127.0.0.1 port, each lab in its own temporary directory.
/// </summary>
public sealed class Lab : IDisposable
{
    public const string Token = "lab-token";
    private static readonly string Output = AppContext.BaseDirectory;
    private static readonly string Configuration = new DirectoryInfo(Output).Parent!.Name;
    private static readonly string Root = FindRoot();
    private static readonly HashSet<int> HandedOutPorts = new();
    private readonly StringBuilder _agentLog = new();
    private Process? _server;
    private Process? _agent;

    public Lab()
    {
        // Labs of one test process run side by side: a port already handed to one is never handed to another.
        lock (HandedOutPorts)
            do
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            } while (!HandedOutPorts.Add(Port));
        Directory.CreateDirectory(DataDirectory);
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}/") };
    }

    public int Port { get; }
    public string LabDirectory { get; } = Directory.CreateTempSubdirectory("cyrorio-lab-").FullName;
    public string DataDirectory => Path.Combine(LabDirectory, "data");
    public HttpClient Http { get; }
    public string AgentLog { get { lock (_agentLog) return _agentLog.ToString(); } }

    public async Task StartServerAsync()
    {
        _server = Start(Path.Combine(Root, "stubs/ManagementServer/bin/ManagementServer", Configuration, "net10.0/ManagementServer.dll"),
            $"--urls http://127.0.0.1:{Port} --EnrollmentToken {Token} --StateFile {Path.Combine(LabDirectory, "state.json")}", null);
        await Until(async () => { try { return (await Http.GetAsync("api/devices")).IsSuccessStatusCode; } catch (HttpRequestException) { return false; } });
    }

    public void StopServer() => Stop(ref _server);

    public void StartAgent(string token = Token, params string[] settings)
    {
        var environment = new Dictionary<string, string>
        {
            ["ServerUrl"] = $"http://127.0.0.1:{Port}/", ["AllowInsecureHttp"] = "true", ["EnrollmentToken"] = token,
            ["DataDirectory"] = DataDirectory, ["CollectionIntervalSeconds"] = "15", ["CommandPollIntervalSeconds"] = "5",
            ["InitialInventoryDelaySeconds"] = "0", ["InitialInventoryJitterSeconds"] = "0"
        };
        foreach (var setting in settings) environment[setting.Split('=')[0]] = setting.Split('=')[1];
        _agent = Start(Path.Combine(Root, "043_CYRORIO/bin/Cyrorio.Agent", Configuration, "net10.0/Cyrorio.Agent.dll"), string.Empty, environment);
    }

    public void StopAgent() => Stop(ref _agent);

    public int AgentProcessId => _agent!.Id;

    public async Task<JsonElement> GetAsync(string path) => await Http.GetFromJsonAsync<JsonElement>(path);

    public async Task<Guid> EnrolledDeviceAsync() => await Until(async () =>
        (await GetAsync("api/devices")).EnumerateArray().Select(device => device.GetProperty("id").GetGuid()).FirstOrDefault());

    public async Task<JsonElement> DeviceAsync() => await GetAsync($"api/devices/{await EnrolledDeviceAsync()}");

    /// <summary>Polls until the probe gives a non-default value (60 s at most).</summary>
    public static async Task<T> Until<T>(Func<Task<T>> probe)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(60); ; await Task.Delay(250))
        {
            var value = await probe();
            if (!EqualityComparer<T>.Default.Equals(value, default!)) return value;
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The lab did not reach the expected state.");
        }
    }

    public void Dispose()
    {
        StopAgent();
        StopServer();
        Http.Dispose();
        try { Directory.Delete(LabDirectory, true); } catch (IOException) { }
    }

    private Process Start(string dll, string arguments, Dictionary<string, string>? agentSettings)
    {
        var start = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
        {
            WorkingDirectory = LabDirectory, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
        };
        foreach (var (name, value) in agentSettings ?? []) start.Environment["CYRORIO_Agent__" + name] = value;
        var process = Process.Start(start)!;
        DataReceivedEventHandler log = (_, line) => { if (agentSettings is not null) lock (_agentLog) _agentLog.AppendLine(line.Data); };
        process.OutputDataReceived += log;
        process.ErrorDataReceived += log;
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    private static void Stop(ref Process? process)
    {
        if (process is null) return;
        process.Kill(true);
        process.WaitForExit();
        process.Dispose();
        process = null;
    }

    private static string FindRoot()
    {
        var directory = new DirectoryInfo(Output);
        while (!File.Exists(Path.Combine(directory.FullName, "Cyrorio.sln"))) directory = directory.Parent!;
        return directory.FullName;
    }
}
