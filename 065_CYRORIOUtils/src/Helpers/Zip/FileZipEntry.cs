/*
 * Zip entry read from Path on disk; ZipHelper also accepts a wildcard or "name;path" there.
 */
namespace CYRORIO.Utils.Helpers.Zip;

public class FileZipEntry : BaseZipEntry
{
    private string _path;

    public FileZipEntry(string name, string path) : base (name)
    {
        Path = path;
    }

    public string Path
    {
        get => _path;
        private set => _path = value;
    }
}
