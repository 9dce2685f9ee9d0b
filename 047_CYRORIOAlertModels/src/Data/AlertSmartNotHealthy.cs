/*
 * Represents a disk-health alert whose Detail holds a minimum duration threshold and one SMARTData
 * record per drive. GetDetails turns those records into multi-line text. For each device it writes
 * the model, the ID, type and serial with labels from the statically imported helpers, then one
 * line per lettered logical drive, or a single fallback line when the device has none. The record
 * classes below are serialized with camel-case names into the alert's Data string.
 */
using CYRORIO.Alert.Models.Base;
using System;
using System.Text;
using System.Text.Json.Serialization;
using static ak.am;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertSmartNotHealthy : LiveAlertDetailBase<AlertSmartNotHealthy.DetailData>
    {
        public class DetailData
        {
            public ThresholdData DataThreshold { get; set; }
            public SMARTData[] SMARTData { get; set; }
            public class ThresholdData
            {
                public TimeSpan MinDuration { get; set; }
            }
        }
        public string GetDetails()
        {
            StringBuilder sb = new StringBuilder();
            // Detail and its SMARTData array must be non-null, or the loop throws.
            foreach(var smart in Detail.SMARTData)
            {
                // A device without a DeviceId is left out entirely, including its logical drives.
                if (!string.IsNullOrWhiteSpace(smart.DeviceId))
                {
                    sb.AppendLine(smart.Model);
                    sb.AppendLine(o() + smart.DeviceId);
                    sb.AppendLine(P() + smart.Type);
                    sb.AppendLine(p() + smart.Serial);
                    sb.AppendLine(Q());
                    // A null or empty drive list falls through to the fallback text written below.
                    if(smart.LogicalDrives != null && smart.LogicalDrives.Length > 0)
                    {
                        foreach(var ld in smart.LogicalDrives)
                        {
                            // A drive without a letter name produces no line, but the device block
                            // is still written.
                            if (!string.IsNullOrWhiteSpace(ld.LetterName))
                            {
                                sb.AppendLine(l() + ld.LetterName + M() + ld.VolumeLabel + q() + ld.FileSystem);
                            }
                        }
                    }
                    else
                    {
                        sb.AppendLine(R());
                    }
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// These classes form part of the serialized Detail, so renaming a property changes the JSON
    /// key stored in Data.
    /// </summary>
    public class SMARTData
    {
        public string DeviceId { get; set; }
        public string PnpDeviceId { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
        public string Serial { get; set; }
        public SMARTAttribute[] SMARTAttribute { get; set; }
        public SmartHealthAttribute[] SmartHealthAttributes { get; set; }
        public SmartErrorInfo SmartErrorInfo { get; set; }
        public LogicalDrive[] LogicalDrives { get; set; }
    }
    public class SMARTAttribute
    {
        public int Register { get; set; }
        public string Name { get; set; }
        public int Current { get; set; }
        public int Worst { get; set; }
        public int Threshold { get; set; }
        /// <summary>
        /// The raw attribute value is unsigned and is kept separate from the Current, Worst and
        /// Threshold values.
        /// </summary>
        public uint Data { get; set; }
        public bool IsOk { get; set; }
    }
    public class SmartHealthAttribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
    public class SmartErrorInfo
    {
        public string Message { get; set; }
    }
    public class LogicalDrive
    {
        public string LetterName { get; set; }
        public string FileSystem { get; set; }
        public long TotalSpace { get; set; }
        public long FreeSpace { get; set; }
        public long AvailableFreeSpace { get; set; }
        public string VolumeLabel { get; set; }
    }
}
