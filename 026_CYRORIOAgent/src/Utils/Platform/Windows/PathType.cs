namespace CYRORIO.Utils.Platform.Windows
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2,
    }
}
