/*
 * Fills in a host's cloud instance ID. It picks a provider by matching words in the VM fields,
 * then asks that provider's metadata service. WriteInstanceID is the entry point. For Amazon-like
 * hosts it makes a WebHelper request to AmazonVMRequestInstanceId, and for Google hosts it sends
 * an HttpClient request with the Metadata-Flavor header and blocks until it finishes. Every lookup
 * catches its own exceptions and reports failure with false or an empty string, so a failed lookup
 * leaves InstanceID as it was. GetAzureInstanceID reads the WMI product UUID instead, but
 * WriteInstanceID never calls it.
 */
using CYRORIO.Stat.Models.Entities;
using System;
using System.Management;
using System.Net.Http;
using System.Threading.Tasks;
using WebHlp;

namespace CYRORIO.Plugins.Shared.Host
{
    public class CloudInstanceIDReader
    {
        public string GoogleVMRequestInstanceId { get; set; } = "http://metadata.google.internal/computeMetadata/v1/instance/id -H Metadata-Flavor:Google";

        /// <summary>
        /// The environment setting CYRORIO_CLOUD_METADATA_HOST replaces the fixed metadata address (127.0.0.1 in tests and CI).
        /// </summary>
        public string CurrentAmazonIPAddress { get; set; } = Environment.GetEnvironmentVariable("CYRORIO_CLOUD_METADATA_HOST") ?? "169.254.169.254";

        public string AmazonVMRequestInstanceId => $"http://{CurrentAmazonIPAddress}/latest/meta-data/instance-id";

        /// <summary>
        /// Blocks the calling thread until the async request ends. RequestInstanceIdGoogle catches
        /// everything, so this returns an empty string on failure instead of throwing.
        /// </summary>
        public string GetInstanceIdGoogle() => RequestInstanceIdGoogle().GetAwaiter().GetResult();

        /// <summary>
        /// Never throws. On any failure it returns an empty string in place of an ID.
        /// </summary>
        public async Task<string> RequestInstanceIdGoogle()
        {
            try
            {
                HttpRequestMessage req = new HttpRequestMessage()
                {
                    RequestUri = new Uri("http://metadata.google.internal/computeMetadata/v1/instance/id"),
                    Headers =
                    {
                        { "Metadata-Flavor", "Google" }
                    }
                };
                // ConfigureAwait(false) means the rest of the method does not need the caller's
                // synchronization context. This matters because GetInstanceIdGoogle blocks on the
                // task. After this point the second await already runs off that context.
                HttpResponseMessage resp = await new HttpClient().SendAsync(req).ConfigureAwait(false);
                // A non-success status throws here, and the catch below turns it into an empty
                // string.
                resp.EnsureSuccessStatusCode();

                // The response body is returned exactly as sent. It is not trimmed or validated.
                return await resp.Content.ReadAsStringAsync();
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true only when the request yields a non-empty string, and instanceId then holds
        /// it. On a null or empty reply, or any exception, it returns false and instanceId stays
        /// empty.
        /// </summary>
        public bool GetInstanceIDFromRequest(out string instanceId, string requestAddressString)
        {
            instanceId = string.Empty;

            try
            {
                WebHelper webHelper = new WebHelper();
                string id = webHelper.Request(requestAddressString);

                // A null id makes the comparison null, which counts as false, so null and "" are
                // both treated as no ID.
                if (id?.Length > 0)
                {
                    instanceId = id;
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Reads the UUID from each Win32_ComputerSystemProduct row, and the last row wins. A
        /// failed query or a missing UUID property is caught and gives false.
        /// </summary>
        public bool GetAzureInstanceID(out string instanceId)
        {
            instanceId = string.Empty;

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT UUID FROM Win32_ComputerSystemProduct"))
                using (ManagementObjectCollection managementObjectCollection = searcher.Get())
                {
                    foreach (ManagementObject managementObject in managementObjectCollection)
                    {
                        instanceId = managementObject["UUID"].ToString();
                    }

                    if (!String.IsNullOrEmpty(instanceId))
                    {
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        public void WriteInstanceID(HostInfo hostInfo)
        {
            // The three checks are case-insensitive through ToLower, and any one match is enough.
            // For example, Manufactured "Xen" becomes "xen" and matches even when Enumerator says
            // nothing about the provider.
            if (hostInfo.VM.Enumerator.ToLower().Contains("amazon") || hostInfo.VM.Model.ToLower().Contains("hvm") || hostInfo.VM.Manufactured.ToLower().Contains("xen"))
            {
                if (GetInstanceIDFromRequest(out string instanceId, AmazonVMRequestInstanceId))
                {
                    hostInfo.VM.InstanceID = instanceId;
                }
            }

            // This check is independent of the Amazon one, so both can run. Because it runs
            // second, a Google ID replaces an ID already set from the Amazon address.
            if (hostInfo.VM.Manufactured.ToLower().Contains("google") || hostInfo.VM.Model.ToLower().Contains("google"))
            {
                // InstanceID is set only when the request returned an ID.
                string googleInstanceId = GetInstanceIdGoogle();
                if (!string.IsNullOrEmpty(googleInstanceId))
                {
                    hostInfo.VM.InstanceID = googleInstanceId;
                }
                // Enumerator becomes "Google" even when no ID came back.
                hostInfo.VM.Enumerator = "Google";
            }
        }
    }
}
