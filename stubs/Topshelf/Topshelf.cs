// Stand-in for the Topshelf package (not runnable on .NET 10): the types the legacy agent's start uses.
// HostFactory.Run reads the verb from the command line: run (default) runs the service in the console until
// Ctrl+C / SIGTERM or HostControl.Stop, or, started by the Windows service manager (not interactive), hands the
// service to it; install, uninstall, start, stop drive the Windows service manager (sc.exe).
using System.Diagnostics;
using System.ServiceProcess;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1,
        ServiceControlRequestFailed = 2,
        NotRunningOnWindows = 11,
    }

    public interface HostControl
    {
        void RequestAdditionalTime(TimeSpan timeRemaining);
        void Stop();
        void Stop(TopshelfExitCode exitCode);
    }

    public interface ServiceControl
    {
        bool Start(HostControl hostControl);
        bool Stop(HostControl hostControl);
    }

    public class HostSettings
    {
        public string ServiceName { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Description { get; internal set; }
    }

    public class HostConfigurator
    {
        internal HostSettings Settings { get; } = new();
        internal Func<HostSettings, ServiceControl> Factory { get; private set; }
        internal bool AutoStart { get; private set; }

        public void Service(Func<HostSettings, ServiceControl> factory) => Factory = factory;
        public void SetServiceName(string name) => Settings.ServiceName = name;
        public void SetDisplayName(string name) => Settings.DisplayName = name;
        public void SetDescription(string description) => Settings.Description = description;
        public void StartAutomatically() => AutoStart = true;
    }

    public static class HostFactory
    {
        private sealed class ConsoleHost : HostControl
        {
            public readonly ManualResetEventSlim Stopped = new();
            public TopshelfExitCode ExitCode = TopshelfExitCode.Ok;
            public void RequestAdditionalTime(TimeSpan timeRemaining) { }
            public void Stop() => Stopped.Set();
            public void Stop(TopshelfExitCode exitCode)
            {
                ExitCode = exitCode;
                Stopped.Set();
            }
        }

        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            var settings = configurator.Settings;
            var verb = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault(a => !a.StartsWith('-')) ?? "run";
            if (verb == "run")
            {
                if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
                {
                    var windowsService = new WindowsService(configurator.Factory(settings)) { ServiceName = settings.ServiceName };
                    ServiceBase.Run(windowsService);
                    return windowsService.ExitCode == 0 ? TopshelfExitCode.Ok : TopshelfExitCode.AbnormalExit;
                }
                return RunConsole(configurator.Factory(settings));
            }
            if (!OperatingSystem.IsWindows())
            {
                Console.Error.WriteLine($"'{verb}' controls a Windows service; on this system run the program (verb run) under the system's service manager.");
                return TopshelfExitCode.NotRunningOnWindows;
            }
            // Started as "dotnet CYRORIO.Agent.dll", the service runs dotnet with the program's assembly.
            var binPath = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet"
                ? $"\\\"{Environment.ProcessPath}\\\" \\\"{System.Reflection.Assembly.GetEntryAssembly()!.Location}\\\""
                : $"\\\"{Environment.ProcessPath}\\\"";
            var arguments = verb switch
            {
                "install" => $"create \"{settings.ServiceName}\" binPath= \"{binPath}\" start= {(configurator.AutoStart ? "auto" : "demand")} DisplayName= \"{settings.DisplayName}\"",
                "uninstall" => $"delete \"{settings.ServiceName}\"",
                "start" or "stop" => $"{verb} \"{settings.ServiceName}\"",
                _ => null,
            };
            if (arguments == null)
            {
                Console.Error.WriteLine($"Unknown verb '{verb}': run, install, uninstall, start, stop");
                return TopshelfExitCode.AbnormalExit;
            }
            using var sc = Process.Start(new ProcessStartInfo("sc.exe", arguments) { UseShellExecute = false });
            sc.WaitForExit();
            return sc.ExitCode == 0 ? TopshelfExitCode.Ok : TopshelfExitCode.ServiceControlRequestFailed;
        }

        /// <summary>The service as the Windows service manager runs it: its start and stop requests go to the service.</summary>
        private sealed class WindowsService(ServiceControl service) : ServiceBase, HostControl
        {
            protected override void OnStart(string[] args)
            {
                if (!service.Start(this))
                {
                    ExitCode = (int)TopshelfExitCode.AbnormalExit;
                    throw new InvalidOperationException($"{ServiceName} did not start");
                }
            }

            protected override void OnStop() => service.Stop(this);

            // RequestAdditionalTime(TimeSpan) and Stop() are ServiceBase's own.
            public void Stop(TopshelfExitCode exitCode)
            {
                ExitCode = (int)exitCode;
                base.Stop();
            }
        }

        private static TopshelfExitCode RunConsole(ServiceControl service)
        {
            var host = new ConsoleHost();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                host.Stop();
            };
            using var terminate = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGTERM, c =>
            {
                c.Cancel = true;
                host.Stop();
            });
            if (!service.Start(host))
            {
                return TopshelfExitCode.AbnormalExit;
            }
            host.Stopped.Wait();
            service.Stop(host);
            return host.ExitCode;
        }
    }
}
