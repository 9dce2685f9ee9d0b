using System;
using CYRORIO.Alert.Models.Base;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities.Alerts
{
    /// <summary>
    /// Contains details of a client alert
    /// </summary>
    [StatType("livealert", false, false)]
    public class LiveAlertInfo : AlertInfoBase, ILiveAlertBase, IAlertBase
    {
        /// <summary>
        /// End date and time in UTC time of the alert.
        /// If null, then the alert is active
        /// </summary>
        [Nest.Date(Name = "EndUtcTime", Format = "strict_date_optional_time")]
        public DateTime? EndUtcTime { get; set; }

        /// <summary>
        /// The base fields are checked first and any difference is returned at once; the end time
        /// is compared only after they all match.
        /// </summary>
        public override int CompareTo(IAlertBase other)
        {
            var result = base.CompareTo(other);
            if (result != 0)
                return result;

            // When other is not live, the end time is ignored, so a live alert can compare equal
            // to an archived one.
            if (other is ILiveAlertBase local)
            {
                if (EndUtcTime != local.EndUtcTime)
                    return -1;
            }

            return result;
        }

        /// <summary>
        /// Copies properties form the given <see cref="IAlertBase"/>
        /// </summary>
        public override void CopyFrom(IAlertBase alert)
        {
            base.CopyFrom(alert);

            // A non-live source has no end time, so the alert is treated as already ended at its
            // start time and never counts as active, because a null EndUtcTime means active.
            if (alert is ILiveAlertBase local)
            {
                EndUtcTime = local.EndUtcTime;
            }
            else
            {
                EndUtcTime = BeginUtcTime;
            }
        }

        /// <summary>
        /// Copies properties to the given <see cref="IAlertBase"/>
        /// </summary>
        public override void CopyTo(IAlertBase alert)
        {
            base.CopyTo(alert);

            // Non-live targets have no end-time field, so EndUtcTime is dropped when copying to
            // them; every live target, a LiveAlertInfo too, gets it.
            if (alert is ILiveAlertBase local)
            {
                local.EndUtcTime = EndUtcTime;
            }
        }
    }
}
