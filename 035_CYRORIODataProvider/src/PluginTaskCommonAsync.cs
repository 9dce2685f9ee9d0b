using CYRORIO.DataProvider.Services;

namespace CYRORIO.DataProvider
{
    /// <summary>
    /// Common base class for plugins. <br/>
    /// Use this class, or <see cref="PluginTaskCommonAsyncImpl{T}" />, if sinchronous execution methods is not enougth.
    /// Use <see cref="PluginTask{T}" /> otherwise.
    /// </summary>
    /// <typeparam name="T"><see cref="IPluginServiceProvider" /> type.</typeparam>
    public abstract class PluginTaskCommonAsync<T> : PluginTaskCommonAsyncImpl<T>
        where T : IPluginServiceProvider, new()
    {
    }
}
