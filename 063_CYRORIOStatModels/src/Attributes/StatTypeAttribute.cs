using System;

namespace CYRORIO.Stat.Models.Attributes
{
    /// <summary>
    /// Names a statistics entity; Storage marks the types the agent buffers and uploads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StatTypeAttribute : Attribute
    {
        public StatTypeAttribute(string name, bool storage = false, bool history = false)
        {
            Name = name;
            Storage = storage;
            History = history;
        }

        public string Name { get; }
        public bool Storage { get; }
        public bool History { get; }
    }
}
