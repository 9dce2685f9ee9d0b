namespace CYRORIO.Utils.Platform.Unix;

public static class FilePermissions
{
    [Flags]
    public enum Permission { Read = 4, Write = 2, Execute = 1 }

    [Flags]
    public enum Reference { User = 64, Group = 8, Other = 1, All = User | Group | Other }

    /// <summary>Sets the given permissions for each reference class (chmod), keeping the other bits.</summary>
    public static void Set(Permission permission, Reference reference, string path)
    {
        var mode = (UnixFileMode)((int)permission * (int)reference);
        File.SetUnixFileMode(path, File.GetUnixFileMode(path) | mode);
    }
}
