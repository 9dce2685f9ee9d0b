/*
 * Marks a method that Permissions.ReadCommands invokes when it is declared inside a class marked
 * CommandClass.
 */
using System;

namespace CYRORIO.Plugin.Commands.Model
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public string  Description { get; set; }
        public CommandAttribute()
        {
        }
        public CommandAttribute(string description)
        {
            Description = description;
        }
    }
}
