/*
 * Renders a download result as text: the overall outcome on the first line, then one line per
 * update with its title and its own outcome.
 */
using System.Text;
using WUApiLib;

namespace UpdatesExplorer
{
    static class IDownloadResultToString
    {
        public static string Extract(IDownloadResult downloadResult, UpdateCollection downloadCollection)
        {
            var result = new StringBuilder();
            result.AppendLine($"{OperationResultCodeToString.Extract(downloadResult.ResultCode)}");
            for (int i = 0; i < downloadCollection.Count; i++)
            {
                // GetUpdateResult(i) is paired with downloadCollection[i] by index, so both must
                // list the updates in the same order.
                result.AppendLine($" Update: {downloadCollection[i].Title}. Result: {OperationResultCodeToString.Extract(downloadResult.GetUpdateResult(i).ResultCode)}");
            }
             return result.ToString();
        }
    }
}
