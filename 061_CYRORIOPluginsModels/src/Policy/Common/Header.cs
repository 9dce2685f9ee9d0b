/*
 * Groups identity, compatibility entries and permissions; each starts as a new empty object, so a
 * freshly built header has no null parts.
 */
using System.Collections.Generic;

namespace CYRORIO.Plugins.Models.Policy.Common
{
    public class Header
    {
        public Identificator Identificator { get; set; } = new Identificator();
        public List<Compatibility> Compatibility { get; set; } = new List<Compatibility>();
        public Permissions Permissions { get; set; } = new Permissions();
    }
}
