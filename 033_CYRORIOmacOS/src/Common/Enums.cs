namespace CYRORIO.macOS.Common
{
    /// <summary>
    /// How a NameFinder key acts in closing mode: IsClosing ends the record after its value.
    /// </summary>
    public enum NameFinderRecordType
    {
        Undefined,
        IsOpening,
        IsClosing
    }
}

namespace CYRORIO.macOS.Common.Models
{
    /// <summary>
    /// powermetrics "Current pressure level" values, matched by name in its output.
    /// </summary>
    public enum TemperaturePressureLevel
    {
        Undefined,
        Nominal,
        Fair,
        Serious,
        Critical
    }
}

namespace CYRORIO.macOS.Common.OSDataReaders
{
    /// <summary>
    /// Kinds of node in a crash-report JSON tree.
    /// </summary>
    public enum ItemType
    {
        IsBlock,
        IsArray,
        IsValue
    }
}
