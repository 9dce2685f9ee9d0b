/*
 * A named string argument of a Command; both parts default to empty, and Command.Find compares
 * names trimmed and case-insensitively.
 */
using System;

namespace CYRORIO.Plugin.Commands.Model
{
    [Serializable]
    public class Parameter
    {
        public string Name { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        static public Parameter Create(string name, string value) => new Parameter() { Name = name, Value = value };
    }
}
