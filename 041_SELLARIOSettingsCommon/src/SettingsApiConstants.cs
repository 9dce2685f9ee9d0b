/*
 * Route strings for the settings API. A private "api" root is joined with the public, internal,
 * provider and app audience segments, and custom settings have literal routes under "api/custom".
 * The file also holds endpoint segments such as data, metadata, list and file, and a set of group
 * names. Several group names carry {product} and {type} placeholders in route-template brace form,
 * while the Api*Route constants carry none.
 */
namespace SELLARIO.Settings.Common
{
    public static class SettingsApiConstants
    {
        private const string ApiRoute = "api";

        public const string PublicRoute = "public";

        public const string InternalRoute = "internal";

        public const string ProviderRoute = "provider";

        public const string AppRoute = "app";

        /// <summary>
        /// Const concatenation is folded at compile time, so this equals "api/app". The other
        /// Api*Route constants follow the same pattern.
        /// </summary>
        public const string ApiAppRoute = ApiRoute + "/" + AppRoute;

        public const string ApiInternalRoute = ApiRoute + "/" + InternalRoute;

        public const string ApiProviderRoute = ApiRoute + "/" + ProviderRoute;

        public const string ApiPublicRoute = ApiRoute + "/" + PublicRoute;

        public const string ComputerRoute = "computer";

        public const string CompanyRoute = "company";

        public const string GlobalRoute = "global";

        public const string ProfileRoute = "profile";

        /// <summary>
        /// The custom routes are written as full literals rather than built from ApiRoute, so
        /// changing ApiRoute does not move them.
        /// </summary>
        public const string CustomRoute = "api/custom";

        public const string ProviderCustomRoute = "api/custom/provider";

        public const string ProviderCustomComputerRoute = "api/custom/provider/computer";

        public const string ProviderCustomGlobalRoute = "api/custom/provider/global";

        public const string ProviderCustomProfileRoute = "api/custom/provider/profile";

        public const string ProviderCustomCompanyRoute = "api/custom/provider/company";

        public const string PublicCustomComputerRoute = "api/custom/public";

        public const string AppCustomRoute = "api/custom/app";

        public const string Copy = "copy";

        public const string Data = "data";

        public const string Metadata = "metadata";

        public const string List = "list";

        public const string AllData = "alldata";

        public const string AllMetadata = "allmetadata";

        public const string File = "file";

        public const string Text = "text";

        public const string Exists = "exists";

        public const string AlertSettings = "alertsettings";

        public const string ConnectWiseSettings = "connectwisesettings";

        public const string CyrorioProductName = "cyrorio";

        /// <summary>
        /// These two constants hold the same values as GlobalRoute and CompanyRoute, but they are
        /// separate constants.
        /// </summary>
        public const string GlobalProductCustomSettings = "global";

        public const string CompanyProductCustomSettings = "company";
        
        public const string ProviderGroupName = "provider";

        public const string InternalGroupName = "internal";

        public const string AppGroupName = "app";

        public const string PublicGroupName = "public";

        /// <summary>
        /// The braces are literal text in this constant, and nothing here substitutes a product or
        /// type.
        /// </summary>
        public const string PublicProductGroupName = "custom/public/{product}/{type}";

        public const string AppProductGroupName = "custom/app/{product}/{type}";

        /// <summary>
        /// Unlike the other custom group names, this provider group name has no {product} or {type}
        /// placeholders.
        /// </summary>
        public const string ProviderProductGroupName = "custom/provider";

        public const string ProviderProductComputerGroupName = "custom/provider/computer/{product}/{type}";

        public const string ProviderProductCompanyGroupName = "custom/provider/company/{product}/{type}";

        public const string ProviderProductGlobalGroupName = "custom/provider/global/{product}/{type}";

        public const string ProviderProductProfileGroupName = "custom/provider/profile/{product}/{type}";
    }
}
