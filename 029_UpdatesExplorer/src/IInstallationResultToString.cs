/*
 * Renders an installation result as text: the overall outcome first, then one line per update with
 * its title and outcome, then a closing "Reboot required" line when the result says so.
 */
using System.Text;
using WUApiLib;

namespace UpdatesExplorer
{
    static class IInstallationResultToString
    {
        public static string Extract(IInstallationResult installationResult, UpdateCollection installCollection)
        {
            var result = new StringBuilder();
            result.AppendLine($"{OperationResultCodeToString.Extract(installationResult.ResultCode)}");
            for (int i = 0; i < installCollection.Count; i++)
            {
                // Per-update results are paired with installCollection by index, so the collection
                // must be the one that was installed, in the same order.
                result.AppendLine($" Update: {installCollection[i].Title}. Result: {OperationResultCodeToString.Extract(installationResult.GetUpdateResult(i).ResultCode)}");
            }
            if (installationResult.RebootRequired)
            {
                result.AppendLine("Reboot required");
            }
            return result.ToString();
        }
    }
}
