/*
 * Picks a file-system helper once per process in the static constructor: WinFileSystem on Windows,
 * UnixFileSystem on any other OS.
 */
namespace CYRORIO.Utils.Helpers;

public class OsObjects
{
    private static readonly IFileSystem InternalFileSystem;

    public static IFileSystem FileSystem => InternalFileSystem;
    
    static OsObjects()
    {
        if (OperatingSystem.IsWindows())
        {
            InternalFileSystem = new WinFileSystem();
            return;
        }

        InternalFileSystem = new UnixFileSystem();
    }
}
