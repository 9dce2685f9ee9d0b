/*
 * Probes whether the machine has a usable network and whether given endpoints answer.
 * CheckConnectionToAsync wraps one endpoint in a TestConnection and hands it to CheckNetworkAsync.
 * That routine first scans local interfaces through GetNetworkAvailability. For each endpoint it
 * then resolves the host through DNS and, only when that succeeds, optionally requests a health
 * path over the supplied HttpClient and probes the port through NetworkAssistant.PingPort. Errors
 * at each stage are caught and stored on the result objects rather than thrown, so apart from the
 * missing-HttpClient argument check, callers see a boolean plus optional debug logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using kw;
using Microsoft.Extensions.Logging;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Network;

namespace CYRORIO.Agent.Helpers;

public class NetworkHelper
{
    #region Base Models

    /// <summary>
    /// Test connection schema
    /// </summary>
    private class TestConnection
    {
        #region Properties

        public string Endpoint { get; set; }

        /// <summary>
        /// When true, CheckNetworkAsync requests the health path, but only if an HttpClient was
        /// also supplied.
        /// </summary>
        public bool CheckHealth { get; set; }

        public bool CheckPort { get; set; }

        #endregion
    }

    /// <summary>
    /// Base test connection uri result
    /// </summary>
    private class UriCheckResult
    {
        public UriCheckResult()
        {
            IpAddresses = new List<IPAddress>();
        }

        #region Properties

        public string Endpoint { get; set; }

        public bool IsResolved { get; set; }

        public bool IsHealthCheckPassed { get; set; }

        public bool IsHealthy { get; set; }

        /// <summary>
        /// Null means the port was never probed, either because CheckPort was off or the host did
        /// not resolve; ToString and CheckConnectionToAsync both treat null as no failure.
        /// </summary>
        public bool? IsPortAvailable { get; set; }

        public List<IPAddress>? IpAddresses { get; set; }

        public Exception? DnsException { get; set; }

        public Exception? HealthException { get; set; }

        public Exception? PortException { get; set; }

        #endregion

        #region Overrides of Object

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Endpoint, resolution and both health flags always appear; addresses, errors and port
            // state are appended below only when they apply.
            string text =
                $"{kw.pu.GY()}{Endpoint}{kw.pu.Gy()}{kw.pu.GZ()}{kw.pu.BJ()}{IsResolved}{kw.pu.Gy()}{kw.pu.Gz()}{kw.pu.BJ()}{IsHealthCheckPassed}{kw.pu.gA()}{kw.pu.ga()}{kw.pu.BJ()}{IsHealthy}";
            // A resolved entry lists its addresses; otherwise the DNS error is shown, if one was
            // caught.
            if (IsResolved)
                text = text + kw.pu.gB() + string.Join(',', IpAddresses?.Select(d => $"{kw.pu.Bt()}{d}"));
            else if (DnsException != null)
                text = text + kw.pu.gb() + DnsException?.GetMessage();

            // The health error is shown only when the check failed or the endpoint was reported
            // unhealthy.
            if (!IsHealthCheckPassed || !IsHealthy)
                if (HealthException != null)
                    text = text + kw.pu.gC() + HealthException?.GetMessage();

            if (IsPortAvailable.HasValue)
            {
                text += $"{kw.pu.Gy()}{kw.pu.gc()}{kw.pu.BJ()}{IsPortAvailable.Value}";
                if (!IsPortAvailable.Value && PortException != null) text = text + kw.pu.gD() + PortException?.GetMessage();
            }

            return text;
        }

        #endregion
    }

    /// <summary>
    /// Base test network availability result
    /// </summary>
    private class NetworkAvailabilityResult
    {
        public NetworkAvailabilityResult()
        {
            DnsAddresses = new List<IPAddress>();
            GatewayAddresses = new List<IPAddress>();
        }

        #region Properties

        /// <summary>
        /// Set only after the interface scan finds at least one DNS server; see
        /// GetNetworkAvailability.
        /// </summary>
        public bool IsAvailable { get; set; }

        public List<IPAddress>? DnsAddresses { get; set; }

        public List<IPAddress>? GatewayAddresses { get; set; }

        /// <summary>
        /// Highest speed among the counted interfaces, not a sum; stays 0 if none qualify.
        /// </summary>
        public long Speed { get; set; }

        public Exception? Exception { get; set; }

        /// <summary>
        /// With no addresses collected, a fixed fallback text is used instead of an empty join.
        /// </summary>
        public string DnsAddressesText =>
            DnsAddresses.Count == 0 ? kw.pu.Bf() : string.Join(',', DnsAddresses.Select(e => $"{kw.pu.Bt()}{e}"));

        public string GatewayAddressesText =>
            GatewayAddresses.Count == 0 ? kw.pu.Bf() : string.Join(',', GatewayAddresses.Select(d => $"{kw.pu.Bt()}{d}"));

        #endregion

        #region Overrides of Object

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            var data = $"{kw.pu.gd()}{kw.pu.BJ()}{IsAvailable}";

            // Speed is printed only for an available network.
            if (IsAvailable)
                data += $"{kw.pu.Gy()}{kw.pu.gE()}{kw.pu.BJ()}{Speed}";

            data += kw.pu.ge() + DnsAddressesText + kw.pu.gF() + GatewayAddressesText;

            if (Exception != null) data += kw.pu.gf() + Exception?.GetMessage();

            return data;
        }

        #endregion
    }

    /// <summary>
    /// Main test network availability result
    /// </summary>
    private class NetworkCheckResult
    {
        public NetworkCheckResult()
        {
            UriChecks = new List<UriCheckResult>();
            _network = new NetworkAvailabilityResult();
        }

        #region Properties

        private NetworkAvailabilityResult _network;

        public NetworkAvailabilityResult Network
        {
            get => _network;
            set => _network = value;
        }

        /// <summary>
        /// True only if the local network is available and no endpoint check left
        /// IsHealthCheckPassed false. An endpoint checked without a health request never sets that
        /// flag, so it also makes this false. With no endpoints, Any returns false and the value
        /// equals the network flag.
        /// </summary>
        public bool IsAvailable => _network.IsAvailable && !UriChecks.Any(d => !d.IsHealthCheckPassed);

        public List<UriCheckResult> UriChecks { get; set; }

        #endregion

        #region Overrides of Object

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // One line for the network summary, then one line per endpoint in the order they were
            // checked.
            stringBuilder.AppendLine($"{kw.pu.gG()}{kw.pu.BJ()}{_network}");
            foreach (var testCheck in UriChecks) stringBuilder.AppendLine($"{kw.pu.gg()}{kw.pu.BJ()}{testCheck}");
            return stringBuilder.ToString();
        }

        #endregion
    }

    #endregion

    #region Own Methods

    /// <summary>
    /// Check if the host of an endpoint can be resolved
    /// </summary>
    /// <param name="endpoint">Endpoint</param>
    /// <param name="logger">Used logger instance</param>
    /// <returns>Can resolve or not</returns>
    public static async Task<bool> CanResolveIpAddressAsync(string endpoint, ILogger logger = null!)
    {
        // Resolution only: health and port checks are off and no HttpClient is needed, so the
        // result is true when the network is up and the host resolves to at least one address.
        return await CheckConnectionToAsync(endpoint, false, false, null, logger);
    }

    public static async Task<bool> CheckConnectionToAsync(string endpoint, bool checkHealth, bool checkPort,
        HttpClient? httpClient, ILogger logger = null!)
    {
        #region Execute tests

        // A one-entry list lets the multi-endpoint routine serve this single-endpoint call.
        var t = new List<TestConnection>();
        t.Add(new TestConnection { Endpoint = endpoint, CheckHealth = checkHealth, CheckPort = checkPort });

        // A health check needs the client; without one this throws before any network work starts.
        if (checkHealth && httpClient == null)
            throw new ArgumentNullException(kw.pu.gH());

        // The checks below run in a fixed order (network, entry, resolution, health, port), and
        // the first failing one decides the false result.
        var checkResult = await CheckNetworkAsync(t.ToArray(), httpClient);

        #endregion

        #region Check result

        // Network is not available
        if (!checkResult.Network.IsAvailable)
        {
            if (logger != null)
                logger.Debug(
                    $"{kw.pu.gh()}{kw.pu.gI()}{checkResult.Network}",
                    memberName: kw.pu.gh());

            return false;
        }

        // Schema not found
        var urlCheckResult = checkResult.UriChecks.FirstOrDefault();
        // With a live network and one endpoint, CheckNetworkAsync always adds exactly one entry,
        // so this only guards against an empty list.
        if (urlCheckResult == null)
            return false;

        // Cannot resolve IP address
        if (!urlCheckResult.IsResolved)
            return false;

        // Health test is failure
        if (checkHealth && !urlCheckResult.IsHealthCheckPassed)
        {
            // The whole entry, including any caught exception, goes to the debug log.
            if (logger != null)
                logger.Debug(
                    $"{kw.pu.gh()}{kw.pu.gi()}{urlCheckResult}",
                    memberName: kw.pu.gh());

            return false;
        }

        // Port test is failure
        if (checkPort && urlCheckResult.IsPortAvailable.HasValue)
            if (!urlCheckResult.IsPortAvailable.Value)
            {
                if (logger != null)
                    logger.Debug(
                        $"{kw.pu.gh()}{kw.pu.gi()}{urlCheckResult}",
                        memberName: kw.pu.gh());

                return false;
            }

        #endregion

        // Reached when the host resolved and every requested check passed or, for the port, was
        // not probed.
        return true;
    }

    /// <summary>
    /// Determine if any network interface is available
    /// </summary>
    /// <param name="logger">Used logger instance</param>
    /// <returns>Any network interface available or not</returns>
    public static bool IsNetworkAvailable(ILogger logger = null!)
    {
        // The scan result is logged in full before only its flag is returned.
        var result = GetNetworkAvailability();
        if (logger != null) logger.Debug($"{result}");
        return result.IsAvailable;
    }

    private static NetworkAvailabilityResult GetNetworkAvailability()
    {
        var result = new NetworkAvailabilityResult();

        try
        {
            // When the OS reports no connection at all, the default result is returned: not
            // available, empty lists, speed 0.
            if (!NetworkInterface.GetIsNetworkAvailable()) return result;

            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                //only recognizing for "up" network interface
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                    continue;

                //exclude loop interfaces and virtual adapters
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    continue;

                // Interfaces whose description contains one fixed text or equals another are
                // skipped as well.
                if (networkInterface.Description.Contains(kw.pu.bR(),
                        StringComparison.OrdinalIgnoreCase) || networkInterface.Description.Equals(kw.pu.br(),
                        StringComparison.OrdinalIgnoreCase)) continue;

                if (result.Speed < networkInterface.Speed) result.Speed = networkInterface.Speed; //bits per second

                // DNS servers and gateways are appended from every counted interface, so
                // duplicates across interfaces are kept.
                var iPInterfaceProperties = networkInterface.GetIPProperties();
                foreach (var dnsAddress in iPInterfaceProperties.DnsAddresses)
                    result.DnsAddresses.Add(dnsAddress);

                foreach (var gatewayIpAddressInformation in iPInterfaceProperties.GatewayAddresses)
                    result.GatewayAddresses.Add(gatewayIpAddressInformation.Address);
            }

            // An up interface without any DNS server does not count; gateways alone are not
            // enough.
            if (result.DnsAddresses.Count == 0) return result;

            result.IsAvailable = true;
        }
        catch (Exception ex)
        {
            // IsAvailable is set only after the loop, so any failure during the scan leaves it
            // false.
            result.Exception = ex;
        }

        return result;
    }

    /// <summary>
    /// Check target network availability
    /// </summary>
    /// <param name="endpoints">Tests schema</param>
    /// <param name="httpClient">Used to check health</param>
    /// <returns>Result of tests</returns>
    private static async Task<NetworkCheckResult> CheckNetworkAsync(TestConnection[] endpoints, HttpClient? httpClient)
    {
        var result = new NetworkCheckResult();
        // The interface scan runs once per call, before any endpoint, and an unavailable network
        // skips all endpoint checks.
        result.Network = GetNetworkAvailability();

        if (!result.Network.IsAvailable)
            return result;

        if (endpoints == null)
            return result;

        foreach (var testConnection in endpoints)
        {
            var testCheck = new UriCheckResult();
            testCheck.Endpoint = testConnection.Endpoint;

            #region Check dns lookup

            try
            {
                // An endpoint that is not an absolute URI throws here and is recorded as a DNS
                // failure.
                var uri = new Uri(testConnection.Endpoint);
                var ipHostEntry = await Dns.GetHostEntryAsync(uri.DnsSafeHost);
                // An empty address list counts as unresolved even without an exception.
                testCheck.IsResolved = ipHostEntry.AddressList.Length != 0;
                foreach (var ipAddress in ipHostEntry.AddressList) testCheck.IpAddresses.Add(ipAddress);
            }
            catch (Exception ex)
            {
                testCheck.DnsException = ex;
            }

            #endregion

            // Health and port probes run only for resolved hosts, so an unresolved entry keeps
            // both health flags false and IsPortAvailable null.
            if (testCheck.IsResolved)
            {
                #region Check endpoint health

                // HttpClient found and should check
                if (testConnection.CheckHealth && httpClient != null)
                    try
                    {
                        // The request goes to the endpoint with a fixed suffix appended, and the
                        // response body is compared against fixed texts below.
                        var testResult = await HttpHelper.GetAsync(httpClient, testConnection.Endpoint + kw.pu.gJ());

                        // A blank body leaves both flags false without recording an exception.
                        if (!string.IsNullOrWhiteSpace(testResult))
                            if (testResult.EqualsIgnoreCase(kw.pu.gj()) || testResult.EqualsIgnoreCase(kw.pu.gK()))
                            {
                                testCheck.IsHealthCheckPassed = true;
                                testCheck.IsHealthy = true;
                            }
                            else
                            {
                                // Any other body counts as passed only if it equals a third fixed
                                // text, and the endpoint is marked unhealthy either way.
                                testCheck.IsHealthCheckPassed = testResult.EqualsIgnoreCase(kw.pu.gk());
                                testCheck.IsHealthy = false;
                            }
                    }
                    catch (Exception ex)
                    {
                        testCheck.HealthException = ex;
                        // IsHealthy is left untouched here, which means it stays false.
                        testCheck.IsHealthCheckPassed = false;
                    }

                #endregion

                #region Check port

                // Configured to check port
                if (testConnection.CheckPort)
                    try
                    {
                        var uri = new Uri(testConnection.Endpoint);
                        var pingOutMilliseconds = 0L;
                        // Host and port come from the parsed URI, so an endpoint without an
                        // explicit port uses the scheme default, e.g. 443 for https. The measured
                        // time is not kept.
                        testCheck.IsPortAvailable =
                            NetworkAssistant.PingPort(uri.Host, uri.Port, 30000, out pingOutMilliseconds);
                    }
                    catch (Exception ex)
                    {
                        // A probe that throws is reported as an unavailable port, with the
                        // exception kept for ToString.
                        testCheck.IsPortAvailable = false;
                        testCheck.PortException = ex;
                    }

                #endregion
            }

            // Every endpoint gets an entry in input order, whatever stage it failed at.
            result.UriChecks.Add(testCheck);
        }

        return result;
    }

    /// <summary>
    /// Every method here is static; this constructor does nothing.
    /// </summary>
    public NetworkHelper()
    {
    }

    #endregion
}
