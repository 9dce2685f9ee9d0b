/*
 * Computer entry in an alert profile's targets, keyed by Hid, with a display name and a Disabled
 * switch.
 */
namespace SELLARIO.Settings.Models.Profiles
{
    public class AlertNotificationComputerData
    {
        public string Hid { get; set; }

        public string Name { get; set; }

        public bool Disabled { get; set; }
    }
}
