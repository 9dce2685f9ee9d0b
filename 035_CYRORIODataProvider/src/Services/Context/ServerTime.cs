/*
 * Provides the host's server UTC time through IServerTime by delegating each call to the plugin
 * task context.
 */
using System;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.DataProvider.Services.Context;

public class ServerTime : IServerTime
{
    private readonly IPluginTaskContext _context;
    private readonly LoggerWrapper _logger;

    public ServerTime(LoggerWrapper logger, IPluginTaskContext context)
    {
        _context = context;
        _logger = logger;
    }

    public DateTime GetServerUtcTime() => _context.GetServerUtcTime();
}
