/*
 * Formats a high temperature alert as text: a threshold line, then one line per sensor instance,
 * each showing the Celsius value alongside a Fahrenheit conversion. Threshold must be non-null
 * when GetDetails runs. TemperatureInfos starts empty, so a fresh instance yields only the
 * threshold line.
 */
using CYRORIO.Alert.Models.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.Json;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertHighTemperature : LiveAlertDetailBase<AlertHighTemperature.DetailData>
    {
        public string GetDetails()
        {
            var sb = new System.Text.StringBuilder();

            var f = ThresholdCelsiusToFahrenheit(this.Detail.Threshold.MaxTemperature);
            sb.AppendLine(string.Format(AlertStrings.Labels.TemperatureThresholdFormat(), this.Detail.Threshold.MaxTemperature, f));
            foreach(var p in this.Detail.TemperatureInfos)
            {
                var ft = ThresholdCelsiusToFahrenheit(p.CurrentTemperature);
                sb.AppendLine(string.Format(AlertStrings.Labels.TemperatureInstanceFormat(), p.InstanceName, p.CurrentTemperature, ft));
            }

            return sb.ToString();
        }


        /// <summary>
        /// Applies F = C × 9/5 + 32 and rounds to two decimals. For example, 85 gives 185 and 36.6
        /// gives 97.88. Math.Round uses round-half-to-even by default.
        /// </summary>
        private double ThresholdCelsiusToFahrenheit(double celsius)
        {
            return Math.Round((celsius * 9 / 5) + 32, 2);
        }



        public class DetailData
        {
            public class ThresholdData
            {
                
                public double MaxTemperature { get; set; }
                public TimeSpan MinDuration { get; set; }
            }
            public class TemperatureInfo
            {
                public string InstanceName { get; set; }
                public double CurrentTemperature { get; set; }
            }

            public ThresholdData Threshold { get; set; }
            public List<TemperatureInfo> TemperatureInfos { get; set; } = new();
        }
    }
}
