/*
 * Reads the temperature of the first thermal zone. On Windows it uses WMI; elsewhere it uses the
 * first thermal_zone directory in name order. The zone name, the temperature and the last
 * exception are kept in static properties that all callers share.
 */
using System;
using System.Linq;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class TemperatureReader
    {
        public static string InstanceName { get; set; } = String.Empty;
        /// <summary>
        /// Stays at -1000 until the first successful read. A failed read returns double.MinValue
        /// and leaves the earlier value in place.
        /// </summary>
        public static double Temperature { get; set; } = -1000;
        public static Exception Exception { get; set; } = null;

        /// <summary>
        /// The first thermal zone's temperature in degrees Celsius (WMI MSAcpi_ThermalZoneTemperature in
        /// tenths of a kelvin on Windows, /sys/class/thermal in millidegrees elsewhere), or
        /// double.MinValue when there is no reading.
        /// </summary>
        public static double Read()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    var zone = WMIHelper.WmiHelper.QueryWMI(new System.Management.ManagementScope(@"\\.\root\WMI"),
                        new System.Management.ObjectQuery("SELECT * FROM MSAcpi_ThermalZoneTemperature"),
                        mo => (Name: WMIHelper.WmiHelper.GetPropertyStr(mo, "InstanceName"), Value: WMIHelper.WmiHelper.GetPropertyInt64(mo, "CurrentTemperature") / 10.0 - 273.15)).FirstOrDefault();
                    // With no WMI zone, FirstOrDefault yields a default tuple whose Name is null.
                    if (zone.Name == null) return double.MinValue;
                    (InstanceName, Temperature) = zone;
                }
                else
                {
                    // Directories sort as strings, so thermal_zone10 comes before thermal_zone2.
                    var dir = System.IO.Directory.Exists("/sys/class/thermal") ? System.IO.Directory.GetDirectories("/sys/class/thermal", "thermal_zone*").OrderBy(d => d).FirstOrDefault() : null;
                    if (dir == null) return double.MinValue;
                    InstanceName = System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "type")).Trim();
                    // For example, a temp file holding 45500 gives 45.5. A non-numeric value makes
                    // long.Parse throw, which is caught below.
                    Temperature = long.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "temp")).Trim()) / 1000.0;
                }
                Temperature = Math.Round(Temperature, 1);
                return Temperature;
            }
            catch (Exception ex)
            {
                // Exception is not cleared by a later successful read, so it holds the most recent
                // failure.
                Exception = ex;
                return double.MinValue;
            }
        }
    }
}
