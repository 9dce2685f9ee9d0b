/*
 * Runs as a plugin task, started by command or every sixty minutes, and hands all of its work to a
 * shared HyperV data provider. The host calls SetContext to replace the default context wrapper.
 * Load then builds the provider from the service name and whatever wrapper is current, so
 * SetContext must come first for the provider to see it. Processing forwards each run to the
 * provider, and Unload releases it. Provider and wrapper are static, so every instance shares
 * them.
 */
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.DataProvider;
using CYRORIO.Plugins.Shared.HyperV;
using CYRORIO.Root;

namespace CYRORIO.Plugin.HyperV;

[CommandTask("HyperVCmd")]
[ScheduleEverySixtyMinutesTask(true, false, false)]
public class PluginTaskGetHyperVInfo : PluginTaskCommon
{
    /// <summary>
    /// Identity comes from the string table plus this assembly's file version, built once per
    /// instance.
    /// </summary>
    private readonly PluginData pluginData = new(new(Support.StringTable.GetPluginGuid()), Support.StringTable.GetDisplayName(), VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetHyperVInfo>(), Support.StringTable.GetDescription(), 3000);
    public override PluginData PluginData => pluginData;

    private static CYRORIO.Plugins.Shared.HyperV.HyperV? dataProvider;
    public static CYRORIO.Plugins.Shared.HyperV.HyperV? DataProvider { get => dataProvider; set => dataProvider = value; }
    private static PluginTaskContextWrapper contextWrapper = new(new PluginTaskContext<PluginTaskGetHyperVInfo>());
    /// <summary>
    /// 執行環境初始化通知
    /// </summary>
    /// <param name="context"></param>
    public static void SetContext(object context) => contextWrapper = new PluginTaskContextWrapper(context);
    /// <summary>
    /// 插件執行插件部分的
    /// </summary>
    /// <param name="cancellationToken"></param>
    public static void Load(CancellationToken cancellationToken)
    {
        // Replaces any earlier provider without unloading it.
        DataProvider = new CYRORIO.Plugins.Shared.HyperV.HyperV(Common.CreateNew(Support.StringTable.GetServiceName(), cancellationToken, contextWrapper), false);
    }

    public override async Task<PluginTaskResult?> Processing(string[]? args = null, CancellationToken cancellationToken = default)
    {
        // Yields null, not a result, while Load has not run or after the provider was never set.
        return DataProvider?.Processing(this, cancellationToken, args, contextWrapper);
    }

    /// <summary>
    /// 插件卸載器
    /// </summary>
    public static void Unload()
    {
        DataProvider?.Unload();
    }
}
