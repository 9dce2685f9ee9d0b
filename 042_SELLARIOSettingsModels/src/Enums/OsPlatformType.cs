namespace SELLARIO.Settings.Models.Enums
{
    /// <summary>
    /// Platform filter; None is 0 and is the default.
    /// </summary>
    public enum OsPlatformType
    {
        None,
        Workstation,
        Server
    }
}
