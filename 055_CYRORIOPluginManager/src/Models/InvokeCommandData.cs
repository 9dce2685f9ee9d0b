/*
 * Describes a request to run a named plugin command with string arguments, optionally tied to a
 * task by its Guid.
 */
namespace CYRORIO.Plugin.Manager.Models
{
    public class InvokeCommandData
    {
        public InvokeCommandData(Guid? taskGuid, string commandName, string[] args)
        {
            TaskGuid = taskGuid;
            CommandName = commandName;
            Args = args;
        }

        public Guid? TaskGuid { get; private set; }

        public string CommandName { get; private set; }

        public string[] Args { get; private set; }
    }
}
