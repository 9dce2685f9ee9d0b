/*
 * Runs a runtime-information task, by command or every sixty minutes, by handing each call to a
 * static shared Runtime provider. Load must run before Processing, which otherwise yields null.
 * The provider keeps the Context that was current at Load, while each Processing call passes the
 * Context current at that call.
 */
using CYRORIO.DataProvider;
using CYRORIO.macOS.Plugin.Runtime;
using CYRORIO.macOS.Plugins.Shared;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using ResourceStrings;

namespace CYRORIO.macOS.Plugin.Runtime;

[CommandTask("RuntimeCmd")]
[ScheduleEverySixtyMinutesTask(true, false, false)]
public class PluginTaskGetRuntimeInfo : PluginTaskCommon
{
    /// <summary>
    /// Built once per instance from string slots 1, 0 and 2, this type's assembly file version and
    /// 300; the Guid constructor throws if slot 1 isn't valid GUID text.
    /// </summary>
    private readonly PluginData _pluginData =
        new(
            new Guid(StringTable.GetStringSlot1()),
            StringTable.GetStringSlot0(),
            VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetRuntimeInfo>(),
            StringTable.GetStringSlot2(),
            300
        );
    private static Plugins.Shared.Runtime? _dataProvider;
    private static PluginTaskContextWrapper Context = new(new PluginTaskContext<PluginTaskGetRuntimeInfo>());

    public override PluginData PluginData => _pluginData;

    public static Plugins.Shared.Runtime? DataProvider
    {
        get => _dataProvider;
        set => _dataProvider = value;
    }

    public static void SetContext(object context)
    {
        Context = new PluginTaskContextWrapper(context);
    }

#pragma warning disable CS1998
    public override async Task<PluginTaskResult> Processing(string[]? args = null, CancellationToken cancellationToken = default)
    {
        return DataProvider?.Processing(this, cancellationToken, args, Context);
    }
#pragma warning restore CS1998

    public static void Load(CancellationToken cancellationToken)
    {
        // Overwrites any earlier provider without unloading it.
        DataProvider = new Plugins.Shared.Runtime(Root.Common.CreateNew(StringTable.GetStringSlot0(), cancellationToken, Context), false);
    }

    public static void Unload()
    {
        DataProvider?.Unload();
    }
}
