/*
 * Runs event-log collection as a plugin task, started by command or hourly schedule, by passing
 * each run to one static event-log provider shared by all instances. Load must run first, since
 * until then Processing and Unload find no provider and do nothing.
 */
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugins.Shared.EventLogNS;
using CYRORIO.Root;

namespace CYRORIO.Plugin.EventLogNS;

[CommandTask("EventLogCmd")]
[ScheduleEverySixtyMinutesTask(true, false, false)]
public class PluginTaskGetEventLogInfo : CYRORIO.DataProvider.PluginTaskCommon
{
    public PluginTaskGetEventLogInfo()
    {
    }

    private readonly PluginData _pluginData = new(Guid.Parse(__Plugin.PluginGUID), __Plugin.PluginName, CYRORIO.DataProvider.VersionHelper.GetAssemblyFileVersionOfType<PluginTaskGetEventLogInfo>(),  __Plugin.__AgentType, 3000);


    public override PluginData PluginData => _pluginData;


    /// <summary>
    /// Static, so SetContext swaps the context for every instance; Load captures whichever context
    /// is current.
    /// </summary>
    private static PluginTaskContextWrapper? _context = new(
        new PluginTaskContext<PluginTaskGetEventLogInfo>());


    private static Plugins.Shared.EventLogNS.EventLog? _dataProvider;
    public static Plugins.Shared.EventLogNS.EventLog? DataProvider { get => _dataProvider; set => _dataProvider = value; }

    public static void SetContext(object context)
    {
        _context = new PluginTaskContextWrapper(context);
    }

    public static void Load(CancellationToken cancellationToken)
    {
        // Each call builds a new provider and replaces any earlier one.
        DataProvider = new(Common.CreateNew(__Plugin.PluginName, cancellationToken, _context), false);
    }


    public override async Task<PluginTaskResult> Processing(String?[]? args = null,
        CancellationToken cancellationToken = default)
    {
        // Passes the current context on every run, so a later SetContext affects processing.
        return (DataProvider as global::CYRORIO.DataProvider.DataProvider)?.Processing(this, cancellationToken, args, _context)!;
    }

    /// <summary>
    /// DataProvider is left set after unloading.
    /// </summary>
    public static void Unload()
    {
        (DataProvider as global::CYRORIO.DataProvider.DataProvider)?.Unload();
    }
}
