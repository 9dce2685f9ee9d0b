using CYRORIO.Plugin.Commands;
using CYRORIO.Plugins.Extensions.ServicesExp;
using CYRORIO.Root;

namespace CYRORIO.Plugins.Shared.Service
{
    /// <summary>
    /// Service provider over 017's ServicesExplorer: the service list, and the explorer's control calls by their names
    /// with the service in SERVICENAME (ConfigStartType also reads STARTTYPE, default "auto").
    /// </summary>
    public class Service : DataProvider.DataProvider
    {
        public Service(Common common, bool localProvider) : base(common, localProvider) { MakeSynchronousExceptGroup = true; }
        public override void Initialization() { }
        public override void Terminate() { }

        private ServicesExplorer _explorer;
        public ServicesExplorer ServicesExplorer => _explorer ??= new ServicesExplorer(this);

        public override void RegisterHandlers()
        {
            RegisterHandler(CommonCommandID.ScheduledCall, (command, response) => ServicesExplorer.GetInfo_());
            RegisterHandler(CommonCommandID.GetInfo, (command, response) => ServicesExplorer.GetInfo_());

            var controls = new Dictionary<string, Action<string>>
            {
                [nameof(ServicesExplorer.Start)] = ServicesExplorer.Start,
                [nameof(ServicesExplorer.Stop)] = ServicesExplorer.Stop,
                [nameof(ServicesExplorer.Restart)] = ServicesExplorer.Restart,
                [nameof(ServicesExplorer.Pause)] = ServicesExplorer.Pause,
                [nameof(ServicesExplorer.Continue)] = ServicesExplorer.Continue,
            };
            foreach (var control in controls)
                RegisterHandler(control.Key, (command, response) =>
                {
                    var name = command.Find("SERVICENAME").Value;
                    control.Value(name);
                    response.SetData($"{control.Key} call for service {name}");
                    return response;
                });
            RegisterHandler(nameof(ServicesExplorer.ConfigStartType), (command, response) =>
            {
                var name = command.Find("SERVICENAME").Value;
                var startType = command.FindWithoutException("STARTTYPE")?.Value ?? "auto";
                ServicesExplorer.ConfigStartType(name, startType);
                response.SetData($"{nameof(ServicesExplorer.ConfigStartType)} call for service {name}: {startType}");
                return response;
            });
        }
    }
}
