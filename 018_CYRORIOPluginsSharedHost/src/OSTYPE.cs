namespace CYRORIO.Plugins.CommonDefines
{
    /// <summary>Win32_OperatingSystem.OSType codes.</summary>
    public enum OSTYPE
    {
        Unknown, Other, MACOS, ATTUNIX, DGUX, DECNT, Digital_Unix, OpenVMS, HPUX, AIX, MVS, OS400, OS_2, JavaVM, MSDOS,
        WIN3x, WIN95, WIN98, WINNT, WINCE
    }
}
