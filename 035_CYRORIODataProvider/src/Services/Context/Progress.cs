/*
 * A Response subtype whose type name labels progress messages on the async channel.
 */
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.DataProvider.Services.Context;

public class Progress : Response
{
    public Progress()
    {
    }
}
