using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.Utils.Models;

namespace CYRORIO.Utils.Helpers;

public static class StreamHelper
{
    /// <summary>
    /// Obtains a stream from either a URL starting with HTTP/HTTPS (which will be downloaded) or a local file path.
    /// </summary>
    public static async Task<StreamData> GetStreamAsync(HttpClient httpClient, string path, CancellationToken cancellationToken = default)
    {
        // Any absolute URI other than a file one goes through HttpClient. Relative paths and file
        // URIs fall through to the local file check.
        if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.Scheme != Constants.file)
        {
            // Handle file downloads using HttpClient
            var response = await httpClient.GetAsync(uri, cancellationToken);
            return new StreamData(await response.Content.ReadAsStreamAsync(cancellationToken), response);
        } 
        else if (File.Exists(path))
        {
            // No HTTP response here, so it is null.
            return new StreamData(File.OpenRead(path), null);

        }
        else
        {
            throw new Exception(Constants.reader_uri_problem);
        }
    }
}
