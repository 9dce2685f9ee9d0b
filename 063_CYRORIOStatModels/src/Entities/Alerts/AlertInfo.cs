/*
 * Records a client alert under the "alert" stat type, and its typed CompareTo only reports whether
 * two alerts differ.
 */
using System;
using CYRORIO.Stat.Models.Attributes;

namespace CYRORIO.Stat.Models.Entities.Alerts
{
    /// <summary>
    /// Contains details of a client alert
    /// </summary>
    [StatType("alert", false, false)]
    public class AlertInfo : AlertInfoBase, IComparable<AlertInfo>
    {
        public virtual int CompareTo(AlertInfo other)
        {
            if (other == null)
                return 0;

            // If any of these seven fields differs the result is -1, so it never orders alerts; a
            // full match or a null other gives 0.
            if (AlertId != other.AlertId
                || Type != other.Type
                || State != other.State
                || Title != other.Title
                || Message != other.Message
                || Data != other.Data
                || BeginUtcTime != other.BeginUtcTime)
                return -1;

            return 0;
        }
    }
}
