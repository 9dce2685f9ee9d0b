using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using CYRORIO.Alert.Models;
using CYRORIO.Alert.Models.Data;
using CYRORIO.Alert.Models.NotificationSettings;
using CYRORIO.Alert.Models.NotificationSettings.Alerts;
using Newtonsoft.Json;
using SELLARIO.Settings.Models.Profiles;
using Xunit;

namespace CYRORIO.Libraries.Tests;

public class AlertModelsTests
{
    private const string Profile = """
        {"id":"7f0c5bde-8a77-4c43-9f83-1d3e3b7e0a11","name":"Default","profileType":"Global",
         "notifications":{"recipient":{"type":8,"emails":["ops@example.com"," admin@example.com "]},
           "pushRecipient":{"type":2,"users":[]},
           "highCpuUsage":{"enabled":true,"alertPercent":80,"duration":"00:10:00"},
           "hardwareChanges":{"enabled":true,"excludedPNPClasses":["Printer"]}},
         "postActions":{"general":{"recipient":{"type":8,"emails":["ops@example.com"]},"windowsScriptGuid":"3c3b8d8e-55d4-4b1b-a8a5-6e0d1b4f3a21"}}}
        """;

    private static List<ValidationResult> Validate(CyrorioAlertNotification n)
    {
        var results = new List<ValidationResult>();
        Validator.TryValidateObject(n, new ValidationContext(n), results, true);
        return results;
    }

    [Fact]
    public void ProfileNotificationsPassFromAgentToPluginsAndValidate()
    {
        // The agent reads the profile with Json.NET and hands the notifications on as JSON text;
        // the plugins read that text with System.Text.Json, ignoring case.
        var profile = JsonConvert.DeserializeObject<HeaderAlertProfile>(Profile);
        Assert.Equal(Guid.Parse("3c3b8d8e-55d4-4b1b-a8a5-6e0d1b4f3a21"), profile.PostActions.General.WindowsScriptGuid);
        var text = JsonConvert.SerializeObject(profile.Notifications);
        var n = System.Text.Json.JsonSerializer.Deserialize<CyrorioAlertNotification>(text, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        Assert.True(n.HighCpuUsage.Enabled);
        Assert.Equal(TimeSpan.FromMinutes(10), n.HighCpuUsage.Duration);
        Assert.Equal(60, n.HighCpuUsage.WarningPercent);
        Assert.Equal(new[] { "Printer" }, n.HardwareChanges.ExcludedPNPClasses);
        Assert.Contains(KnownDeviceName.RDP, n.HardwareChanges.ExcludedNames);
        Assert.Empty(Validate(n));
    }

    [Fact]
    public void EmptySpecifiedRecipientListFailsOnlyWhileAnAlertIsEnabled()
    {
        var n = new CyrorioAlertNotification(new List<string>());
        n.Recipient.Type = CyrorioNotificationRecipientType.SpecifiedEmails;
        n.PushRecipient = new CyrorioPushNotificationRecipient();
        Assert.Empty(Validate(n));

        n.LowDiskSpace.Enabled = true;
        var error = Assert.Single(Validate(n));
        Assert.Equal(new[] { LocalizedMessages.Default.RECIPIENT }, error.MemberNames);
    }

    [Theory]
    [InlineData("Ops <ops@example.com>")]
    [InlineData("not an address")]
    [InlineData("  ")]
    public void MalformedOrBlankEmailIsReportedOnce(string email)
    {
        var n = new CyrorioAlertNotification(new[] { "ops@example.com", email }, new List<string>());
        var error = Assert.Single(Validate(n));
        Assert.Contains(email.Trim(), error.ErrorMessage);
    }

    [Fact]
    public void ServiceStateAlertIsCreatedWithItsDetail()
    {
        var json = """{"Type":"ServiceState","Data":"{\"ServiceChangesInfos\":[{\"Name\":\"spooler\",\"Action\":\"Stopped\"}]}"}""";
        var alert = Assert.IsType<AlertServiceState>(AlertFactory.CreateAlert(json));
        Assert.Contains("spooler", alert.GetDetails());
    }
}
