using System;
using MessagePack;

namespace CYRORIO.Stat.Models.Data
{
    /// <summary>
    /// Who sent a statistics record, and when.
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    public class HeaderData
    {
        [Key("HID")]
        public string HID { get; set; }

        [Key("ComputerName")]
        public string ComputerName { get; set; }

        /// <summary>
        /// Guid in "D" form, upper case.
        /// </summary>
        [Key("OwnerId")]
        public string OwnerId { get; set; }

        [Key("Version")]
        public string Version { get; set; }

        [Key("Plugin")]
        public PluginData Plugin { get; set; }

        [Key("UtcTime")]
        public DateTime UtcTime { get; set; }

        [Key("LocalUtcTime")]
        public DateTime LocalUtcTime { get; set; }

        [Key("UtcOffsetInMinutes")]
        public int UtcOffsetInMinutes { get; set; }
    }

    [Serializable]
    [MessagePackObject(false)]
    public class PluginData
    {
        [Key("Name")]
        public string Name { get; set; }

        [Key("Version")]
        public string Version { get; set; }
    }

    public class DataObject<T>
    {
        public Guid Id { get; set; }
        public DateTime Time { get; set; }
        public Guid? StorageGuid { get; set; }
        public HeaderData Header { get; set; }
        public T Data { get; set; }
    }
}
