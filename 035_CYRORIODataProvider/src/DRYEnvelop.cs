/*
 * Wraps data and its hash so they serialize under the JSON property name "DRY$".
 */
namespace CYRORIO.DataProvider
{
    using CYRORIO.Utils;

    using System.Reflection;
    using System.Text.Json.Serialization;

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class DRYEnvelop
    {
        [JsonPropertyName("DRY$")]
        public DRY DRY { get; set; }

        public static DRYEnvelop Create(object obj)
        {
            // Hash is the string hash of the serialized JSON, written as 0x and eight uppercase
            // hex digits; string hash codes can differ between process runs.
            return new DRYEnvelop {
                DRY = new DRY {
                    Data = obj,
                    Hash = $"0x{JsonUtil.SerializeObject(obj).GetHashCode():X8}"
                }
            };
        }
    }
}
