/*
 * Reads the hardware overview by running system_profiler for the hardware data type in XML and
 * copying recognized plist keys, as text, into a HardwareDescriptor whose property names mirror
 * those keys. CPURAMTotalReader takes physical_memory from the first result to work out total RAM,
 * so the text format of that key matters to it.
 */
namespace CYRORIO.macOS.Common
{
    /// <summary>
    /// Properties use the plist keys' lower-case snake_case names one-to-one, and all default to
    /// empty strings, not null.
    /// </summary>
    public class HardwareDescriptor
    {
        public string activation_lock_status { get; set; } = string.Empty;
        public string boot_rom_version { get; set; } = string.Empty;
        public string chip_type { get; set; } = string.Empty;
        public string current_processor_speed { get; set; } = string.Empty;
        public string machine_model { get; set; } = string.Empty;
        public string machine_name { get; set; } = string.Empty;
        public string number_processors { get; set; } = string.Empty;
        public string os_loader_version { get; set; } = string.Empty;
        public string physical_memory { get; set; } = string.Empty;
        public string platform_UUID { get; set; } = string.Empty;
        public string provisioning_UDID { get; set; } = string.Empty;
        public string serial_number { get; set; } = string.Empty;
    }
    public class HardwareReader : Reader<HardwareDescriptor>
    {
        public HardwareReader(CYRORIO.Root.Common parent) : base(parent, "HardwareReader")
        {
            Init("system_profiler", "-xml SPHardwareDataType", () =>
            {
                // Both chip_type and cpu_type feed the chip_type property. Output carrying either
                // key fills it, and if both appear, whichever is applied last wins.
                Begin()
                    .Add("activation_lock_status", x => { CurrentTResult.activation_lock_status = x; })
                    .Add("boot_rom_version", x => { CurrentTResult.boot_rom_version = x; })
                    .Add("chip_type", x => { CurrentTResult.chip_type = x; })
                    .Add("cpu_type", x => { CurrentTResult.chip_type = x; })
                    .Add("current_processor_speed", x => { CurrentTResult.current_processor_speed = x; })
                    .Add("machine_model", x => { CurrentTResult.machine_model = x; })
                    .Add("machine_name", x => { CurrentTResult.machine_name = x; })
                    .Add("number_processors", x => { CurrentTResult.number_processors = x; })
                    .Add("os_loader_version", x => { CurrentTResult.os_loader_version = x; })
                    .Add("physical_memory", x => { CurrentTResult.physical_memory = x; })
                    .Add("platform_UUID", x => { CurrentTResult.platform_UUID = x; })
                    .Add("provisioning_UDID", x => { CurrentTResult.provisioning_UDID = x; })
                    .Add("serial_number", x => { CurrentTResult.serial_number = x; });
            }, true);
        }
    }
}
