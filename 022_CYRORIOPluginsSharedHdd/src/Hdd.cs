/*
 * Reads disk drive information from Windows Management Instrumentation and serves it through a
 * data provider that answers scheduled and on-demand requests. Each request builds a fresh
 * HddDataReadHelper. The helper lists Win32_DiskDrive objects and records each drive's identity,
 * status and SMART capability, and can also follow the drive-to-partition-to-logical-disk
 * associations to collect volumes. Each volume gets a fill percentage and an OK, Warning or Alarm
 * state from the low-disk-space alert settings, and USB drives can be left out through a second
 * drive query. SMART data comes from the ROOT\WMI failure-prediction classes: raw vendor byte
 * blocks are split into fixed-size attribute and threshold records, joined by register number, and
 * kept only if the register has a known name.
 */
using CYRORIO.DataProvider;
using CYRORIO.Root;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugins.CommonDefines;
using System.Diagnostics.Contracts;

namespace CYRORIO.Plugins.Shared.Hdd
{
    public class Hdd : DataProvider.DataProvider
    {
        /// <summary>
        /// The flag is set in the constructor so it is in place before any handler is registered or
        /// called.
        /// </summary>
        public Hdd(Common common, bool localProvider) : base(common, localProvider) { MakeSynchronousExceptGroup = true;
        }

        public override void Initialization()
        {
        }

        public override void Terminate()
        {
        }

        /// <summary>
        /// Both commands do the same work. Settings are updated from the command before the read
        /// because GetHddInfo checks volume alerts against SettingsAlerts in the same call.
        /// </summary>
        public override void RegisterHandlers()
        {
            RegisterHandler("ScheduledCall", (command, response) =>
            {
                SettingsManager.UpdateSettingsIfNeeds(this, command);
                return new HddDataReadHelper(this).GetHddInfo();
            });
            RegisterHandler("GetInfo", (command, response) =>
            {
                SettingsManager.UpdateSettingsIfNeeds(this, command);
                return new HddDataReadHelper(this).GetHddInfo();
            });
        }
    }

    /// <summary>
    /// Built from the caller's Common, so the settings and the Error logging used below come from
    /// the provider; the helper holds no instance fields of its own.
    /// </summary>
    public class HddDataReadHelper: Common
    {
        public HddDataReadHelper(Common common)
            : base(common)
        {
        }

        /// <summary>
        /// Model, interface type and serial are trimmed of surrounding whitespace. The two IDs are
        /// left as they are because DeviceId is compared for equality in FilterRemovableDisk and
        /// both IDs are placed into later WMI queries.
        /// </summary>
        private HddBasicInfo InitBasicHddInfo(ManagementBaseObject device)
        {
            return new HddBasicInfo
            {
                DeviceId = WMIHelper.WmiHelper.GetPropertyStr(device, "DeviceID"),
                PnpDeviceId = WMIHelper.WmiHelper.GetPropertyStr(device, "PNPDeviceID"),
                Model = WMIHelper.WmiHelper.GetPropertyStr(device, "Model").Trim(),
                Type = WMIHelper.WmiHelper.GetPropertyStr(device, "InterfaceType").Trim(),
                Serial = WMIHelper.WmiHelper.GetPropertyStr(device, "SerialNumber").Trim(),
            };
        }

        /// <summary>
        /// A missing Status property becomes an empty string, which is not in the status mapping
        /// and so reports as OK. Letter lookup can be turned off so that callers needing only
        /// identity, such as FilterRemovableDisk, skip the association queries.
        /// </summary>
        public HddInfo GetHddInfo(ManagementBaseObject device, bool requestLetters = true)
        {
            var hddInfo = new HddInfo
            {
                Basic = InitBasicHddInfo(device),
                Status = device["Status"] as string ?? string.Empty,
                HasSmartInfo = IsDeviceHasCapability(device, DiskDrive_Capabilities.SMART_Notification),
                IsStatusOk = ConvertToUserPerspective(device["Status"] as string ?? string.Empty),
            };

            // Errors while walking partitions and volumes are logged and swallowed, leaving
            // DriveLetters at its default, so the basic info already gathered is still returned.
            try
            {
                if (requestLetters)
                {
                    hddInfo.DriveLetters = GetHddLetters(hddInfo.Basic.DeviceId).ToArray();
                }
            }
            catch(Exception ex)
            {
                Error(ex);
            }

            return hddInfo;
        }

        public HddSmartInfo GetHddSmartInfo(ManagementBaseObject device)
        {
            var result = new HddSmartInfo
            {
                Basic = InitBasicHddInfo(device),
            };

            // IsOk falls back to true when no failure-prediction record matches or the query is
            // not supported, since both cases yield null.
            result.IsOk = GetHddOverallSmartStatus(result.Basic.PnpDeviceId) ?? true;

            // Registers are read only when the drive advertises SMART notification. When it does
            // not, or when the driver reports the query as not supported, an empty array is used
            // instead of null; other ManagementExceptions propagate.
            if (IsDeviceHasCapability(device, DiskDrive_Capabilities.SMART_Notification))
            {
                try
                {
                    result.SmartAttributes = GetHddSmartRegisters(result.Basic.PnpDeviceId).ToArray();
                }
                catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.NotSupported)
                {
                    result.SmartAttributes = new SmartAttribute[] { };
                }
            }
            else
            {
                result.SmartAttributes = new SmartAttribute[] { };
            }

            return result;

        }

        /// <summary>
        /// Returns true when the drive should take part in low-disk-space alerts. It returns false
        /// only when removable disks are excluded and the ID matches a USB drive; an empty ID or
        /// missing LowDiskSpace settings keep the drive included. The USB query asks for no
        /// letters, which prevents recursion back into GetHddLetters and FillAlerts.
        /// </summary>
        public bool FilterRemovableDisk(string deviceid)
        {
            bool result = true;
            if (string.IsNullOrEmpty(deviceid))
            {
                return result;
            }
            if (SettingsAlerts.Settings.LowDiskSpace == null)
            {
                return result;
            }
            if (SettingsAlerts.Settings.LowDiskSpace.ExcludeRemovableDisks)
            {
                foreach (var driveInfo in GetHddRemovableInfo(requestLetters: false))
                {
                    if (driveInfo.Basic.DeviceId == deviceid)
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sets each volume's used percentage and state in place. Example: TotalSpace 500 and
        /// AvailableFreeSpace 125 give 100*375/500 = 75.00. Each non-null letter starts as OK. Its
        /// state can only be raised if it passes the label, name, removable and boot-volume
        /// filters.
        /// </summary>
        public void FillAlerts(string deviceId, IEnumerable<DiskLetter> letters)
        {
            try
            {
                if (letters == null)
                {
                    return;
                }
                if (SettingsAlerts.Settings.LowDiskSpace == null)
                {
                    return;
                }

                foreach (var letter in letters)
                {
                    if (letter != null)
                    {
                        letter.CurrentPercent = Math.Round(100d * (letter.TotalSpace - letter.AvailableFreeSpace) / letter.TotalSpace, 2);
                        letter.CurrentState = SummaryState.OK;
                        letter.CurrentDescription = "Ok";
                        // The volume label and the letter name are both run through the same label
                        // filter.
                        if (SettingsAlerts.FilterVolumeLabel(letter.VolumeLabel) &&
                            SettingsAlerts.FilterVolumeLabel(letter.LetterName) &&
                            FilterRemovableDisk(deviceId) &&
                            SettingsAlerts.FilterBootVolume(letter.LetterName))
                        {
                            try
                            {
                                // Alarm is checked before Warning, so a value above both limits
                                // reports Alarm. With AlertPercent 90 and WarningPercent 80, a
                                // value of 85 gives Warning and 95 gives Alarm. Exactly 90 stays
                                // Warning because the comparisons are strict.
                                if (letter.CurrentPercent > SettingsAlerts.Settings.LowDiskSpace.AlertPercent)
                                {
                                    letter.CurrentState = SummaryState.Alarm;
                                    letter.CurrentDescription = "Alarm";
                                }
                                else if (letter.CurrentPercent > SettingsAlerts.Settings.LowDiskSpace.WarningPercent)
                                {
                                    letter.CurrentState = SummaryState.Warning;
                                    letter.CurrentDescription = "Warning";
                                }
                            }
                            catch (Exception ex)
                            {
                                Error(ex);
                            }                        
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        /// <summary>
        /// Follows two WMI association hops, from the drive to its partitions and then from each
        /// partition to its logical disks. The result is flattened into one volume list sorted by
        /// name. Braces are doubled because the query strings are interpolated.
        /// </summary>
        public List<DiskLetter> GetHddLetters(string deviceId)
        {
            var request = $@"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{deviceId}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
            var letters = WMIHelper.WmiHelper.QueryWMI(request)
                .SelectMany(partition =>
                {
                    return WMIHelper.WmiHelper.QueryWMI($@"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} WHERE AssocClass = Win32_LogicalDiskToPartition");
                })
                .Select(volume =>
                {
                    var letter = new DiskLetter
                    {
                        LetterName = WMIHelper.WmiHelper.GetPropertyStr(volume, "Name"),
                        FileSystem = WMIHelper.WmiHelper.GetPropertyStr(volume, "FileSystem"),
                        TotalSpace = WMIHelper.WmiHelper.GetPropertyInt64(volume, "Size"),
                        FreeSpace = WMIHelper.WmiHelper.GetPropertyInt64(volume, "FreeSpace"),
                        AvailableFreeSpace = WMIHelper.WmiHelper.GetPropertyInt64(volume, "FreeSpace"),
                        VolumeLabel = WMIHelper.WmiHelper.GetPropertyStr(volume, "VolumeName"),
                    };

                    return letter;
                }).OrderBy(x => x.LetterName)
                .ToList();

            // Alerts are evaluated before returning, so every caller receives letters with their
            // state already set.
            FillAlerts(deviceId, letters);

            return letters;
        }

        /// <summary>
        /// Codes found in the Win32_DiskDrive Capabilities array. Only SMART_Notification is
        /// checked, through IsDeviceHasCapability.
        /// </summary>
        private enum DiskDrive_Capabilities : UInt16 
        {
            Unknown = 0,
            Other = 1,
            Sequential_Access = 2,
            Random_Access = 3,
            Supports_Writing = 4,
            Encryption = 5,
            Compression = 6,
            Supports_Removeable_Media = 7,
            Manual_Cleaning = 8,
            Automatic_Cleaning = 9,
            SMART_Notification = 10,
            Supports_Dual_Sided_Media = 11,
            Predismount_Eject_Not_Required = 12
        }

        /// <summary>
        /// Returns true when the driver predicts no failure, because the PredictFailure flag is
        /// inverted. It returns null when no record matches or the query is not supported.
        /// Backslashes in the PnP ID are doubled because WQL string literals use backslash as an
        /// escape, and the % on both sides matches any InstanceName containing the ID.
        /// SingleOrDefault throws if more than one instance matches.
        /// </summary>
        private bool? GetHddOverallSmartStatus(string pnpDeviceId)
        {
            try
            {
                var scope = new ManagementScope(@"\\.\ROOT\WMI");
                var query = new ObjectQuery($@"SELECT * FROM MSStorageDriver_FailurePredictStatus Where InstanceName like ""%{pnpDeviceId.Replace(@"\", @"\\")}%""");
                return WMIHelper.WmiHelper.QueryWMI(scope, query, wmiObj => (bool?)!Convert.ToBoolean(wmiObj["PredictFailure"]))
                    .SingleOrDefault();
            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.NotSupported)
            {
                // Query not supported.
                return default;
            }
        }

        /// <summary>
        /// Caps a raw SMART value at 2,000,000,000, which is below int.MaxValue (2,147,483,647).
        /// For example, 3,000,000,000 becomes 2,000,000,000, while 1,500 passes unchanged.
        /// </summary>
        private uint PrepareForInt(uint value)
        {
            const UInt32 integerTreshold = 2000000000;
            if (value > integerTreshold)
            {
                value = integerTreshold;
            }
            return value;
        }

        /// <summary>
        /// Names for SMART attribute IDs. GetHddSmartRegisters inner-joins against this table, so
        /// any register not listed here is dropped from the result. Some names appear under more
        /// than one ID.
        /// </summary>
        static IReadOnlyDictionary<Byte, string> wellKnownSMARTAttributes = new Dictionary<Byte, string>
        {
            { 0x01, "Raw read error rate" },
            { 0x02, "Throughput performance" },
            { 0x03, "Spinup time" },
            { 0x04, "Start/Stop count" },
            { 0x05, "Reallocated sector count" },
            { 0x06, "Read channel margin" },
            { 0x07, "Seek error rate" },
            { 0x08, "Seek timer performance" },
            { 0x09, "Power-on hours count" },
            { 0x0A, "Spinup retry count" },
            { 0x0B, "Calibration retry count" },
            { 0x0C, "Power cycle count" },
            { 0x0D, "Soft read error rate" },
            { 0xAA, "Available reserved space" },
            { 0xAB, "Program fail count" },
            { 0xAC, "Erase fail block count" },
            { 0xAD, "Wear level count" },
            { 0xAE, "Unexpected power loss count" },
            { 0xB7, "SATA downshift count" },
            { 0xB8, "End-to-End error" },
            { 0xBB, "Uncorrectable error count" },
            { 0xBE, "Airflow Temperature" },
            { 0xBF, "G-sense error rate" },
            { 0xC0, "Unsafe shutdown count" },
            { 0xC1, "Load/Unload cycle count" },
            { 0xC2, "Temperature" },
            { 0xC3, "Hardware ECC recovered" },
            { 0xC4, "Reallocation count" },
            { 0xC5, "Current pending sector count" },
            { 0xC6, "Offline scan uncorrectable count" },
            { 0xC7, "Interface CRC error rate" },
            { 0xC8, "Write error rate" },
            { 0xC9, "Soft read error rate" },
            { 0xCA, "Data Address Mark errors" },
            { 0xCB, "Run out cancel" },
            { 0xCC, "Soft ECC correction" },
            { 0xCD, "Thermal asperity rate (TAR)" },
            { 0xCE, "Flying height" },
            { 0xCF, "Spin high current" },
            { 0xD0, "Spin buzz" },
            { 0xD1, "Offline seek performance" },
            { 0xDC, "Disk shift" },
            { 0xDD, "G-sense error rate" },
            { 0xDE, "Loaded hours" },
            { 0xDF, "Load/unload retry count" },
            { 0xE0, "Load friction" },
            { 0xE1, "Host writes" },
            { 0xE2, "Timer workload media wear" },
            { 0xE3, "Timer workload read/write ratio" },
            { 0xE4, "Timer workload timer" },
            { 0xE6, "GMR head amplitude" },
            { 0xE7, "Temperature" },
            { 0xE8, "Available reserved space" },
            { 0xE9, "Media wearout indicator" },
            { 0xF0, "Head flying hours" },
            { 0xF1, "Life time writes" },
            { 0xF2, "Life time reads" },
            { 0xF9, "Life time writes (NAND)" },
            { 0xFA, "Read error retry rate" }
        };

        enum OkWarningError
        {
            Ok,
            Warning,
            Error
        }
        /// <summary>
        /// Status strings are matched without regard to case. Any string not listed, including an
        /// empty one, defaults to Ok in ConvertToUserPerspective.
        /// </summary>
        static IReadOnlyDictionary<string, OkWarningError> Win32_DiskDriveStatusMapping = new Dictionary<string, OkWarningError>(StringComparer.OrdinalIgnoreCase)
        {
            // OK;Error;Degraded;Unknown;Pred Fail;Starting;Stopping;Service;Stressed;NonRecover;No Contact;Lost Comm
            // 0  Ok
            // 1  Warning
            // 2  Error

            { "OK", OkWarningError.Ok },
            { "Error", OkWarningError.Error },
            { "Degraded", OkWarningError.Error },
            { "Unknown", OkWarningError.Ok },
            { "Pred Fail", OkWarningError.Warning },
            { "Starting", OkWarningError.Ok },
            { "Stopping", OkWarningError.Ok },
            { "Service", OkWarningError.Ok },
            { "Stressed", OkWarningError.Warning },
            { "NonRecover", OkWarningError.Warning },
            { "No Contact", OkWarningError.Warning },
            { "Lost Comm", OkWarningError.Warning }
        };

        /// <summary>
        /// Each VendorSpecific buffer has a 2-byte header followed by 12-byte records. A 362-byte
        /// buffer yields (362-2)/12 = 30 records, and any tail shorter than a record is ignored.
        /// Attributes keep only IDs 1 to 253 with a non-zero current value; thresholds keep only
        /// IDs 1 to 253.
        /// </summary>
        private List<SmartAttribute> GetHddSmartRegisters(string pnpDeviceId)
        {
            const int payload_offset = 2;
            const int element_length = 12;

            var dataset = WMIHelper.WmiHelper.QueryWMI<Byte[]>(new ManagementScope(@"\\.\ROOT\WMI"),
                new ObjectQuery($@"SELECT * FROM MSStorageDriver_FailurePredictData Where InstanceName like ""%{pnpDeviceId.Replace(@"\", @"\\")}%"""),
                wmiObj => wmiObj["VendorSpecific"] as Byte[])
                .Where(buff => buff != null ? buff.Length > payload_offset : false)
                .SelectMany(buff => Enumerable.Range(0, (buff.Length - payload_offset) / element_length)
                .Select(index => DecodeAttribute(new ReadOnlySpan<Byte>(buff, payload_offset + index * element_length, element_length)))
                .Where(attr => attr.register > 0 && attr.register < 254)
                .Where(attr => attr.value > 0))
                .ToList();

            var thresholds = WMIHelper.WmiHelper.QueryWMI<Byte[]>(new ManagementScope(@"\\.\ROOT\WMI"),
                new ObjectQuery($@"SELECT * FROM MSStorageDriver_FailurePredictThresholds Where InstanceName like ""%{pnpDeviceId.Replace(@"\", @"\\")}%"""),
                wmiObj => wmiObj["VendorSpecific"] as Byte[])
                .Where(buff => buff != null ? buff.Length > payload_offset : false)
                .SelectMany(buff => Enumerable.Range(0, (buff.Length - payload_offset) / element_length)
                .Select(index => DecodeThreshold(new ReadOnlySpan<Byte>(buff, payload_offset + index * element_length, element_length)))
                .Where(attr => attr.register > 0 && attr.register < 254))
                .ToList();

            // This is a left outer join. Each attribute is paired with every threshold that has
            // the same register, or with a single null threshold when none exists, so attributes
            // without a threshold are kept.
            var attributes = dataset
                .GroupJoin(thresholds, attr => attr.register, thd => thd.register, (attr, thds) => new { attr, thresholds = thds.Select(thd => (byte?)thd.value).DefaultIfEmpty() })
                .SelectMany(x => x.thresholds.Select(thd => new { x.attr, thd }))
                .ToList();

            // Data takes the first four of the seven payload bytes as a UInt32 in machine byte
            // order and then caps it. A missing threshold is reported as 0.
            var result = wellKnownSMARTAttributes
                .Join(attributes, attr => attr.Key, query => query.attr.register, (k, x) => new SmartAttribute
                {
                    Register = x.attr.register,
                    Name = k.Value,
                    Current = x.attr.value,
                    Worst = x.attr.worst,
                    Data = PrepareForInt(BitConverter.ToUInt32(x.attr.payload)),
                    IsOk = IsSmartStatusOK(x.attr.flags, x.attr.value, x.thd),
                    Threshold = x.thd.GetValueOrDefault()
                });

            return result.ToList();
        }

        /// <summary>
        /// An attribute counts as failing only when a non-zero threshold exists, the prefailure bit
        /// is set, and the current value is at or below the threshold. Example: flags 0x0003 with
        /// threshold 36 is OK for a value of 100 and failing for a value of 30.
        /// </summary>
        private bool IsSmartStatusOK(UInt16 flags, byte value, byte? threshold)
        {
            // Since: https://msdn.microsoft.com/en-Us/library/windows/desktop/dd905567(v=vs.85).aspx
            // Fields:
            //      1       WMI_VENDOR_SMART_ATTRIBUTES_PREFAILURE  0x0001 Prefailure is set
            //      2       WMI_VENDOR_SMART_ATTRIBUTES_ONLINE      0x0002 OnLine is set
            // Example: flags = 0x0039
            //                      0x0001
            //                      0x0008 Speed of recovery reading discovered superior block
            //                      0x0010 Data Updated
            //                      0x0020 Error Rate
            if (threshold.GetValueOrDefault() == 0)
                return true;
            if ((flags & 0x0001) != 0x0001)
                return true;
            return value > threshold;
        }

        /// <summary>
        /// Record layout: byte 0 is the register, bytes 1-2 are the flags read in machine byte
        /// order, byte 3 is the current value and byte 4 the worst. Bytes 5-11 hold the raw
        /// payload, which is copied to an array so it outlives the span.
        /// </summary>
        private (byte register, UInt16 flags, byte value, byte worst, Byte[] payload) DecodeAttribute(ReadOnlySpan<Byte> buffer)
        {
            return (buffer[0], MemoryMarshal.Read<UInt16>(buffer.Slice(1, 2)), buffer[3], buffer[4], buffer.Slice(5, 7).ToArray());
        }
        /// <summary>
        /// Threshold records use only byte 0 (register) and byte 1 (threshold value) of their 12
        /// bytes.
        /// </summary>
        private (byte register, Byte value) DecodeThreshold(ReadOnlySpan<Byte> buffer)
        {
            return (buffer[0], buffer[1]);
        }

        public List<HddInfo> GetHddInfo(bool requestLetters = true)
        {
            return WMIHelper.WmiHelper.QueryWMI("SELECT * FROM Win32_DiskDrive")
                .Select(diskDrive => GetHddInfo(diskDrive, requestLetters))
                .ToList();
        }
        
        /// <summary>
        /// Only drives whose InterfaceType is USB are returned, and FilterRemovableDisk treats
        /// exactly these as removable.
        /// </summary>
        public List<HddInfo> GetHddRemovableInfo(bool requestLetters = true)
        {
            const string queryToOSInstance = "SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'";
            return WMIHelper.WmiHelper.QueryWMI(queryToOSInstance)
                .Select(diskDrive => GetHddInfo(diskDrive, requestLetters))
                .ToList();
        }

        public List<HddSmartInfo> GetHddSmartInfo()
        {
            return WMIHelper.WmiHelper.QueryWMI("SELECT * FROM Win32_DiskDrive")
                .Select(diskDrive => GetHddSmartInfo(diskDrive))
                .ToList();
        }

        /// <summary>
        /// A drive with no Capabilities array gives an empty span, so the check returns false
        /// instead of throwing.
        /// </summary>
        private bool IsDeviceHasCapability(ManagementBaseObject device, DiskDrive_Capabilities capability)
        {
            return (new ReadOnlySpan<UInt16>(device["Capabilities"] as UInt16[])).Contains((UInt16)capability);
        }


        /// <summary>
        /// Warning and Error both appear to the user as Alarm, and Ok appears as OK.
        /// </summary>
        private string ConvertToUserPerspective(string Win32_DiskDriveStatus)
        {
            string iStatData;
            switch (Win32_DiskDriveStatusMapping.GetValueOrDefault(Win32_DiskDriveStatus, OkWarningError.Ok))
            {
                case OkWarningError.Ok:
                    iStatData = "OK";
                    break;
                case OkWarningError.Warning:
                    iStatData = "Alarm";
                    break;
                case OkWarningError.Error:
                    iStatData = "Alarm";
                    break;
                default:
                    iStatData = "Unknown";
                    break;
            }
            return iStatData;
        }
    }
}
