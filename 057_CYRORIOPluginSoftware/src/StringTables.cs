// Stands in for the product's hidden string holder v.af: it is not decoded; each value is the member's own name,
// as in 043's StringTables.cs, except the plugin name, the stat type of its result (the agent pools the report under
// it), and the two plugin ids, GUIDs made for this tree.
namespace v
{
    internal static class af
    {
        internal static string Plugin_SoftwareInventory_Services => "42a5c3eb-64ae-4bc8-8f5b-432b7e427baf";
        internal static string Plugin_SoftwareInventory_ServicesEx => "d358676b-3bb8-45fa-83f1-9b84a12f100c";
        internal static string CYRORIOSoftware => CYRORIO.Stat.Models.StatTypes.Software;
        internal static string PluginGetSoftwareInfoSeveralProduct => nameof(PluginGetSoftwareInfoSeveralProduct);
        internal static string SeveralProductExcludedPackagesLiteral => nameof(SeveralProductExcludedPackagesLiteral);
        internal static string GetInstalledSoftwareList => nameof(GetInstalledSoftwareList);
        internal static string WinGetSoftwareRecords => nameof(WinGetSoftwareRecords);
        internal static string QueryWinGetInstalledPackageFailed => nameof(QueryWinGetInstalledPackageFailed);
        internal static string en_US => nameof(en_US);
        internal static string ja_JP => nameof(ja_JP);
    }
}

namespace CYRORIO.Plugin.Software
{
    /// <summary>
    /// Messages InstallProduct reports while downloading and checking an installer.
    /// </summary>
    internal static class SoftwareStrings
    {
        internal const string SOFTWARE_PROVIDER_HTTPCLIENT_NAME = "SoftwareProvider";
        internal const string DOWNLOADING = "Downloading ";
        internal const string ELLIPSIS = "...";
        internal const string DOWNLOADING_FAILED1 = "Downloading ";
        internal const string DOWNLOADING_FAILED2 = " failed: ";
        internal const string DOWNLOADING_FAILED3 = " (";
        internal const string DOWNLOADING_FAILED4 = ")";
        internal const string DOWNLOADING_FAILED_NO_DATA1 = "No data downloaded from ";
        internal const string TEMP_FOLDER_NAME_FORMAT = "N";
        internal const string INVALID_LENGTH1 = "Invalid length: expected ";
        internal const string INVALID_LENGTH2 = ", got ";
        internal const string INVALID_HASH1 = "Invalid SHA-256: expected ";
        internal const string VERIFY_SHA256_begin = "Verifying SHA-256 of ";
        internal const string VERIFY_SHA256_end = " bytes";
        internal const string REMOVING_FOLDER_warning = "Can't remove folder ";
    }
}
