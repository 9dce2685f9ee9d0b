/*
 * Settings scopes. No member is zero, so a default value matches no name.
 */
namespace SELLARIO.Settings.Models.Enums
{
    public enum SettingsOwnership
    {
        Global = 1,
        Company = 2,
        Computer = 3
    }
}
