/*
 * Post-action kinds with fixed values 0 to 4; changing them alters stored numbers.
 */
namespace SELLARIO.Settings.Models.Profiles
{
    public enum PostActionType
    {
        Email = 0,
        InApp = 1,
        ConnectWise = 2,
        HaloPSA = 3,
        Script = 4
    }
}
