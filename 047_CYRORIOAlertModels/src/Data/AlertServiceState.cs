/*
 * Formats the service state changes held in Detail as text, one group per entry in
 * ServiceChangesInfos in list order. Each named entry prints its full name, a service name line,
 * an optional description line and an action line.
 */
using CYRORIO.Alert.Models.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.Json;

namespace CYRORIO.Alert.Models.Data
{
    public class AlertServiceState : AlertDetailBase<AlertServiceState.DetailData>
    {
        public string GetDetails()
        {
            var sb = new System.Text.StringBuilder();

            foreach (var p in this.Detail.ServiceChangesInfos)
            {
                // Entries with a blank Name are skipped even when FullName is set, so Name gates
                // the whole group.
                if (!string.IsNullOrWhiteSpace(p.Name))
                {
                    sb.AppendLine(p.FullName);
                    sb.AppendLine(AlertStrings.Labels.ServiceNameLabel() + p.Name);
                    if (!string.IsNullOrWhiteSpace(p.Description))
                    {
                        sb.AppendLine(AlertStrings.Labels.ServiceDescriptionLabel() + p.Description);
                    }
                    // The action line is always written for a named entry, even when Action is
                    // empty.
                    sb.AppendLine(AlertStrings.Labels.ActionLabel() + p.Action);
                }
            }

            return sb.ToString();
        }
        public class DetailData
        {
            public class ServiceStateInfo
            {
                public string Name { get; set; }
                public string FullName { get; set; }
                public string Description { get; set; }
                public string Action { get; set; }
            }
            /// <summary>
            /// Initialized empty, so a fresh instance produces an empty string.
            /// </summary>
            public List<ServiceStateInfo> ServiceChangesInfos { get; set; } = new();

        }
    }
}
