/*
 * Extends the live alert entity with flags that tell live from archived and new alerts, plus a
 * post-action state, and turns a stored summary back into typed alert models. CreateAlert and
 * GetDetails both parse the Type string into AlertType and build the matching alert class. They
 * push this object's fields into it through the inherited CopyTo, then let it refresh its details.
 * CopyFrom runs the other way: it fills this object from any IAlertBase and sets IsLiveAlert from
 * the source's runtime type. Nothing is cached, so each call builds a new alert object.
 */
using System;
using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Base;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Stat.Models.Entities.Alerts;

namespace CYRORIO.Stat.Models.Entities
{
    /// <summary>
    /// Summary collection of all alerts
    /// </summary>
    public class SummaryAlertInfo : LiveAlertInfo
    {
        /// <summary>
        /// Starts true, matching the NullValue of the IsLiveAlert mapping, so a summary counts as
        /// live until the setter or CopyFrom says otherwise.
        /// </summary>
        private bool isLiveAlert = true;

        /// <summary>
        /// True for Alert table, False for AlertArchive table
        /// </summary>
        [Nest.Boolean(Name = "IsLiveAlert", NullValue = true)]
        public bool IsLiveAlert
        {
            get => isLiveAlert;
            set => isLiveAlert = value;
        }

        /// <summary>
        /// True only for latest alert received and still active
        /// </summary>
        [Nest.Boolean(Name = "IsNewAlert", NullValue = false)]
        public bool IsNewAlert { get; set; }

        /// <summary>
        /// State of client after action taken by technician
        /// </summary>
        [Nest.PropertyName("PostAction")]
        [Nest.Keyword(Normalizer = "lowercase")]
        public string PostAction { get; set; }

        /// <summary>
        /// Create alert type model instance
        /// </summary>
        public AlertBase CreateAlert()
        {
            // Enum.TryParse is case-sensitive and also accepts numbers. A Type of "highcpuusage"
            // or null fails and takes this branch, while "HighCpuUsage" parses. A numeric string
            // with no named member also parses and ends in the default case.
            if (!Enum.TryParse(Type, out AlertType at))
            {
                // An unparsable type still yields an AlertBase holding the common fields, so every
                // path of CreateAlert returns a new object rather than null.
                var alert = new AlertBase();
                CopyTo(alert);
                return alert;
            }

            // Each case creates the matching model and copies this alert's fields into it first,
            // so UpdateDetail is called on an already filled object.
            switch (at)
            {
                case AlertType.HighCpuUsage:
                    var alert1 = new AlertHighCpuUsage();
                    CopyTo(alert1);
                    alert1.UpdateDetail();
                    return alert1;

                case AlertType.HighMemoryUsage:
                    var alert2 = new AlertHighMemoryUsage();
                    CopyTo(alert2);
                    alert2.UpdateDetail();
                    return alert2;

                case AlertType.LowDiskSpace:
                    var alert3 = new AlertLowDiskSpace();
                    CopyTo(alert3);
                    alert3.UpdateDetail();
                    return alert3;

                case AlertType.WrongSystemTime:
                    var alert4 = new AlertWrongSystemTime();
                    CopyTo(alert4);
                    alert4.UpdateDetail();
                    return alert4;

                case AlertType.SmartNotHealthy:
                    var alert5 = new AlertSmartNotHealthy();
                    CopyTo(alert5);
                    alert5.UpdateDetail();
                    return alert5;

                case AlertType.NoAntivirus:
                    var alert6 = new AlertNoAntivirus();
                    CopyTo(alert6);
                    alert6.UpdateDetail();
                    return alert6;

                case AlertType.AntivirusActivity:
                    var alert7 = new AlertAntivirusActivity();
                    CopyTo(alert7);
                    alert7.UpdateDetail();
                    return alert7;

                case AlertType.NotUpdated:
                    var alert8 = new AlertNotUpdated();
                    CopyTo(alert8);
                    alert8.UpdateDetail();
                    return alert8;

                // ConnectionLoss is the one case that returns right after CopyTo without calling
                // UpdateDetail.
                case AlertType.ConnectionLoss:
                    var alert9 = new AlertConnectionLoss();
                    CopyTo(alert9);
                    return alert9;

                case AlertType.HighTemperature:
                    var alert10 = new AlertHighTemperature();
                    CopyTo(alert10);
                    alert10.UpdateDetail();
                    return alert10;

                case AlertType.SoftwareChanges:
                    var alert11 = new AlertSoftwareChanges();
                    CopyTo(alert11);
                    alert11.UpdateDetail();
                    return alert11;

                case AlertType.HardwareChanges:
                    var alert12 = new AlertHardwareChanges();
                    CopyTo(alert12);
                    alert12.UpdateDetail();
                    return alert12;

                case AlertType.ServiceState:
                    var alert14 = new AlertServiceState();
                    CopyTo(alert14);
                    alert14.UpdateDetail();
                    return alert14;

                // Parsed values with no case here, such as a numeric Type outside the named
                // members, get the same plain AlertBase as a failed parse.
                default:
                    {
                        var alert = new AlertBase();
                        CopyTo(alert);
                        return alert;
                    }
            }
        }

        /// <summary>
        /// Gets details of the alert
        /// </summary>
        public string GetDetails()
        {
            // Unlike CreateAlert, a Type that fails to parse returns null here instead of a
            // fallback object.
            if (!Enum.TryParse(Type, out AlertType at))
            {
                return null;
            }

            // The details come from a throwaway typed model built the same way as in CreateAlert,
            // and nothing is stored on this object.
            switch (at)
            {
                case AlertType.HighCpuUsage:
                    var alert1 = new AlertHighCpuUsage();
                    CopyTo(alert1);
                    alert1.UpdateDetail();
                    return alert1.GetDetails();

                case AlertType.HighMemoryUsage:
                    var alert2 = new AlertHighMemoryUsage();
                    CopyTo(alert2);
                    alert2.UpdateDetail();
                    return alert2.GetDetails();

                case AlertType.LowDiskSpace:
                    var alert3 = new AlertLowDiskSpace();
                    CopyTo(alert3);
                    alert3.UpdateDetail();
                    return alert3.GetDetails();

                case AlertType.SmartNotHealthy:
                    var alert5 = new AlertSmartNotHealthy();
                    CopyTo(alert5);
                    alert5.UpdateDetail();
                    return alert5.GetDetails();

                case AlertType.AntivirusActivity:
                    var alert7 = new AlertAntivirusActivity();
                    CopyTo(alert7);
                    alert7.UpdateDetail();
                    return alert7.GetDetails();

                case AlertType.HighTemperature:
                    var alert10 = new AlertHighTemperature();
                    CopyTo(alert10);
                    alert10.UpdateDetail();
                    return alert10.GetDetails();

                case AlertType.SoftwareChanges:
                    var alert11 = new AlertSoftwareChanges();
                    CopyTo(alert11);
                    alert11.UpdateDetail();
                    return alert11.GetDetails();

                case AlertType.HardwareChanges:
                    var alert12 = new AlertHardwareChanges();
                    CopyTo(alert12);
                    alert12.UpdateDetail();
                    return alert12.GetDetails();

                case AlertType.ServiceState:
                    var alert14 = new AlertServiceState();
                    CopyTo(alert14);
                    alert14.UpdateDetail();
                    return alert14.GetDetails();

                case AlertType.WrongSystemTime:
                    var alert4 = new AlertWrongSystemTime();
                    CopyTo(alert4);
                    alert4.UpdateDetail();
                    return alert4.GetDetails();
            }
            // Reached by every parsed type without a case above, including NoAntivirus, NotUpdated
            // and ConnectionLoss, so those alerts report no details.
            return null;
        }

        /// <summary>
        /// Copies properties form the given <see cref="IAlertBase"/>
        /// </summary>
        public override void CopyFrom(IAlertBase alert)
        {
            // The base copy sets the shared fields and EndUtcTime, which falls back to
            // BeginUtcTime when the source is not an ILiveAlertBase.
            base.CopyFrom(alert);
            // The check is against the LiveAlertBase type, not ILiveAlertBase. A source that only
            // implements the interface, as LiveAlertInfo and this class do, therefore sets
            // IsLiveAlert to false.
            IsLiveAlert = alert is LiveAlertBase;
        }
    }
}
