namespace SELLARIO.Settings.Models.Enums
{
    /// <summary>
    /// Platform filter; None is 0 and is the default.
    /// </summary>
    public enum OsPlatformType
    {
        Undefined = 0, // same value as None; placed first so Json.NET still writes "None"
        None = 0,
        Workstation,
        Server
    }
}
