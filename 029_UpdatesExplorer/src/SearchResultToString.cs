/*
 * Formats a search result as a "Search result:" line followed by the message of each warning, one
 * per line.
 */
using System.Text;
using WUApiLib;

namespace UpdatesExplorer
{
    public class SearchResultToString
    {
        public string ExtractResultCodeAndWarnings(ISearchResult? searchResult)
        {
            var desc = new StringBuilder();
            // Any exception, including one caused by a null searchResult, is swallowed, and
            // whatever text was built so far is returned, possibly empty.
            try
            {
                desc.AppendLine($"Search result:  {OperationResultCodeToString.Extract(searchResult.ResultCode)}");
                foreach (IUpdateException w in searchResult.Warnings)
                {
                    desc.AppendLine($"{w.Message}");
                }
            }
            catch
            {
            }
            return desc.ToString();
        }
    }    
}
