/*
 * Turns the hardware change entries held in Detail into a multi-line text block, with one group of
 * lines per entry. GetDetails walks HardwareChangesInfos in list order. For every entry it writes
 * the name and the action. It adds manufacturer, PnP class and PnP device id lines only when those
 * values contain non-whitespace text.
 */
using CYRORIO.Alert.Models.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertHardwareChanges : AlertDetailBase<AlertHardwareChanges.DetailData>
    {
        public string GetDetails()
        {
            var sb = new System.Text.StringBuilder();

            foreach(var p in this.Detail.HardwareChangesInfos)
            {
                sb.AppendLine(p.Name);
                // Optional fields that are null or whitespace-only are dropped entirely rather
                // than printed after an empty label.
                if(!string.IsNullOrWhiteSpace(p.Manufacturer))
                {
                    sb.AppendLine(AlertStrings.Labels.ManufacturerLabel() + p.Manufacturer);
                }

                if (!string.IsNullOrWhiteSpace(p.PnpClass))
                {
                    sb.AppendLine(AlertStrings.Labels.PnpClassLabel() + p.PnpClass);
                }

                if(!string.IsNullOrWhiteSpace(p.PnpDeviceID))
                {
                    sb.AppendLine(AlertStrings.Labels.PnpDeviceIdLabel() + p.PnpDeviceID);
                }
                // Action is appended unconditionally, so a null action still produces a line
                // holding only the label.
                sb.AppendLine(AlertStrings.Labels.ActionLabel() + p.Action);
            }

            return sb.ToString();
        }
        public class DetailData
        {
            public class HardwareChangesInfo
            {
                public string Name { get; set; }
                public string Manufacturer { get; set; }
                public string PnpClass { get; set; }
                public string PnpDeviceID { get; set; }
                public string Action { get; set; }
            }
            /// <summary>
            /// Initialized empty, so a fresh instance yields an empty string from GetDetails.
            /// </summary>
            public List<HardwareChangesInfo> HardwareChangesInfos { get; set; } = new();

        }
    }
}
