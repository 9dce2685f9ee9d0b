/*
 * Asks the schedule task manager to force a run of the plugin's scheduled task, identified by
 * plugin name, and logs the call.
 */
using System;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.DataProvider.Services.Context;

public class ScheduleEnforcer : IScheduleEnforcer
{
    private readonly LoggerWrapper _logger;
    private readonly IScheduleTaskManager _scheduleTaskManager;
    private readonly PluginData _pluginData;

    public ScheduleEnforcer(LoggerWrapper logger, IScheduleTaskManager scheduleTaskManager, PluginData pluginData)
    {
        _logger = logger;
        _scheduleTaskManager = scheduleTaskManager;
        _pluginData = pluginData;
    }

    public void Enforce()
    {
        try
        {
            _logger.LogDebug("IScheduleTaskManager.Force(" + _pluginData.Name + ") called");
            _scheduleTaskManager.Force(_pluginData.Name);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "IScheduleTaskManager.Force(" + _pluginData.Name + ") failed: " + e.Message);
        }
    }
}
