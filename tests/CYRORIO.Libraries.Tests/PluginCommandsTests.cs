using CYRORIO.Plugin.Commands;
using CYRORIO.Plugin.Commands.Model;
using Xunit;

namespace CYRORIO.Libraries.Tests;

public class PluginCommandsTests
{
    private static PrivateData Data(bool active, params string[] roles) => new() { Roles = roles, Scopes = Array.Empty<string>(), ActiveCommand = active };

    [Fact]
    public void ReadOnlyAgentRunsPassiveCommandsAndRefusesActiveOnes()
    {
        Command.Extract(true, null, out var json, out _, out var scheduled);
        Assert.Equal("ScheduledCall", scheduled.Id);
        Permissions.SetReadOnly(null);

        Permissions.Check(scheduled.Id, "hdd", Data(false), false);
        Permissions.Check(CommonCommandID.GetInfo, "hdd", Data(false), false);
        Assert.Throws<ReadOnlyException>(() => Permissions.Check(HyperVCommandID.Reboot, "hyperv", Data(true, "provider"), false));
        Assert.Equal("ScheduledCall", Command.Extract(json).Id);
    }

    [Fact]
    public void ActiveCommandsFollowRolesScopesAndPowerShellRules()
    {
        Permissions.SetReadOnly("False");
        Permissions.Check(HyperVCommandID.Reboot, "hyperv", Data(true, "sub_admin"), false);

        var denied = Assert.Throws<AccessDeniedException>(() => Permissions.Check(HyperVCommandID.Reboot, "hyperv", Data(true, "provider", "super_admin"), false));
        Assert.Contains("super_admin", denied.InnerException.Message);
        var noScope = Data(true, "provider");
        noScope.RmAccess = true;
        Assert.Throws<AccessDeniedException>(() => Permissions.Check(HyperVCommandID.Reboot, "hyperv", noScope, false));
        Assert.Throws<AccessDeniedException>(() => Permissions.Check(CommonCommandID.GetInfo, "hdd", Data(true, "provider"), false));

        Permissions.SetAllowPowerShell(null);
        Assert.Throws<PowerShellNotAllowedException>(() => Permissions.Check("Run", "PowerShellTerminal", Data(true, "provider"), false));
        Permissions.SetAllowPowerShell("True");
        Assert.Throws<AccessDeniedException>(() => Permissions.Check("Run", "PowerShellTerminal", Data(true, "provider"), false));
        var ps = Data(true, "provider");
        ps.PSCommand = true;
        Permissions.Check("Run", "PowerShellTerminal", ps, false);
    }

    [Fact]
    public void BadCommandJsonAndMissingParametersRaiseTheirErrors()
    {
        Assert.Throws<IncorrectParameterFormatException>(() => Command.Extract("{"));
        Assert.Throws<IncorrectParameterFormatException>(() => Command.Extract("null"));
        var command = Command.Extract("""{"id":"Run","parameters":[{"name":"Path","value":"/tmp"}]}""");
        Assert.Equal("/tmp", command.Find(" path ").Value);
        Assert.Throws<ParameterNotFoundException>(() => command.Find("Other"));
        var audited = Command.Extract("""{"id":"Audited","parameters":[{"name":"Note","value":"it's"},{"name":"Pwd","value":"'secret'"}]}""");
        Assert.DoesNotContain("secret", audited.RegAsAudit().AuditText);
    }
}
