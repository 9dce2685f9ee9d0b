/*
 * Describes one host as an Elasticsearch document whose mapping comes from NEST attributes. Text
 * fields are lowercase-normalized keywords, counts are integers, plus a few booleans and a date,
 * an IP-bearing network block and a byte-sized state. The network, VM, update, temperature and
 * wake-on-LAN details are nested objects defined in the sibling entity classes. Each attribute
 * names its field explicitly, so the indexed field names stay fixed independently of the C#
 * property names.
 */
using Newtonsoft.Json;
using CYRORIO.Stat.Models.Attributes;
using System;
using System.Collections.Generic;

namespace CYRORIO.Stat.Models.Entities
{
    [StatType("host", true, false)]
    public class HostInfo
    {
        #region Identification
        /// <summary>
        /// A lowercase-normalized keyword stores the whole string as one term, lowercased at index
        /// and query time, so "PC-01" and "pc-01" hit the same term while a search for "pc" alone
        /// does not.
        /// </summary>
        [Nest.PropertyName("ComputerName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string ComputerName { get; set; }
        /// <summary>
        /// The explicit name here equals the property name, so renaming the property keeps the
        /// indexed field, but changing this string moves data to a new field that existing queries
        /// will not see.
        /// </summary>
        [Nest.PropertyName("OsName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string OsName { get; set; }
        [Nest.PropertyName("OsType")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string OsType { get; set; }
        [Nest.PropertyName("ProductType")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string ProductType { get; set; }
        /// <summary>
        /// NullValue = false indexes a null as false, and the non-nullable bool also starts as
        /// false, so a stored false cannot tell a real false from a value never set.
        /// </summary>
        [Nest.Boolean(Name = "X64", NullValue = false)]
        public bool X64 { get; set; }
        [Nest.PropertyName("Version")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Version { get; set; }
        [Nest.PropertyName("FrameworkVersion")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string FrameworkVersion { get; set; }
        #endregion

        #region User info
        [Nest.PropertyName("UserName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string UserName { get; set; }
        [Nest.PropertyName("UserDomainName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string UserDomainName { get; set; }
        [Nest.PropertyName("DomainName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string DomainName { get; set; }
        #endregion

        #region Network info
        /// <summary>
        /// As a nested object, even a single one, its fields are only reachable through a nested
        /// query; a plain query on "Network.Ip4Address" finds nothing.
        /// </summary>
        [Nest.Nested]
        [Nest.PropertyName("Network")]
        public NetworkInfo Network { get; set; }
        #endregion

        #region OS params
        /// <summary>
        /// The int defaults to 0, so a host whose offset was never set looks the same as one at a
        /// real zero offset.
        /// </summary>
        [Nest.Number(Nest.NumberType.Integer, Name = "UtcOffsetInMinutes")]
        public int UtcOffsetInMinutes { get; set; }
        [Nest.PropertyName("TimeZone")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string TimeZone { get; set; }
        [Nest.PropertyName("CurCultureName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string CurCultureName { get; set; }
        [Nest.PropertyName("CurCultureEngName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string CurCultureEngName { get; set; }
        [Nest.PropertyName("CurUICultureName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string CurUICultureName { get; set; }
        [Nest.PropertyName("CurUICultureEngName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string CurUICultureEngName { get; set; }
        /// <summary>
        /// An unset DateTime is DateTime.MinValue, which is still written out and indexed as a date
        /// in year 0001 rather than omitted.
        /// </summary>
        [Nest.Date(Name = "LastBoot", Format = "strict_date_optional_time")]
        public DateTime LastBoot { get; set; }
        /// <summary>
        /// Stored as a keyword, not a number or duration, so sorting and range queries compare
        /// text: "10 days" sorts before "9 days".
        /// </summary>
        [Nest.PropertyName("SystemUptime")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string SystemUptime { get; set; }
        [Nest.Nested]
        [Nest.PropertyName("VM")]
        public VMInfo VM { get; set; }
        #endregion

        #region HW params
        [Nest.Number(Nest.NumberType.Integer, Name = "PhysicalProcessorsCount")]
        public int PhysicalProcessorsCount { get; set; }
        [Nest.Number(Nest.NumberType.Integer, Name = "CoresCount")]
        public int CoresCount { get; set; }
        [Nest.Number(Nest.NumberType.Integer, Name = "LogicalProcessorsCount")]
        public int LogicalProcessorsCount { get; set; }
        [Nest.PropertyName("CPUName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string CPUName { get; set; }
        [Nest.PropertyName("GPUName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string GPUName { get; set; }
        /// <summary>
        /// Memory sizes are keyword strings too, so "16" orders before "8" and no numeric sum or
        /// range works on them.
        /// </summary>
        [Nest.PropertyName("TotalPhysicalMemory")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string TotalPhysicalMemory { get; set; }
        [Nest.PropertyName("TotalVirtualMemory")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string TotalVirtualMemory { get; set; }
        /// <summary>
        /// Initialized to an empty list so callers can add readings without a null check; being
        /// nested, each reading is indexed as its own hidden document, keeping a name and its
        /// temperature matched together in queries.
        /// </summary>
        [Nest.Nested]
        [Nest.PropertyName("TemperatureInfos")]
        public List<TemperatureInfo> TemperatureInfos { get; set; } = new List<TemperatureInfo>();
        [Nest.Nested]
        [Nest.PropertyName("UpdatesInfo")]
        public UpdatesInfo UpdatesInfo { get; set; }
        [Nest.PropertyName("ComputerSystemProduct")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string ComputerSystemProduct { get; set; }
        [Nest.PropertyName("LastLogin")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string LastLogin { get; set; }
        [Nest.PropertyName("SystemType")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string SystemType { get; set; }
        [Nest.PropertyName("SerialNumber")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string SerialNumber { get; set; }
        [Nest.PropertyName("Model")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Model { get; set; }
        [Nest.PropertyName("Manufactured")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Manufactured { get; set; }
        [Nest.PropertyName("OperationSystemID")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string OperationSystemID { get; set; }
        [Nest.PropertyName("PlatformID")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string PlatformID { get; set; }
        [Nest.PropertyName("Location")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Location { get; set; }
        /// <summary>
        /// Same nesting as the temperature list: a query for an enabled flag and a MAC address only
        /// matches when both sit in the same list element.
        /// </summary>
        [Nest.Nested]
        [Nest.PropertyName("WakeOnLanInfos")]
        public List<WakeOnLanInfo> WakeOnLanInfos { get; set; } = new List<WakeOnLanInfo>();
        /// <summary>
        /// Mapped as a signed byte, so any number written for this enum must lie between -128 and
        /// 127 or indexing fails.
        /// </summary>
        [Nest.Number(Nest.NumberType.Byte, Name = "ComputerState")]
        public ComputerState ComputerState { get; set; }
        #endregion
    }
}
