using System;
using System.Threading;
using System.Threading.Tasks;
using App.Text;
using CYRORIO.DataProvider;
using CYRORIO.macOS.Plugins.Shared;
using CYRORIO.Plugin.Base.Attributes;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Root;

namespace CYRORIO.macOS.Plugins.EventLog;

/// <summary>
/// Description for PluginTaskBashScript.
/// </summary>
[CommandTask("BashCmd")]
public class PluginTaskBashScript : PluginTaskCommon
{
    #region Fields   readonly (Declarative syntax)

    /// <summary>
    /// new Guid throws if the second table entry is not a GUID string, so constructing the task
    /// fails.
    /// </summary>
    private readonly PluginData _pluginData = new PluginData(new Guid(StringTable.GetSecondEntry()), 
                                                             StringTable.GetFirstEntry(),
                                                             VersionHelper.GetAssemblyFileVersionOfType<PluginTaskBashScript>(),
                                                             StringTable.GetThirdEntry(),
                                                             3000);

    #endregion

    #region Interface of Plugin task

    /// <summary>
    /// An interface to acquire the data and process it to produce results.
    /// </summary>
    /// <param name="args">The arguments of processing</param>
    /// <param name="cancellationToken">Cancellation token</param>
    public override async Task<PluginTaskResult> Processing(string[] args = null, CancellationToken cancellationToken = default) =>
                                                      DataProvider?.Processing(this, cancellationToken,
                                                                               args,
                                                                               _context);
    #endregion

    #region Interface of Plugin common

    /// <summary>
    /// Get the data of the plugin
    /// </summary>
    public override PluginData PluginData => _pluginData;

    #endregion

    /// <summary>
    /// Plugin data provider
    /// </summary>
    public static BashScript DataProvider { get; set; }

    #region Static

    #region Defined variants

    /// <summary>
    /// One wrapper is shared by every instance. SetContext replaces it, and Processing passes
    /// whichever wrapper is current on each call.
    /// </summary>
    private static PluginTaskContextWrapper _context = new PluginTaskContextWrapper(new PluginTaskContext<PluginTaskBashScript>());

    #endregion

    /// <summary>
    /// Global method for setting a task context
    /// </summary>
    /// <param name="context"></param>
    public static void SetContext(object context) => _context = new PluginTaskContextWrapper(context);

    /// <summary>
    /// Global method for loading the plugin
    /// </summary>
    public static void Load(CancellationToken cancellationToken)
    {
        // The provider's Common captures the wrapper current at load time, so SetContext must run
        // before Load for the provider and Processing to share the same context.
        DataProvider = new BashScript(Root.Common.CreateNew(StringTable.GetFirstEntry(), cancellationToken, _context), false);
    }

    /// <summary>
    /// Global method for unloading the plugin
    /// </summary>
    public static void Unload()
    {
        // Before Load, or after Load has failed, DataProvider is null and this does nothing.
        DataProvider?.Unload();
    }

    #endregion
}
