/*
 * Gathers the health state of each area of one computer, tagged with StatType "summary", and
 * derives one overall state from them. Each area is a nested SummaryStateInfo created up front,
 * and its constructor sets State to Pending. A fresh SummaryInfo therefore reports Pending until
 * the collector fills in CPU, RAM, HDD, Antivirus, Update and EventLog. Alerts is a separate
 * nested array that stays null until set.
 */
using Nest;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities
{
    [StatType("summary", true)]
    public class SummaryInfo
    {
        private SummaryStateInfo cpu = new SummaryStateInfo();
        private SummaryStateInfo ram = new SummaryStateInfo();
        private SummaryStateInfo hdd = new SummaryStateInfo();
        private SummaryStateInfo antivirus = new SummaryStateInfo();
        private SummaryStateInfo update = new SummaryStateInfo();
        private SummaryStateInfo eventLog = new SummaryStateInfo();
        private SummaryStateInfo systemTime = new SummaryStateInfo();
        private SummaryStateInfo sMART = new SummaryStateInfo();
        private SummaryStateInfo temperature = new SummaryStateInfo();
        private SummaryAlertInfo[] alerts;

        [Nested, PropertyName("CPU")]
        public SummaryStateInfo CPU { get => cpu; set => cpu = value; }

        [Nested, PropertyName("RAM")]
        public SummaryStateInfo RAM { get => ram; set => ram = value; }

        [Nested, PropertyName("HDD")]
        public SummaryStateInfo HDD { get => hdd; set => hdd = value; }

        [Nested, PropertyName("Antivirus")]
        public SummaryStateInfo Antivirus { get => antivirus; set => antivirus = value; }

        [Nested, PropertyName("Update")]
        public SummaryStateInfo Update { get => update; set => update = value; }

        [Nested, PropertyName("EventLog")]
        public SummaryStateInfo EventLog { get => eventLog; set => eventLog = value; }

        [Nested, PropertyName("SMART")]
        public SummaryStateInfo SMART { get => sMART; set => sMART = value; }

        [Nested, PropertyName("SystemTime")]
        public SummaryStateInfo SystemTime { get => systemTime; set => systemTime = value; }

        [Nested, PropertyName("Temperature")]
        public SummaryStateInfo Temperature { get => temperature; set => temperature = value; }

        [Nested, PropertyName("Alerts")]
        public SummaryAlertInfo[] Alerts { get => alerts; set => alerts = value; }

        /// <summary>
        /// ComputerState has no mapping attribute and is computed on each read from six of the
        /// areas. SMART, SystemTime, Temperature and Alerts never affect it.
        /// </summary>
        public string ComputerState
        {
            get
            {
                // The checks run in priority order, Pending, then Alarm, then Warning, so one
                // Pending area outranks any Alarm. For example, RAM at Warning and HDD at Alarm
                // gives Alarm, and adding Update at Pending gives Pending. A null area yields null
                // through ?. and matches no state.
                if (this.CPU?.State == SummaryState.Pending ||
                    this.CPU?.State == SummaryState.Pending ||
                    this.RAM?.State == SummaryState.Pending ||
                    this.HDD?.State == SummaryState.Pending ||
                    this.Antivirus?.State == SummaryState.Pending ||
                    this.Update?.State == SummaryState.Pending ||
                    this.EventLog?.State == SummaryState.Pending)
                {
                    return SummaryState.Pending;
                }
                else if (this.CPU?.State == SummaryState.Alarm ||
                         this.CPU?.State == SummaryState.Alarm ||
                         this.RAM?.State == SummaryState.Alarm ||
                         this.HDD?.State == SummaryState.Alarm ||
                         this.Antivirus?.State == SummaryState.Alarm ||
                         this.Update?.State == SummaryState.Alarm ||
                         this.EventLog?.State == SummaryState.Alarm)
                {
                    return SummaryState.Alarm;

                }
                else if (this.CPU?.State == SummaryState.Warning ||
                       this.CPU?.State == SummaryState.Warning ||
                       this.RAM?.State == SummaryState.Warning ||
                       this.HDD?.State == SummaryState.Warning ||
                       this.Antivirus?.State == SummaryState.Warning ||
                       this.Update?.State == SummaryState.Warning ||
                       this.EventLog?.State == SummaryState.Warning)
                {
                    return SummaryState.Warning;
                }

                // Reached when none of the six areas is Pending, Alarm or Warning, so areas that
                // are NotAvailable, or have any other or a null State, count as OK.
                return SummaryState.OK;
            }
        }
    }
}
