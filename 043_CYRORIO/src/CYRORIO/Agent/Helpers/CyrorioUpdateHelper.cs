/*
 * Locates uh.txt in the application data folder and deletes it when present, with no error if it
 * is missing.
 */
using CYRORIO.Agent.Common.Helpers;

namespace CYRORIO.Agent.Helpers
{
    public static class CyrorioUpdateHelper
    {
        public static string GetUhFilePath() => AppHelper.CombineAppDataPath("uh.txt");

        public static void DeleteUhFile()
        {
            var uhFileName = GetUhFilePath();
            if (File.Exists(uhFileName))
            {
                File.Delete(uhFileName);
            }
        }
    }
}
