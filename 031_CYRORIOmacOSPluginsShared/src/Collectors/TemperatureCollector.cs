/*
 * Reports the CPU thermal pressure level as a summary state: Nominal and Fair map to OK, Serious
 * to Warning and Critical to Alarm. Each call reads the level with a new TemperaturePressureReader
 * and stores it in LastLevel, which starts as Nominal and persists between calls.
 */
using CYRORIO.macOS.Common;
using CYRORIO.macOS.Common.Models;
using CYRORIO.macOS.Common.OSDataReaders;
using System;
using Root = CYRORIO.Root;

namespace CYRORIO.macOS.Plugins.Shared.Collectors
{
    using Stat = CYRORIO.Stat.Models;

    public class TemperatureCollector : Root.Common
    {
        public TemperaturePressureLevel LastLevel { get; set; } = TemperaturePressureLevel.Nominal;
        public TemperatureCollector(Root.Common common) : base(common)
        {
        }

        public Stat.Entities.SummaryStateInfo GetSummaryStateInfo()
        {
            // The result is prefilled with the previous LastLevel and OK, so if Read throws, the
            // caller still gets the last known level name, reported as OK.
            Stat.Entities.SummaryStateInfo result = new Stat.Entities.SummaryStateInfo() { Title = "CPU Temperature", Description = "Temperature pressure", State = Stat.Entities.SummaryState.OK, Value = Enum.GetName(typeof(TemperaturePressureLevel), LastLevel) };
            try
            {
                LastLevel = new TemperaturePressureReader(this).Read();
                result.Value = Enum.GetName(typeof(TemperaturePressureLevel), LastLevel);
                // The four checks are independent, and a level that matches none of them keeps the
                // OK state set above.
                if (LastLevel == TemperaturePressureLevel.Nominal)
                {
                    result.State = Stat.Entities.SummaryState.OK;
                }
                if (LastLevel == TemperaturePressureLevel.Fair)
                {
                    result.State = Stat.Entities.SummaryState.OK;
                }
                if (LastLevel == TemperaturePressureLevel.Serious)
                {
                    result.State = Stat.Entities.SummaryState.Warning;
                }
                if (LastLevel == TemperaturePressureLevel.Critical)
                {
                    result.State = Stat.Entities.SummaryState.Alarm;
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
            return result;
        }

    }

}
