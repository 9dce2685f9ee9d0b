/*
 * Creates one collector per monitored area (CPU, RAM, disk, temperature, time, updates, event log,
 * software and services), each sharing this object as its Root.Common context. Each constructor
 * call sits in its own try. A collector that throws while being created is logged by name, and its
 * property stays null while the remaining collectors are still built. Code that reads these
 * properties therefore has to allow for any of them being null. Close has an empty body and
 * releases nothing.
 */
using System;

namespace CYRORIO.macOS.Plugins.Shared.Collectors
{
    public class AllCollectors : Root.Common
    {
        public CPUCollector CPUCollector { get; set; }
       public RAMCollector RAMCollector { get; set; }
        public HDDCollector HDDCollector { get; set; }
        public TemperatureCollector TemperatureCollector { get; set; }
        public TimeCollector TimeCollector { get; set; }
        public UpdateCollector UpdateCollector { get; set; }
        public EventLogCollector EventLogCollector { get; set; }
        public SoftwareCollector SoftwareCollector { get; set; }
        public ServicesCollector ServicesCollector { get; set; }
        /// <summary>
        /// The try blocks are independent. If, for example, TemperatureCollector throws,
        /// TimeCollector and every later collector are still constructed, and only
        /// TemperatureCollector is left null.
        /// </summary>
        public AllCollectors(Root.Common common) : base(common)
        {
            try
            {
                CPUCollector = new CPUCollector(this);
            }
            catch (Exception e)
            {
                // The message names the collector, so the log shows which property stayed null.
                Error("CPUCollector create error", e);
            }
            try
            {
                RAMCollector = new RAMCollector(this);
            }
            catch (Exception e)
            {
                Error("RAMCollector create error", e);
            }
            try
            {
                HDDCollector = new HDDCollector(this);
            }
            catch (Exception e)
            {
                Error("HDDCollector create error", e);
            }
            try
            {
                TemperatureCollector = new TemperatureCollector(this);
            }
            catch (Exception e)
            {
                Error("TemperatureCollector create error", e);
            }
            try
            {
                TimeCollector = new TimeCollector(this);
            }
            catch (Exception e)
            {
                Error("TimeCollector create error", e);
            }
            try
            {
                UpdateCollector = new UpdateCollector(this);
            }
            catch (Exception e)
            {
                Error("UpdateCollector create error", e);
            }
            try
            {
                EventLogCollector = new EventLogCollector(this);
            }
            catch (Exception e)
            {
                Error("EventLogCollector create error", e);
            }
            try
            {
                SoftwareCollector = new SoftwareCollector(this);
            }
            catch (Exception e)
            {
                Error("SoftwareCollector create error", e);
            }
            try
            {
                ServicesCollector = new ServicesCollector(this);
            }
            catch (Exception e)
            {
                Error("ServicesCollector create error", e);
            }
        }
        public void Close()
        {
        }

    }
}
