/*
 * Runs a memory-information task, by command or every sixty minutes, by handing each call to a
 * static shared Memory provider. Load must precede Processing, which otherwise yields null. The
 * provider keeps the Context that was current at Load, while Processing passes the Context current
 * at each call.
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

[CommandTask("MemoryCmd")]
[ScheduleEverySixtyMinutesTask(true, false, false)]
public class PluginTaskGetRuntimeMemoryInfo : PluginTaskCommon
{
    /// <summary>
    /// Built from string slots 4, 5 and 6, this type's assembly file version and 3000; the Guid
    /// constructor throws if slot 4 isn't valid GUID text.
    /// </summary>
    private readonly PluginData _pluginData =
        new(
            new Guid(StringTable.GetStringSlot4()),
            StringTable.GetStringSlot5(),
            VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetRuntimeMemoryInfo>(),
            StringTable.GetStringSlot6(),
            3000
        );
    private static Memory? _dataProvider;
    private static PluginTaskContextWrapper Context = new(new PluginTaskContext<PluginTaskGetRuntimeMemoryInfo>());

    public override PluginData PluginData => _pluginData;

    public static Memory? DataProvider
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
        // Uses slot 3 here, not the slot 5 used in PluginData, and overwrites any earlier provider
        // without unloading it.
        DataProvider = new Memory(Root.Common.CreateNew(StringTable.GetStringSlot3(), cancellationToken, Context), false);
    }

    public static void Unload()
    {
        DataProvider?.Unload();
    }
}
