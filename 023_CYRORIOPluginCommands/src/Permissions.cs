/*
 * Process-wide access control for commands, kept in static properties. The static constructor
 * calls ReadCommands, which invokes every Command-marked method so that each registers its ID as
 * passive or audited. Check then combines those lists, the read-only and PowerShell settings and
 * the caller's PrivateData to allow or reject a command.
 */
using CYRORIO.Plugin.Commands.CommandsPlugins;
using CYRORIO.Plugin.Commands.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace CYRORIO.Plugin.Commands
{
    public static class Permissions
    {
        public static string ReadOnly { get; set; } = bool.TrueString;
        public static string AllowPowerShell { get; set; } = bool.FalseString;
        public static string Scope_SELLARIO_RM_ACCESS { get; set; } = "sellario_rm_access";
        public static string Role_PROVIDER { get; set; } = "provider";
        public static string Role_SUPER_ADMIN { get; set; } = "super_admin";
        public static string Role_SUB_ADMIN { get; set; } = "sub_admin";
        /// <summary>
        /// These lists hold bare IDs with no plugin name, so registering "GetInfo" as passive makes
        /// every plugin's "GetInfo" passive. Property initializers run before the static
        /// constructor body, so the lists already exist when ReadCommands triggers registrations.
        /// </summary>
        public static List<string> PassiveIdList { get; set; } = new List<string>();
        public static List<string> AuditIdList { get; set; } = new List<string>();

        static Permissions()
        {
            ReadCommands();
        }

        /// <summary>
        /// Each invoked method receives each parameter's default value or null, and its return
        /// value is discarded; what remains is the registration done inside the method. Because
        /// this runs from the static constructor, a failed Assembly.Load surfaces as a
        /// TypeInitializationException.
        /// </summary>
        public static void ReadCommands()
        {
            var types = Assembly.Load("CYRORIO.Plugins.Commands").GetTypes();
            foreach (var t in types)
            {
                var attrs = t.GetCustomAttributes();
                foreach (var attr in attrs)
                {
                    if (attr is CommandClassAttribute)
                    {
                        foreach (var m in t.GetMethods())
                        {
                            foreach (var x in m.GetCustomAttributes())
                            {
                                if (x is CommandAttribute)
                                {
                                    var p = new List<object>();
                                    foreach (var param in m.GetParameters())
                                    {
                                        if (param.HasDefaultValue)
                                            p.Add(param.DefaultValue);
                                        else
                                            p.Add(null);
                                    }
                                    m.Invoke(null, p.ToArray());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty flag restores the read-only default "True". Any other text is stored as
        /// given, and only a case-insensitive "true" counts as read-only.
        /// </summary>
        public static void SetReadOnly(string flag)
        {
            if (string.IsNullOrEmpty(flag)) { ReadOnly = bool.TrueString; return; }
            ReadOnly = flag;
        }

        public static void SetAllowPowerShell(string flag)
        {
            if (string.IsNullOrEmpty(flag)) { AllowPowerShell = bool.FalseString; return; }
            AllowPowerShell = flag;
        }

        public static bool IsReadOnlySettings()
        {
            return ReadOnly?.ToLower() == bool.TrueString.ToLower();
        }

        public static bool IsAllowPowerShellSettings()
        {
            return AllowPowerShell?.ToLower() == bool.TrueString.ToLower();
        }

        /// <summary>
        /// Any ID not registered as passive counts as active, including IDs never seen before.
        /// </summary>
        public static bool IsActiveCommand(string commandId)
        {
            return !Permissions.PassiveIdList.Contains(commandId);
        }


        /// <summary>
        /// Checks run in a fixed order. Debug mode skips everything. Read-only mode rejects active
        /// commands with ReadOnlyException. The "powershellterminal" plugin, compared
        /// case-insensitively, is rejected unless PowerShell is allowed. Only after these do the
        /// privateData checks run.
        /// </summary>
        public static void Check(string commandId, string pluginName, PrivateData privateData, bool debugMode)
        {
            if (debugMode) return;

            if (IsReadOnlySettings() & IsActiveCommand(commandId))
                throw new ReadOnlyException("");

            if (pluginName.ToLower() == "powershellterminal".ToLower() & !IsAllowPowerShellSettings())
                throw new PowerShellNotAllowedException("");

            bool err = false;
            string msg;

            // Every failed condition is appended to msg before a single AccessDeniedException is
            // thrown, so the inner message lists all reasons. An active command needs the provider
            // or sub_admin role, no super_admin role, the rm access scope when RmAccess is set,
            // ActiveCommand set, and PSCommand set for the PowerShell plugin.
            if (IsActiveCommand(commandId))
            {
                msg = " Access denied for the active command " + commandId + " because: ";
                if (privateData == null) { msg += " Private data is null; "; throw new AccessDeniedException("Not enough access rights", new Exception(msg)); }
                if (!(privateData.Roles.Contains(Role_PROVIDER) | privateData.Roles.Contains(Role_SUB_ADMIN))) { msg += " Roles not contains \"provider\" or \"sub_admin\"; "; err = true; }
                if (privateData.Roles.Contains(Role_SUPER_ADMIN)) { msg += " Roles contains \"super_admin\"; "; err = true; }
                if (privateData.RmAccess & !privateData.Scopes.Contains(Scope_SELLARIO_RM_ACCESS)) { msg += " RmAccess flag is true and Scopes is not contains \"sellario_rm_access\"; "; err = true; }
                if (!privateData.ActiveCommand) { msg += " ActiveCommand flag is false; "; err = true; }
                if (pluginName.ToLower() == "powershellterminal".ToLower() & !privateData.PSCommand) { msg += " This is PowerShell command, but PSCommand flag is false; "; err = true; }
            }
            else
            {
                msg = " Access denied for the passive command " + commandId + " because: ";
                if (privateData == null) { msg += " Private data is null; "; throw new AccessDeniedException("Not enough access rights", new Exception(msg)); }
                if (privateData.ActiveCommand) { msg += " ActiveCommand flag is true; "; err = true; }
                if (privateData.PSCommand) { msg += " PSCommand flag is true; "; err = true; }
            }


            if (err) throw new AccessDeniedException("Not enough access rights", new Exception(msg));
        }
    }
}
