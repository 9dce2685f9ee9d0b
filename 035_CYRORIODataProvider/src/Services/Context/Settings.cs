/*
 * A read-only indexer that looks up a setting by key in the plugin task context, passing the key
 * through unchanged.
 */
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Plugin.Base.Wrappers;

namespace CYRORIO.DataProvider.Services.Context;

public class Settings : ISettings
{
    private readonly IPluginTaskContext _context;
    private readonly LoggerWrapper _logger;

    public Settings(LoggerWrapper logger, IPluginTaskContext context)
    {
        _context = context;
        _logger = logger;
    }

    public string this[string index] => _context.GetSettingValue(index);
}
