/*
 * Internal enum of audience kinds; Unknown is first, so default.
 */
namespace SELLARIO.Settings.Client
{
    internal enum AudienceTypeEnum
    {
        Unknown,

        Provider,
        AppBackup,
        Internal
    }
}
