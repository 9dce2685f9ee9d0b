/*
 * Reads the host's ReadOnly and AllowPowerShell settings and passes them to Permissions. It then
 * parses the permission string into the command's PrivateData and has Permissions check the
 * command against it.
 */
using System;
using CYRORIO.Root;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugin.Commands;


namespace CYRORIO.DataProvider
{
    public class PermissionsChecker : Common
    {
        //-----------------------------------------------------------------------------------
        public PermissionsChecker(Common root) : base(root) { }

        //-----------------------------------------------------------------------------------
        public void CheckPermissions(Command command, string permissions)
        {
            // These two Ids, matched case-sensitively, skip every step, so their PrivateData is
            // left unset.
            if (command.Id == "ScheduledCall" || command.Id == "GetInfo")
                return;

            string ReadOnly = ExternalContext.GetSettingValue("ReadOnly");
            string AllowPowerShell = ExternalContext.GetSettingValue("AllowPowerShell");
          
            Permissions.SetReadOnly(ReadOnly);
            Permissions.SetAllowPowerShell(AllowPowerShell);

            Information($"[PERMISSION] for command {command.Id}: ReadOnly= {ReadOnly} AllowPowerShell= {AllowPowerShell}");
            Information("[PERMISSION] String: " + permissions);

            try
            {
                // A null result becomes a FormatException, so both a string that deserializes to
                // null and malformed text end as IncorrectParameterFormatException.
                command.PrivateData = Deserialize<PrivateData>(permissions) ?? throw new FormatException();
            }
            catch (Exception ex)
            {
                throw new IncorrectParameterFormatException("Private data not found or corrupted ", ex);
            }

            Permissions.Check(command.Id, SourceName, command.PrivateData, TestModeWithoutAgent);
        }
    }
}
