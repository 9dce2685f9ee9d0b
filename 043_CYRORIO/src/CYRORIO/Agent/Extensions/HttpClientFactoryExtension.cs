/*
 * Creates named HTTP clients that carry a 100-second timeout and a request id header built from a
 * host id plus random bytes.
 */
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Extensions
{
    public static class HttpClientFactoryExtension
    {
        public static HttpClient CreateClientWithRequestId(this IHttpClientFactory clientFactory, string name, string hid)
        {
            var requestId = GetRequestId(hid);
            var client = clientFactory.CreateClient(name);
            client.Timeout = httpTimeout;
            client.DefaultRequestHeaders.Add("sellario-request-id", requestId);
            return client;
        }

        public static TimeSpan DefaultHTTPTimeout => httpTimeout;
        private static readonly TimeSpan httpTimeout = TimeSpan.FromSeconds(100);

        private static string GetRequestId(string id)
        {
            // The id needs at least 8 characters left after removing 'MBSM' and hyphens, or
            // Substring throws.
            var hidPart = id.Replace("MBSM", "").Replace("-", "").Substring(0, 8);

            var idBytes = Guid.NewGuid().ToByteArray().Take(8).ToArray();
            var idPart = BitConverter.ToString(idBytes).Replace("-", "");

            // For example, a hid part of 'ABCD1234' gives 'mbsi-abcd1234-' followed by 16
            // lowercase hex digits from 8 random bytes, then '#'.
            return $"mbsi-{hidPart}-{idPart}#".ToLower();
        }
    }
}
