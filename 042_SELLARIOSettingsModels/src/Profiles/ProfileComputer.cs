/*
 * Computer target with a display name; equality still compares Hid only.
 */
namespace SELLARIO.Settings.Models.Profiles
{
    public class ProfileComputer : ProfileComputerBaseData
    {
        public string Name { get; set; }
    }
}
