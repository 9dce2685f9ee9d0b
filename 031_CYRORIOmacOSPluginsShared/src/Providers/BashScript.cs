using CYRORIO.Plugin.Commands;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.macOS.Plugins.Shared
{
    /// <summary>
    /// Data provider for bash scripts: the "Script" command runs the SCRIPT parameter with bash and
    /// answers with its output; stderr makes it an error. An async run ends with the output as its final result.
    /// </summary>
    public class BashScript : CYRORIO.DataProvider.DataProvider
    {
        public BashScript(CYRORIO.Root.Common common, bool localProvider) : base(common, localProvider) { }

        public override void Initialization() { }

        public override void Terminate() { }

        public override void RegisterHandlers()
        {
            RegisterHandler(ScriptLauncherCommandID.Script, (command, response) =>
            {
                var launcher = new CYRORIO.Plugins.Extensions.ScriptLauncher.ScriptLauncher(this);
                launcher.Run(command.Find("SCRIPT").Value, command);
                if (!string.IsNullOrEmpty(launcher.stdErr))
                    throw new InvalidOperationException(launcher.stdErr);
                response.SetData(launcher.stdOut);
                if (command.LaunchType == LaunchType.Async)
                    OnJobEnd(launcher.stdOut, launcher.stdOut, command);
                return response;
            });
        }
    }
}
