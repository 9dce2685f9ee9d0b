/*
 * Carries the data for a not-updated alert. It holds a threshold with only a minimum duration and
 * defines no detail text formatting.
 */
using CYRORIO.Alert.Models.Base;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertNotUpdated : LiveAlertDetailBase<AlertNotUpdated.DetailData>
    {
        public class DetailData
        {
            public class ThresholdData
            {
                public TimeSpan MinDuration { get; set; }


            }
            public ThresholdData DataThreshold { get; set; }
        }
    }
}
