using EventLogSession = System.Diagnostics.Eventing.Reader.EventLogSession;
using System.Runtime.Versioning;

namespace CYRORIO.Utils.Platform.Windows
{
    [SupportedOSPlatform("windows")]
    public static class WindowsEventLog
    {
        /// <summary>Exports the events matching <paramref name="query"/> with their message texts to an .evtx file.</summary>
        public static void ExportLogAndMessages(string path, PathType pathType, string query, string targetFilePath)
        {
            using var session = new EventLogSession();
            session.ExportLogAndMessages(path, (System.Diagnostics.Eventing.Reader.PathType)pathType, query, targetFilePath);
        }
    }
}
