/*
 * Defines the names of two mutual-exclusion lock groups, one for install and uninstall and one for
 * search.
 */
namespace CYRORIO.Plugin.Software;

public class PluginConcurrencyGroups
{
    public const string InstallUninstallExclusiveLockName = "Install-Uninstall Mutual Exclusive Group";
    public const string SearchExclusiveLockName = "Search Mutual Exclusive Group";
}
