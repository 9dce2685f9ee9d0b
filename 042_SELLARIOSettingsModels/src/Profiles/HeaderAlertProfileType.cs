/*
 * Target kinds. Implicit values run 0 to 3, so Global is 3 here but 1 in SettingsOwnership.
 */
namespace SELLARIO.Settings.Models.Profiles
{
    public enum HeaderAlertProfileType
    {
        Company,
        Tag,
        Computer,
        Global
    }
}
