// Stand-in for the Hardware.Info package (not served by NuGet): only the CPU members 026 reads.
namespace Hardware.Info
{
    /// <summary>Stands in for the Hardware.Info package's CPU type (not served): the two members read here.</summary>
    public class CPU
    {
        public string Name { get; set; }
        public uint NumberOfCores { get; set; }
    }
}
