using System.Reflection;

namespace CYRORIO.DataProvider
{
    /// <summary>
    /// Describes command execution status. The object is serialized using JSON.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CommandExecutionStatus
    {
        /// <summary>
        /// The command object to be executed.
        /// </summary>
        public Plugin.Commands.Model.Command Command { get; set; }

        /// <summary>
        /// The collection of previous(es) command execution statuse(s).
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<string> History { get; set; }

        /// <summary>
        /// The execution status of command.
        /// </summary>
        public CommandExecutionStatusState State { get; set; }

        /// <summary>
        /// The result of the command execution.
        /// </summary>
        public object Result { get; set; }
    }
}
