/*
 * Virtual-machine details for a host, stored as one nested object whose fields are all
 * lowercase-normalized keywords. Even flag-like values are plain strings, so no boolean or numeric
 * logic applies to them.
 */
namespace CYRORIO.Stat.Models.Entities
{
    public class VMInfo
    {
        [Nest.PropertyName("Product")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Product { get; set; }
        [Nest.PropertyName("Vendor")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Vendor { get; set; }
        /// <summary>
        /// These flag fields are strings, so "True" and "true" collapse to one term through the
        /// normalizer, but "1" and "true" remain different values.
        /// </summary>
        [Nest.PropertyName("VirtualBit")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string VirtualBit { get; set; }
        [Nest.PropertyName("RootPartitionBit")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string RootPartitionBit { get; set; }
        [Nest.PropertyName("Manufactured")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Manufactured { get; set; }
        [Nest.PropertyName("Model")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Model { get; set; }
        [Nest.PropertyName("IsVirtual")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string IsVirtual { get; set; }
        [Nest.PropertyName("Enumerator")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string Enumerator { get; set; }
        /// <summary>
        /// Exact-match only: the whole identifier is one term, and only its letter case is ignored.
        /// </summary>
        [Nest.PropertyName("InstanceID")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string InstanceID { get; set; }
        [Nest.PropertyName("HostName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string HostName { get; set; }
        [Nest.PropertyName("VirtualMachineName")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string VirtualMachineName { get; set; }
    }
}
