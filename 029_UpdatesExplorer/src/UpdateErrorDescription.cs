/*
 * Holds one error entry as a name, a number and a description, all nullable strings.
 */
using WUApiLib;
using CYRORIO.Root;

namespace UpdatesExplorer
{
    public class UpdateErrorDescription
    {
        public string? Name { get; set; }
        public string? Number { get; set; }
        public string? Description { get; set; }
    }
}
