/*
 * Holds an ID, version, description and a nullable last-edit time.
 */
using System;

namespace CYRORIO.Plugins.Models.Policy.Common
{
    public class Identificator
    {
        public string ID { get; set; }
        public string Version { get; set; }
        public DateTime? LastEditTimeUTC { get; set; }
        public string Description { get; set; }
    }
}
