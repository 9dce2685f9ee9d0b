/*
 * Declares the Elasticsearch mapping, through NEST attributes, for a drive statistics document.
 * HddInfo holds one HddBasicInfo and an array of DiskLetter entries, both mapped as nested
 * objects, so each entry is indexed as its own hidden document. Text fields are keywords with a
 * lowercase normalizer, so they match exactly but ignore case.
 */
using Nest;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities
{
    [StatType("hdd", true, false)]
    public class HddInfo
    {
        /// <summary>
        /// Nested mapping means queries on these fields need a nested query on the Basic path.
        /// </summary>
        [Nested]
        [PropertyName("Basic")]
        public HddBasicInfo Basic { get; set; }

        /// <summary>
        /// Nested mapping keeps each drive's fields paired, so a query on letter and free space
        /// matches within one entry rather than across entries.
        /// </summary>
        [Nested]
        [PropertyName("DriveLetters")]
        public DiskLetter[] DriveLetters { get; set; }

        [PropertyName("Status")]
        [Keyword(Normalizer = "lowercase")]
        public string Status { get; set; }

        [PropertyName("IsStatusOk")]
        [Keyword(Normalizer = "lowercase")]
        public string IsStatusOk { get; set; }

        /// <summary>
        /// NullValue false makes a missing value index as false.
        /// </summary>
        [Boolean(Name = "HasSmartInfo", NullValue = false)]
        public bool HasSmartInfo { get; set; }
    }

    public class HddBasicInfo
    {
        [PropertyName("DeviceId")]
        [Keyword(Normalizer = "lowercase")]
        public string DeviceId { get; set; }

        [PropertyName("PnpDeviceId")]
        [Keyword(Normalizer = "lowercase")]
        public string PnpDeviceId { get; set; }

        [PropertyName("Model")]
        [Keyword(Normalizer = "lowercase")]
        public string Model { get; set; }

        [PropertyName("Type")]
        [Keyword(Normalizer = "lowercase")]
        public string Type { get; set; }                          

        [PropertyName("Serial")]
        [Keyword(Normalizer = "lowercase")]
        public string Serial { get; set; }                 
    }

    public class DiskLetter
    {
        [PropertyName("LetterName")]
        [Keyword(Normalizer = "lowercase")]
        public string LetterName { get; set; }

        [PropertyName("FileSystem")]
        [Keyword(Normalizer = "lowercase")]
        public string FileSystem { get; set; }

        /// <summary>
        /// Long mapping matches the C# long, so large drive sizes are not truncated.
        /// </summary>
        [Number(NumberType.Long, Name = "TotalSpace")]
        public long TotalSpace { get; set; }

        [Number(NumberType.Long, Name = "FreeSpace")]
        public long FreeSpace { get; set; }

        [Number(NumberType.Long, Name = "AvailableFreeSpace")]
        public long AvailableFreeSpace { get; set; }

        [PropertyName("VolumeLabel")]
        [Keyword(Normalizer = "lowercase")]
        public string VolumeLabel { get; set; }    

        /// <summary>
        /// Double mapping keeps the fractional part of the percentage.
        /// </summary>
        [Number(NumberType.Double, Name = "CurrentPercent")]
        public double CurrentPercent { get; set; }

        [PropertyName("CurrentState")]
        [Keyword(Normalizer = "lowercase")]
        public string CurrentState { get; set; }

        [PropertyName("CurrentDescription")]
        [Keyword(Normalizer = "lowercase")]
        public string CurrentDescription { get; set; }
    }    
}
