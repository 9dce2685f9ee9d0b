/*
 * Turns an OperationResultCode into a short English label, which the download, installation and
 * search formatters use for overall and per-update outcomes.
 */
using WUApiLib;

namespace UpdatesExplorer
{
    static class OperationResultCodeToString
    {
        public static string Extract(OperationResultCode operationResultCode)
        {
            // This is the default label: any code not matched by the six cases below comes back as
            // "Not started", the same text as orcNotStarted.
            string operationResult = "Not started";
            switch (operationResultCode)
            {
                case OperationResultCode.orcNotStarted:
                    operationResult = "Not started";
                    break;
                case OperationResultCode.orcInProgress:
                    operationResult = "In progress";
                    break;
                case OperationResultCode.orcSucceeded:
                    operationResult = "Succeeded";
                    break;
                case OperationResultCode.orcSucceededWithErrors:
                    operationResult = "Succeeded with errors";
                    break;
                case OperationResultCode.orcFailed:
                    operationResult = "Failed";
                    break;
                case OperationResultCode.orcAborted:
                    operationResult = "Aborted";
                    break;
            }
            return operationResult;
        }
    }
}
