/*
 * Command ID strings for installing, uninstalling and listing software, including winget-based
 * install, update and search, with separate async variants. They are const, so they are compiled
 * into callers. Nothing here registers them as passive, so Permissions.IsActiveCommand treats each
 * one as active unless some method calls RegAsPassive for it.
 */
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.Plugin.Commands.CommandsPlugins
{
    public static class SoftwareCommandID
    {
        public const string InstallProduct = "InstallProduct";
        public const string InstallProductSimple = "InstallProductSimple";
        public const string UninstallProduct = "UninstallProduct";
        public const string UninstallSeveralProducts = "UninstallSeveralProducts";
        public const string CanUninstallProduct = "CanUninstallProduct";
        public const string GetInstalledSoftwareList = "GetInstalledSoftwareList";
        public const string GetInstalledSoftwareListPerUser = "GetInstalledSoftwareListPerUser";
        public const string GetInstalledSoftwareListPerMachine = "GetInstalledSoftwareListPerMachine";
        public const string InstallSoftwareUsingWinget = "InstallSoftwareUsingWinget";
        public const string UpdateSoftwareUsingWinget = "UpdateSoftwareUsingWinget";
        public const string SearchSoftwareUsingWinget = "SearchSoftwareUsingWinget";
        public const string SearchSoftwareUsingWingetAsync = "SearchSoftwareUsingWingetAsync";
        public const string InstallSoftwareUsingWingetAsync = "InstallSoftwareUsingWingetAsync";
    }
}
