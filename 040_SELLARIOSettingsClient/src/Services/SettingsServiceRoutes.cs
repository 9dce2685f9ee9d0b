using System;
using System.Linq;
using SELLARIO.Settings.Common;

namespace SELLARIO.Settings.Client.Services
{
    /// <summary>
    /// Maps the settings client's calls to the service routes of SettingsApiConstants:
    /// custom settings under "{scope}/{product}/{type}/{data|metadata}", the header alert profile
    /// under "api/public/alertsettings/profile". Filters go in the query; nulls and the
    /// Undefined (0) enum values are left out.
    /// </summary>
    public static class SettingsServiceRoutes
    {
        public static string Custom(string scopeRoute, string product, string settingsType, string action)
        {
            return $"{scopeRoute}/{Uri.EscapeDataString(product)}/{Uri.EscapeDataString(settingsType)}/{action}";
        }

        public static string HeaderAlertProfile => $"{SettingsApiConstants.ApiPublicRoute}/{SettingsApiConstants.AlertSettings}/{SettingsApiConstants.ProfileRoute}";

        public static string WithQuery(string route, params (string Name, object Value)[] query)
        {
            var pairs = query
                .Where(p => p.Value != null && !(p.Value is Enum e && Convert.ToInt32(e) == 0))
                .Select(p => p.Name + "=" + Uri.EscapeDataString(p.Value.ToString()));
            var text = string.Join("&", pairs);
            return text.Length == 0 ? route : route + "?" + text;
        }
    }
}
