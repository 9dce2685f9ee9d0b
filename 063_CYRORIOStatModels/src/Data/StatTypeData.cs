using System;

namespace CYRORIO.Stat.Models.Data
{
    public class StatTypeData
    {
        public StatTypeData(Type type, string name, bool storage, bool history)
        {
            Type = type;
            Name = name;
            Storage = storage;
            History = history;
        }

        public Type Type { get; }
        public string Name { get; }
        public bool Storage { get; }
        public bool History { get; }
    }
}
