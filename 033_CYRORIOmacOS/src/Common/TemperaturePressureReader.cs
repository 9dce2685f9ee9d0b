/*
 * Reads the thermal pressure level by running powermetrics once with the thermal sampler and
 * looking for the level names in its output.
 */
namespace CYRORIO.macOS.Common
{
    /// <summary>
    /// Current pressure level: Nominal
    /// </summary>
    public class TemperaturePressureReader : Reader<ProcessDescriptor>
    {
        public TemperaturePressureReader(Root.Common parent) : base(parent, "TemperaturePressureReader") { }

        /// <summary>
        /// Hides the inherited Read and does not use the NameFinder parsing. The checks run in the
        /// order Nominal, Fair, Critical, Serious, and each match overwrites the one before, so
        /// text naming both Critical and Serious gives Serious. No match or an exception gives
        /// Undefined.
        /// </summary>
        public Models.TemperaturePressureLevel Read()
        {
            Models.TemperaturePressureLevel result = Models.TemperaturePressureLevel.Undefined;
            try
            {
                var processExecutor = new ProcessExecutor(this);
                RawData = processExecutor.Start("powermetrics", $"--samplers thermal -n 1 -i 100 | grep -i \"Current pressure level:\"");
                // Saving follows the same OnceRecordFlag and UseDiskForPrevDataSaving rules as the
                // base reader.
                RawDataSaveIfAllowed();

                if (RawData.Contains(Enum.GetName(typeof(Models.TemperaturePressureLevel), Models.TemperaturePressureLevel.Nominal), StringComparison.InvariantCultureIgnoreCase))
                    result = Models.TemperaturePressureLevel.Nominal;
                if (RawData.Contains(Enum.GetName(typeof(Models.TemperaturePressureLevel), Models.TemperaturePressureLevel.Fair), StringComparison.InvariantCultureIgnoreCase))
                    result = Models.TemperaturePressureLevel.Fair;
                if (RawData.Contains(Enum.GetName(typeof(Models.TemperaturePressureLevel), Models.TemperaturePressureLevel.Critical), StringComparison.InvariantCultureIgnoreCase))
                    result = Models.TemperaturePressureLevel.Critical;
                if (RawData.Contains(Enum.GetName(typeof(Models.TemperaturePressureLevel), Models.TemperaturePressureLevel.Serious), StringComparison.InvariantCultureIgnoreCase))
                    result = Models.TemperaturePressureLevel.Serious;
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            return result;
        }
    }
}
