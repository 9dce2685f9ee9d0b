using CYRORIO.macOS.Common;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.macOS.Plugins.Shared
{
    /// <summary>
    /// Data provider for printers: the system_profiler printer list.
    /// </summary>
    public class Printers : InfoProvider
    {
        public Printers(CYRORIO.Root.Common common, bool localProvider) : base(common, localProvider) { }

        public override object GetInfo() =>
            new PrintersReader(this).Read().Select(p => new PrinterInfo { Name = p.Name, Status = p.Status, PrinterStatus = p.Status }).ToArray();
    }
}
