using CYRORIO.macOS.Common;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.macOS.Plugins.Shared
{
    /// <summary>
    /// Data provider for launchd services: the launchctl list, and start, stop and restart of one
    /// service by its label (parameter NAME).
    /// </summary>
    public class Services : CYRORIO.DataProvider.DataProvider
    {
        public ServicesReader ServicesReader { get; set; }

        public Services(CYRORIO.Root.Common common, bool localProvider) : base(common, localProvider) { }

        public override void Initialization()
        {
            ServicesReader = new ServicesReader(this);
        }

        public override void Terminate() { }

        public override void RegisterHandlers()
        {
            RegisterHandler("ScheduledCall", (command, response) => GetInfo().ToArray());
            RegisterHandler("GetInfo", (command, response) => GetInfo().ToArray());
            RegisterHandler("Start", (command, response) => response.SetData(ServicesReader.Start(command.Find("NAME").Value)));
            RegisterHandler("Stop", (command, response) => response.SetData(ServicesReader.Stop(command.Find("NAME").Value)));
            // kickstart takes a domain target: system services are addressed as system/<label>.
            RegisterHandler("Restart", (command, response) => response.SetData(ServicesReader.Restart("system/" + command.Find("NAME").Value)));
        }

        /// <summary>
        /// A service with a PID is running; "-" means loaded but not running.
        /// </summary>
        public IEnumerable<ServiceInfo> GetInfo() =>
            ServicesReader.Read().Select(s => new ServiceInfo
            {
                Name = s.ProcessName,
                DisplayName = s.ProcessName,
                ProcessId = int.TryParse(s.PID, out var pid) ? pid : 0,
                ExitCode = int.TryParse(s.LastExitCode, out var code) ? code : 0,
                State = s.PID == "-" ? "Stopped" : "Running"
            });
    }
}
