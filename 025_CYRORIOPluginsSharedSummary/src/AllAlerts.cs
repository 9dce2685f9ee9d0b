/*
 * Groups the summary plugin's eleven alert objects and drives them as one unit. The constructor
 * builds each alert with this instance as its parent context. Save and Load call the alerts in a
 * fixed order. DisableIsNewStatus is called by ResultCollector.GetResult after post actions, and
 * clears the new flag on a subset of the alerts.
 */
using CYRORIO.Plugins.Shared.Summary.Alerts;
using CYRORIO.Root;

namespace CYRORIO.Plugins.Shared.Summary
{
    public class AllAlerts : Common
    {
        public AllAlerts(Common common) : base(common) 
        {
            // Creation is not guarded the way it is in AllCollectors. An exception from any alert
            // constructor therefore aborts building AllAlerts as a whole. Each alert receives this
            // AllAlerts instance, not the incoming common.
            AntivirusAlert = new AntivirusAlert(this);
            CPUAlert = new CPUAlert(this);
            HDDAlert = new HDDAlert(this);
            RAMAlert = new RAMAlert(this);
            TimeAlert = new TimeAlert(this);
            UpdateAlert = new UpdateAlert(this);
            SMARTAlert = new SMARTAlert(this);
            TemperatureAlert = new TemperatureAlert(this);
            HardwareAlert = new HardwareAlert(this);
            SoftwareAlert = new SoftwareAlert(this);
            ServiceAlert = new CYRORIO.Plugins.AlertCommon.Alerts.ServiceAlert(this);
        }

        public AntivirusAlert AntivirusAlert { get; set; }
        public CPUAlert CPUAlert { get; set; }
        public HDDAlert HDDAlert { get; set; }
        public RAMAlert RAMAlert { get; set; }
        public TimeAlert TimeAlert { get; set; }
        public UpdateAlert UpdateAlert { get; set; }
        public SMARTAlert SMARTAlert { get; set; }
        public TemperatureAlert TemperatureAlert { get; set; }
        public HardwareAlert HardwareAlert { get; set; }
        public SoftwareAlert SoftwareAlert { get; set; }
        public CYRORIO.Plugins.AlertCommon.Alerts.ServiceAlert ServiceAlert { get; set; }

        public void Save()
        {
            // One try covers all eleven saves. If one alert throws, the alerts after it in this
            // order are not saved, and the exception is only logged.
            try
            {
                AntivirusAlert.Save();
                CPUAlert.Save();
                HDDAlert.Save();
                RAMAlert.Save();
                TimeAlert.Save();
                UpdateAlert.Save();
                SMARTAlert.Save();
                SoftwareAlert.Save();
                HardwareAlert.Save();
                TemperatureAlert.Save();
                ServiceAlert.Save();
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        public void Load()
        {
            // Load follows the same order as Save. Here too, the first exception stops the
            // remaining loads and is only logged.
            try
            {
                AntivirusAlert.Load();
                CPUAlert.Load();
                HDDAlert.Load();
                RAMAlert.Load();
                TimeAlert.Load();
                UpdateAlert.Load();
                SMARTAlert.Load();
                SoftwareAlert.Load();
                HardwareAlert.Load();
                TemperatureAlert.Load();
                ServiceAlert.Load();
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        /// <summary>
        /// clear NEW status from summary alert data after Active all alerts
        /// </summary>
        public void DisableIsNewStatus()
        {
            // Only eight alerts are cleared here; HardwareAlert, SoftwareAlert and ServiceAlert
            // keep their state. As in Save, the first exception skips the rest.
            try
            {
                AntivirusAlert.DisableIsNewStatus();
                CPUAlert.DisableIsNewStatus();
                HDDAlert.DisableIsNewStatus();
                RAMAlert.DisableIsNewStatus();
                TimeAlert.DisableIsNewStatus();
                UpdateAlert.DisableIsNewStatus();
                SMARTAlert.DisableIsNewStatus();
                TemperatureAlert.DisableIsNewStatus();
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }
    }
}
