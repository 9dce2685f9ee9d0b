/*
 * Exposes a software-information command task that hands all work to one static Software provider
 * shared by every instance. SetContext replaces the static context wrapper, so it has to run
 * before Load for the provider to receive it. Load builds the provider. Processing and Unload then
 * forward to it, and both do nothing if Load never ran.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Labels;
using CYRORIO.DataProvider;
using CYRORIO.macOS.Plugins.Shared;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Root;

namespace CYRORIO.macOS.Plugin.Software;

[CommandTask("SoftwareCmd")]
[ScheduleEverySixtyMinutesTask(true, false, false)]
public class PluginTaskGetSoftwareInfo : PluginTaskCommon
{
	/// <summary>
	/// The second label is parsed as a Guid, so the text it decodes to must be in GUID format, or
	/// construction throws.
	/// </summary>
	private readonly PluginData f = new(new Guid(LabelTable.GetSecondLabel()), LabelTable.GetFirstLabel(), VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetSoftwareInfo>(), LabelTable.GetThirdLabel(), 3000);

	// backing field must not be readonly
	private static global::CYRORIO.macOS.Plugins.Shared.Software g;

	private static PluginTaskContextWrapper e = new PluginTaskContextWrapper(new PluginTaskContext<PluginTaskGetSoftwareInfo>());

	public override PluginData PluginData => f;

	public static global::CYRORIO.macOS.Plugins.Shared.Software DataProvider
	{
		get
		{
			return g;
		}
		set
		{
			g = value;
		}
	}

	public static void SetContext(object context)
	{
		e = new PluginTaskContextWrapper(context);
	}

	public static void Load(CancellationToken cancellationToken)
	{
		// Replaces any earlier provider without unloading it.
		DataProvider = new global::CYRORIO.macOS.Plugins.Shared.Software(global::CYRORIO.Root.Common.CreateNew(LabelTable.GetFirstLabel(), cancellationToken, e), false);
	}

	public override async Task<PluginTaskResult> Processing(string[] args = null, CancellationToken cancellationToken = default(CancellationToken))
	{
		// Yields null when Load has not created a provider yet.
		return DataProvider?.Processing(this, cancellationToken, args, e);
	}

	public static void Unload()
	{
		DataProvider?.Unload();
	}
}
