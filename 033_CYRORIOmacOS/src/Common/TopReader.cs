using System.Text.RegularExpressions;

namespace CYRORIO.macOS.Common
{
    public class TopDescriptor
    {
        public double PhysicalDiskDiskReadBytesPerSec { get; set; }
        public double PhysicalDiskDiskWriteBytesPerSec { get; set; }
        public double TotalMBitReceivedPerSec { get; set; }
        public double TotalMBitSentPerSec { get; set; }
    }

    /// <summary>
    /// Disk and network rates from two top samples one second apart ("top -l 2 -n 0 -s 1"): the
    /// second sample's "Disks: r/1234M read, w/567M written." and "Networks: packets: i/89M in,
    /// o/12M out." lines hold the totals of the last second.
    /// </summary>
    public class TopReader : Reader<TopDescriptor>
    {
        public TopReader(CYRORIO.Root.Common parent) : base(parent, "TopReader") { }

        public new TopDescriptor Read()
        {
            RawData = new ProcessExecutor(this).Start("top", "-l 2 -n 0 -s 1");
            RawDataSaveIfAllowed();
            double Bytes(string line, string what)
            {
                var m = Regex.Matches(RawData, line + @":.*?/(\d+)([BKMGT]?) " + what).LastOrDefault();
                return m == null ? 0 : double.Parse(m.Groups[1].Value) * Math.Pow(1024, " KMGT".IndexOf(m.Groups[2].Value is "" or "B" ? " " : m.Groups[2].Value));
            }
            return new TopDescriptor
            {
                PhysicalDiskDiskReadBytesPerSec = Bytes("Disks", "read"),
                PhysicalDiskDiskWriteBytesPerSec = Bytes("Disks", "written"),
                TotalMBitReceivedPerSec = Bytes("Networks", "in") * 8 / 1_000_000,
                TotalMBitSentPerSec = Bytes("Networks", "out") * 8 / 1_000_000
            };
        }
    }
}
