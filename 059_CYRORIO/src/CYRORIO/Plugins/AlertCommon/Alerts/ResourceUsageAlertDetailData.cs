/*
 * Holds the details of a resource-usage alert that are serialized into its data: the threshold,
 * the overall usage, the listed and selected processes, and a count and a usage total for
 * processes beyond the listed ones.
 */
using System;

namespace CYRORIO.Plugins.AlertCommon.Alerts;
public class ResourceUsageAlertDetailData
{
	public ThresholdData Threshold { get; set; }
	public int UsagePercent { get; set; }
	public ProcessData[] Processes { get; set; }
	public ProcessData[] SelectedProcesses { get; set; }
	public OtherProcessesData OtherProcesses { get; set; }

	public class ThresholdData
	{
		public int MaxUsagePercent { get; set; }
		public TimeSpan MinDuration { get; set; }
	}

	public class ProcessData
	{
		public string ProcessName { get; set; }
		public string ProcessDescription { get; set; }
		public int UsagePercent { get; set; }
		public int MaxUsagePercent { get; set; }
	}

	public class OtherProcessesData
	{
		public int UsagePercent { get; set; }
		public int Count { get; set; }
	}
}
