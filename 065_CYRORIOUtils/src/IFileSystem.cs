namespace CYRORIO.Utils
{
    public interface IFileSystem
    {
        void GrantFullAccessToFolder(string path);
        void GrantFullAccessToFile(string path);
    }
}
