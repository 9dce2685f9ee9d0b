/*
 * Wraps a Command to expose its Id and two flags.
 */
using System;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.DataProvider
{
    public class PluginCommand: ICommand
    {
        public Command Command { get; set; }
        /// <summary>
        /// Case-insensitive, so "scheduledcall" counts too, while the permission checker compares
        /// this Id case-sensitively.
        /// </summary>
        public Boolean IsSchedule { get { return StringComparer.OrdinalIgnoreCase.Equals(Command.Id, "ScheduledCall"); } }

        public Boolean IsAsyncExecutionRequired { get { return !String.IsNullOrEmpty(Command.AsyncID); } }

        public String ID { get { return Command.Id; } }

    }
}
