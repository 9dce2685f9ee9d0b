/*
 * Describes storage volumes by running system_profiler for the storage data type in XML and
 * copying recognized plist keys into an HddDescriptor. Every property holds the raw text of its
 * key's value, so sizes, flags and status are strings that callers must convert themselves, for
 * example with To.
 */
namespace CYRORIO.macOS.Common
{
    /// <summary>
    /// Some property names differ from the plist keys that fill them: Free holds
    /// free_space_in_bytes, Capacity holds size_in_bytes, Internal holds is_internal_disk and
    /// BSDName holds bsd_name.
    /// </summary>
    public class HddDescriptor
    {
        public string Name { get; set; } = string.Empty;
        public string Free { get; set; } = string.Empty;
        public string Capacity { get; set; } = string.Empty;
        public string MountPoint { get; set; } = string.Empty;
        public string FileSystem { get; set; } = string.Empty;
        public string Writable { get; set; } = string.Empty;
        public string IgnoreOwnership { get; set; } = string.Empty;
        public string BSDName { get; set; } = string.Empty;
        public string VolumeUUID { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public string MediaName { get; set; } = string.Empty;
        public string MediumType { get; set; } = string.Empty;
        public string Protocol { get; set; } = string.Empty;
        public string Internal { get; set; } = string.Empty;
        public string PartitionMapType { get; set; } = string.Empty;
        public string SMARTStatus { get; set; } = string.Empty;
    }
    public class HddsReader : Reader<HddDescriptor>
    {
        public HddsReader(CYRORIO.Root.Common root) : base(root, "HddsReader")
        {
            Init("system_profiler", "-xml SPStorageDataType", () =>
            {
                // Each mapping only assigns text, so a key absent from the output leaves its
                // property as the empty-string default rather than null.
                Begin()
                    .Add("_name", x => { CurrentTResult.Name = x; })
                    .Add("bsd_name", x => { CurrentTResult.BSDName = x; })
                    .Add("file_system", x => { CurrentTResult.FileSystem = x; })
                    .Add("free_space_in_bytes", x => { CurrentTResult.Free = x; })
                    .Add("mount_point", x => { CurrentTResult.MountPoint = x; })
                    .Add("device_name", x => { CurrentTResult.DeviceName = x; })
                    .Add("is_internal_disk", x => { CurrentTResult.Internal = x; })
                    .Add("media_name", x => { CurrentTResult.MediaName = x; })
                    .Add("medium_type", x => { CurrentTResult.MediumType = x; })
                    .Add("partition_map_type", x => { CurrentTResult.PartitionMapType = x; })
                    .Add("protocol", x => { CurrentTResult.Protocol = x; })
                    .Add("smart_status", x => { CurrentTResult.SMARTStatus = x; })
                    .Add("size_in_bytes", x => { CurrentTResult.Capacity = x; })
                    .Add("volume_uuid", x => { CurrentTResult.VolumeUUID = x; })
                    .Add("writable", x => { CurrentTResult.Writable = x; });
            }, true);
        }
    }
}
