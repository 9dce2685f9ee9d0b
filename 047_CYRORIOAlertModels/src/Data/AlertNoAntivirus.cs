/*
 * Carries the data for an alert about a missing antivirus. It holds only a threshold with a
 * minimum duration and defines no GetDetails text formatter, unlike the usage alerts.
 */
using CYRORIO.Alert.Models.Base;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertNoAntivirus : LiveAlertDetailBase<AlertNoAntivirus.DetailData>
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
