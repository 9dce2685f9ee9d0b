using System.IO;

namespace CYRORIO.TrayApp.TorbeRo.Base.IO
{
    public static class CBPath
    {
        /// <summary>True when a file or a folder exists at the path.</summary>
        public static bool PathSpecificExist(string path) => File.Exists(path) || Directory.Exists(path);
    }
}
