/*
 * Makes the base class's SetAsyncMode public and adds a parameterless overload that turns async
 * mode on.
 */
using CYRORIO.Plugin.Base.Models;

namespace CYRORIO.DataProvider;

public abstract class PluginTaskCommon : PluginTaskBase
{
    public new void SetAsyncMode(bool value)
    {
        base.SetAsyncMode(value);
    }

    public void SetAsyncMode() => SetAsyncMode(true);
}
