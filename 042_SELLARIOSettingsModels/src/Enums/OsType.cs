/*
 * Operating-system families. Undefined is an alias with the same zero value as None.
 */
namespace SELLARIO.Settings.Models.Enums
{
    public enum OsType
    {
        None = 0,
        Undefined = None,
        Windows = 1 ,
        Mac = 2,
        Linux = 4,
    }
}
