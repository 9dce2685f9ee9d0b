/*
 * Grants read, write and execute to every permission class (Reference.All) on a folder or a file
 * through FilePermissions. Both methods set the same bits.
 */
using CYRORIO.Utils.Platform.Unix;

namespace CYRORIO.Utils.Helpers;

public class UnixFileSystem : IFileSystem
{
    private const string TAG = "MacFileSystem";
    
    public void GrantFullAccessToFolder(string path)
    {
        FilePermissions.Set(
            FilePermissions.Permission.Read |
            FilePermissions.Permission.Write |
            FilePermissions.Permission.Execute,
            FilePermissions.Reference.All,path);
    }

    /// <summary>
    /// Execute is included for files too, just as for folders.
    /// </summary>
    public void GrantFullAccessToFile(string path)
    {
        FilePermissions.Set(
            FilePermissions.Permission.Read |
            FilePermissions.Permission.Write |
            FilePermissions.Permission.Execute,
            FilePermissions.Reference.All,path);
    }
}
