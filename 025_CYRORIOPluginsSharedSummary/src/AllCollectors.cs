/*
 * Builds the data collectors that the summary plugin reads from, and closes the ones created with
 * interval arguments. Each collector is created in its own guarded block. A collector that fails
 * to start is logged and its property stays null, while the rest are still built. ResultCollector
 * owns one instance, passes itself as the Common parent, and calls Close during CloseAll.
 */
using CYRORIO.Plugins.Shared.Summary.Collectors;
using CYRORIO.Root;


namespace CYRORIO.Plugins.Shared.Summary
{
    public class AllCollectors : Common
    {
        public CPUCollector CPUCollector { get; set; }
        public RAMCollector RAMCollector { get; set; }
        public HDDCollector HDDCollector { get; set; }
        public SMARTCollector SMARTCollector { get; set; }
        public EventLogCollector EventLogCollector { get; set; }
        public AntivirusCollector AntivirusCollector { get; set; }
        public AntivirusLogCollector AntivirusLogCollector { get; set; }
        public UpdateCollector UpdateCollector { get; set; }
        public SoftwareCollector SoftwareCollector { get; set; }
        public HardwareCollector HardwareCollector { get; set; }
        public ServicesCollector ServicesCollector { get; set; }

        public AllCollectors(Common common) : base(common)
        {
            try
            {
                // SoftwareCollector and HardwareCollector take no parent context. Every other
                // collector receives this AllCollectors instance.
                SoftwareCollector = new SoftwareCollector();
            }
            catch (Exception ex)
            {
                // Each failure is logged with the collector's name and then swallowed, so
                // construction of AllCollectors always completes. The property of a failed
                // collector is left null.
                Error("SowftwareCollector create error", ex);
            }

            try
            {
                HardwareCollector = new HardwareCollector();
            }
            catch (Exception ex)
            {
                Error("HardwareCollector create error", ex);
            }

            try
            {
                CPUCollector = new CPUCollector(this);
            }
            catch (Exception ex)
            {
                Error("CPUCollector create error", ex);
            }

            try
            {
                RAMCollector = new RAMCollector(this);
            }
            catch (Exception ex)
            {
                Error("RAMCollector create error", ex);
            }

            try
            {
                // The HDD, SMART, event log and update collectors get the same two TimeSpan
                // arguments, one second and five minutes, plus this instance. They are the four
                // that Close shuts down.
                HDDCollector = new HDDCollector(new TimeSpan(0, 0, 1), new TimeSpan(0, 5, 0), this);
            }
            catch (Exception ex)
            {
                Error("HDDCollector create error", ex);
            }

            try
            {
                SMARTCollector = new SMARTCollector(new TimeSpan(0, 0, 1), new TimeSpan(0, 5, 0), this);
            }
            catch (Exception ex)
            {
                Error("SMARTCollector create error", ex);
            }

            try
            {
                EventLogCollector = new EventLogCollector(new TimeSpan(0, 0, 1), new TimeSpan(0, 5, 0), this);
            }
            catch (Exception ex)
            {
                Error("EventLogCollector create error", ex);
            }

            try
            {
                AntivirusCollector = new AntivirusCollector(this);
            }
            catch (Exception ex)
            {
                Error("AntivirusCollector create error", ex);
            }

            try
            {
                AntivirusLogCollector = new AntivirusLogCollector(this);
            }
            catch (Exception ex)
            {
                Error("AntivirusLogCollector create error", ex);
            }

            try
            {
                UpdateCollector = new UpdateCollector(new TimeSpan(0, 0, 1), new TimeSpan(0, 5, 0), this);
            }
            catch (Exception ex)
            {
                Error("UpdateCollector create error", ex);
            }

            try
            {
                ServicesCollector = new ServicesCollector(this);
            }
            catch (Exception ex)
            {
                Error("Services collector create error", ex);
            }
        }

        /// <summary>
        /// Close covers only the four interval-based collectors, in creation order, and has no
        /// error handling of its own. An exception stops the remaining closes and goes to the
        /// caller; ResultCollector.CloseAll catches and logs it.
        /// </summary>
        public void Close()
        {
            HDDCollector.Close();
            SMARTCollector.Close();
            EventLogCollector.Close();
            UpdateCollector.Close();
        }
    }
}
