/*
 * Lists printers by running system_profiler for the printers data type in XML, with status marked
 * IsClosing and ClosingFindModeOn called. Under NameFinder's closing mode, this makes each printer
 * item end right after its status value.
 */
namespace CYRORIO.macOS.Common
{
    public class PrinterDescriptor
    {
        public string Name { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
    }
    public class PrintersReader : Reader<PrinterDescriptor>
    {
        public PrintersReader(CYRORIO.Root.Common parent) : base(parent, "PrintersReader")
        {
            Init("system_profiler", "-xml SPPrintersDataType", () =>
            {
                Begin()
                    .Add("Fax Support", x => { CurrentTResult.Name = x; }, NameFinderRecordType.IsOpening)
                    .Add("_name", x => { CurrentTResult.Name = x; })
                    .Add("status", x => { CurrentTResult.Status = x; }, NameFinderRecordType.IsClosing)
                    .ClosingFindModeOn();
            }, true);
        }
    }
}
