/*
 * Groups one instance of each alert type (CPU, disk, RAM, temperature, system time, software,
 * SMART and service) under one shared context and passes the Save, Load and DisableIsNewStatus
 * calls on to them in a fixed order. Every alert is constructed with this object as its
 * Root.Common, so they all share its logging and context. SoftwareAlert takes part in none of the
 * three pass-through methods, and ServiceAlert takes part only in Save and Load.
 */
using System;

using Root = CYRORIO.Root;
using Alert = CYRORIO.Alert.Models;
using Stat = CYRORIO.Stat.Models;

using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Plugins.AlertCommon;
using CYRORIO.macOS.Common.Models;
using CYRORIO.Plugins.Shared.Summary.Alerts;

namespace CYRORIO.macOS.Plugins.Shared.Alerts
{
    public class AllAlerts : Root.Common
    {
        /// <summary>
        /// All alerts are built eagerly. An exception from any alert constructor propagates out of
        /// this constructor, unlike AllCollectors, which guards each creation separately.
        /// </summary>
        public AllAlerts(Root.Common common) : base(common)
        {
            CPUAlert = new CPUAlert(this);
            HDDAlert = new HDDAlert(this);
            RAMAlert = new RAMAlert(this);
            TemperatureAlert = new TemperatureAlert(this);
            TimeAlert = new TimeAlert(this);
            SoftwareAlert = new CYRORIO.Plugins.Shared.Summary.Alerts.SoftwareAlert(this);
            SMARTAlert = new SMARTAlert(this);

            ServiceAlert = new CYRORIO.Plugins.AlertCommon.Alerts.ServiceAlert(this);
        }
        public CPUAlert CPUAlert { get; set; }
        public HDDAlert HDDAlert { get; set; }
        public RAMAlert RAMAlert { get; set; }
        public TemperatureAlert TemperatureAlert { get; set; }
        public TimeAlert TimeAlert { get; set; }
        public CYRORIO.Plugins.Shared.Summary.Alerts.SoftwareAlert SoftwareAlert { get; set; }
        public SMARTAlert SMARTAlert { get; set; }

        public CYRORIO.Plugins.AlertCommon.Alerts.ServiceAlert ServiceAlert { get; set; }

        /// <summary>
        /// One try covers the whole sequence, so if CPUAlert.Save throws, the six later alerts are
        /// not saved in that call; the exception is only logged.
        /// </summary>
        public void Save()
        {
            try
            {
                CPUAlert.Save();
                HDDAlert.Save();
                RAMAlert.Save();
                TemperatureAlert.Save();
                TimeAlert.Save();
                SMARTAlert.Save();
                ServiceAlert.Save();

            }
            catch(Exception e)
            {
                Error(e);
            }
            
        }

        public void Load()
        {
            try
            {
                CPUAlert.Load();
                HDDAlert.Load();
                RAMAlert.Load();
                TemperatureAlert.Load();
                TimeAlert.Load();
                SMARTAlert.Load();
                ServiceAlert.Load();
                
            }
            catch (Exception e)
            {
                Error(e);
            }

        }
        /// <summary>
        /// Stops at the first exception in the same way as Save and Load, so a throw from an
        /// earlier alert leaves the new-status flags of the later alerts untouched.
        /// </summary>
        public void DisableIsNewStatus()
        {
            try
            {
                CPUAlert.DisableIsNewStatus();
                HDDAlert.DisableIsNewStatus();
                RAMAlert.DisableIsNewStatus();
                TemperatureAlert.DisableIsNewStatus();
                TimeAlert.DisableIsNewStatus();
                SMARTAlert.DisableIsNewStatus();
                
            }
            catch (Exception e)
            {
                Error(e);
            }

        }

    }
}
