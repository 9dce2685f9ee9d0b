using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.DataProvider;

/// <summary>A DataProvider-style command handler: its return value becomes the result data.</summary>
public delegate object CommandHandler(Command command, Response response);
