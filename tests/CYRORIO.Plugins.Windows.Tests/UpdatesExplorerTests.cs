using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Root;
using Xunit;

namespace CYRORIO.Plugins.Windows.Tests;

public class UpdatesExplorerTests
{
    [Fact]
    public void Map_refresh_without_the_update_agent_leaves_an_error_status_the_summary_reads()
    {
        using var cts = new CancellationTokenSource();
        File.Delete(CommonPaths.UpdatesStatusFile);
        var common = Common.CreateNew("update", cts.Token, new PluginTaskContextWrapper(new PluginTaskContext<CYRORIO.DataProvider.PluginTaskCommon>()));

        // Init starts the refresh thread; its first map refresh runs at once.
        var explorer = new UpdatesExplorer.UpdatesExplorer(common);
        var end = DateTime.UtcNow.AddSeconds(30);
        while (explorer.GetStatus().SearchStatus != Status.CompletedError)
        {
            Assert.True(DateTime.UtcNow < end, "no refresh result");
            Thread.Sleep(100);
        }
        cts.Cancel();

        // The wuauserv check goes through ServiceController, which throws off Windows.
        Assert.Throws<PlatformNotSupportedException>(() => explorer.ServiceIsPresent());
        // Read as the summary's update collector reads it.
        var status = common.Deserialize<UpdatesExplorer.UpdateStatus>(File.ReadAllText(CommonPaths.UpdatesStatusFile));
        Assert.Equal(Status.CompletedError, status.SearchStatus);
        Assert.Contains("The Windows Update Agent is not available.", status.SearchError);
    }
}
