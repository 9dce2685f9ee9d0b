/*
 * Extends an SNMP device record with key/data string pairs serialized under the wmi_data key.
 */
using System;
using CYRORIO.Utils.Network.Models;
using Newtonsoft.Json;

namespace CYRORIO.Agent.Shared.Models
{
    public class SnmpDeviceData : SnmpDevice
    {
        [JsonProperty("wmi_data")]
        public SnmpDeviceDataWmiData[] WmiData { get; set; } = Array.Empty<SnmpDeviceDataWmiData>();
        public class SnmpDeviceDataWmiData
        {
            public string Key { get; set; }
            public string Data { get; set; }
        }
    }
}
