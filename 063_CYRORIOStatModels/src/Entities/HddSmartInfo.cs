/*
 * Models a SMART health report for one disk. It reuses HddBasicInfo for identity and holds nested
 * arrays of raw attributes and named health values, plus a single error summary.
 * SmartAttribute.HasData lets callers tell an attribute that has readings from one whose slot is
 * all zero.
 */
using CYRORIO.Stat.Models.Attributes;
using Nest;

namespace CYRORIO.Stat.Models.Entities
{
    [StatType("hddsmart", true, false)]
    public class HddSmartInfo
    {
        [Nested]
        [PropertyName("Basic")]
        public HddBasicInfo Basic { get; set; }

        [Boolean(Name = "IsOk", NullValue = false)]
        public bool IsOk { get; set; }

        [Nested]
        [PropertyName("SmartAttributes")]
        public SmartAttribute[] SmartAttributes { get; set; }

        [Nested]
        [PropertyName("SmartHealthAttributes")]
        public SmartHealthAttribute[] SmartHealthAttributes { get; set; }

        [Nested]
        [PropertyName("SmartErrorInfo")]
        public SmartErrorInfo SmartErrorInfo { get; set; }
    }

    public class SmartAttribute
    {
        [Number(NumberType.Integer, Name = "Register")]
        public int Register { get; set; }

        [PropertyName("Name")]
        [Keyword(Normalizer = "lowercase")]
        public string Name { get; set; }

        [Number(NumberType.Integer, Name = "Current")]
        public int Current { get; set; }

        [Number(NumberType.Integer, Name = "Worst")]
        public int Worst { get; set; }

        [Number(NumberType.Integer, Name = "Threshold")]
        public int Threshold { get; set; }

        /// <summary>
        /// Data is a uint, whose maximum of 4,294,967,295 overflows a signed integer field, so it
        /// is mapped as long.
        /// </summary>
        [Number(NumberType.Long, Name = "Data")]
        public uint Data { get; set; }

        [Boolean(Name = "IsOk", NullValue = false)]
        public bool IsOk { get; set; }

        /// <summary>
        /// Returns false only when Current, Worst, Threshold and Data are all zero; Register, Name
        /// and IsOk are not checked. For example, Current 0, Worst 0, Threshold 0 and Data 5
        /// returns true.
        /// </summary>
        public bool HasData()
        {
            if (Current == 0 && Worst == 0 && Threshold == 0 && Data == 0)
            {
                return false;
            }

            return true;
        }
    }

    public class SmartHealthAttribute
    {
        [PropertyName("Name")]
        [Keyword(Normalizer = "lowercase")]
        public string Name { get; set; }

        [PropertyName("Value")]
        [Keyword(Normalizer = "lowercase")]
        public string Value { get; set; }
    }

    public class SmartErrorInfo
    {
        [Boolean(Name = "IsOk", NullValue = false)]
        public bool IsOk { get; set; }

        /// <summary>
        /// Message is stored and queried under the field name Value, not Message.
        /// </summary>
        [PropertyName("Value")]
        [Keyword(Normalizer = "lowercase")]
        public string Message { get; set; }

        /// <summary>
        /// Index false keeps Details in the stored source but leaves it out of the search index, so
        /// queries cannot match on it.
        /// </summary>
        [PropertyName("Details")]
        [Keyword(Index = false)]
        public string Details { get; set; }
    }
}
