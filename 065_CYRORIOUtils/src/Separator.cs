namespace CYRORIO.Utils
{
    public static class Separator
    {
        public const string Slash = "/";
    }
}
