/*
 * Defines the detail payload of a connection-loss alert, which carries only an optional threshold
 * holding a minimum duration.
 */
using CYRORIO.Alert.Models.Base;
using System;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertConnectionLoss : AlertDetailBase<AlertConnectionLoss.DetailData>
    {
        public class DetailData
        {
            public class ThresholdData
            {
                public TimeSpan MinDuration { get; set; }
            }

            public ThresholdData? DataThreshold { get; set; }
        }
    }
}
