/*
 * Locates rdh.txt under the data subfolder of the application data path and deletes it when
 * present, with no error if it is missing.
 */
using CYRORIO.Agent.Common.Helpers;

namespace CYRORIO.Agent.Helpers
{
    public static class TaskDataHelper
    {
        public static string GetRdhFilePath() => AppHelper.CombineAppDataPath("data", "rdh.txt");

        public static void DeleteRdhFile()
        {
            var rdhFileName = GetRdhFilePath();
            if (File.Exists(rdhFileName))
            {
                File.Delete(rdhFileName);
            }
        }
    }
}
