/*
 * Turns the process argument array into a command and its private data. The first argument is the
 * command text and the second is JSON private data.
 */
using CYRORIO.Plugin.Commands;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.DataProvider;

public class Parameters
{
    private Parameters()
    {
    }

    public Command Command { get; private set; }

    public PrivateData PrivateData { get; private set; }

    public static Parameters Parse(string[] parameters)
    {
        string commandStr = null;
        string privateDataStr = null;
        if (parameters != null)
        {
            if (parameters.Length > 0) commandStr = parameters[0];

            if (parameters.Length > 1) privateDataStr = parameters[1];
        }

        // With a null or empty array, the run is treated as a scheduled call with no private data.
        if (commandStr != null)
            return new Parameters
            {
                Command = Command.Extract(commandStr),
                PrivateData = JsonUtil.DeserializeObject<PrivateData>(privateDataStr)
            };

        return new Parameters
        {
            Command = CommonCommand.ScheduledCall(),
            PrivateData = null
        };
    }
}
