/*
 * Finds the machine's active wired IPv4 adapters, addresses and broadcast addresses, and probes
 * hosts in one private subnet by ICMP ping, TCP connect, ARP lookup or SNMP. The SNMP entry points
 * run broadcast discovery or a per-address scan for each options entry in turn, then merge the
 * devices that share an endpoint with SnmpCollapseDevices, then have SnmpExpandDevices ask each
 * device for the requested OIDs. The range scans check the range with CheckLocalSubnetRange first,
 * then probe each address on the thread pool, collecting hits under a lock. SNMP v3 requests build
 * their security from GetPrivacyProvider and send a discovery report before the real request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ArpLookup;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using CYRORIO.Utils.Network.Enums;
using CYRORIO.Utils.Network.Extensions;
using CYRORIO.Utils.Network.Helpers;
using CYRORIO.Utils.Network.Models;

namespace CYRORIO.Utils.Network;

public static class NetworkAssistant
{
    /// <summary>
    /// Keeps only Ethernet adapters that are up, ordered by how many gateways each has, most first,
    /// and drops those IsVirtual matches when includeVirtual is false.
    /// </summary>
    public static NetworkInterface[] GetAdapters(bool includeVirtual = true)
    {
        var result = new List<NetworkInterface>();

        foreach (var ni in NetworkInterface.GetAllNetworkInterfaces()
                     .OrderByDescending(x => x.GetIPProperties().GatewayAddresses.Count)
                     .Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
                                 x.OperationalStatus == OperationalStatus.Up
                     )
                )
        {
            if (!includeVirtual && IsVirtual(ni)) continue;
            result.Add(ni);
        }

        // OrderBy is stable, so physical adapters come before virtual ones while each group keeps
        // its gateway-count order; GetAddresses and GetBroadcastAddresses inherit this order.
        return result.OrderBy(x => IsVirtual(x)).ToArray();
    }

    /// <summary>
    /// Lists the IPv4 unicast addresses of the adapters from GetAdapters, as text and in adapter
    /// order; IPv6 addresses are skipped.
    /// </summary>
    public static string[] GetAddresses(bool includeVirtual = true)
    {
        var result = new List<IPAddress>();

        foreach (var ni in GetAdapters(includeVirtual))
        {
            var properties = ni.GetIPProperties();

            foreach (var address in properties.UnicastAddresses)
            {
                if (address.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                result.Add(address.Address);
            }
        }

        return result.Select(x => $"{x}").ToArray();
    }

    /// <summary>
    /// Gives one broadcast address per IPv4 unicast address of each adapter, so two adapters on the
    /// same subnet give the same address twice.
    /// </summary>
    public static string[] GetBroadcastAddresses(bool includeVirtual = true)
    {
        var result = new List<IPAddress>();

        foreach (var ni in GetAdapters(includeVirtual))
        {
            var properties = ni.GetIPProperties();

            foreach (var address in properties.UnicastAddresses)
            {
                if (address.Address.AddressFamily != AddressFamily.InterNetwork) continue;

                result.Add(GetBroadcastAddress(address));
            }
        }

        return result.Select(x => $"{x}").ToArray();
    }

    /// <summary>
    /// Single shared discoverer; InnerDiscoverySnmpDevicesAsync attaches and detaches its own
    /// AgentFound handler around each discovery.
    /// </summary>
    private static readonly Discoverer _discoverer = new();
    /// <summary>
    /// These four OIDs are merged into any OID list a caller passes, so every discovered or scanned
    /// device is asked for at least these.
    /// </summary>
    private static readonly string[] _commonOids = { "1.3.6.1.2.1.1.2.0", "1.3.6.1.2.1.1.5.0", "1.3.6.1.2.1.1.1.0", "1.3.6.1.2.1.1.3.0" };

    /// <summary>
    /// Broadcasts a discovery for each options entry, one after another, then merges duplicate
    /// endpoints and fills in the OID values each device still lacks.
    /// </summary>
    public static async Task<SnmpDevice[]> SnmpDiscoveryDevicesAsync(SnmpDiscoveryOptions[] discoveryOptions = null, string[] oids = null, int intervalMs = 5000)
    {
        if (oids is null)
        {
            oids = _commonOids;
        }
        else
        {
            // Union already removes duplicates, so Distinct changes nothing; caller OIDs keep
            // their order ahead of the common ones.
            oids = oids.Union(_commonOids).Distinct().ToArray();
        }

        var devices = new List<SnmpDevice>();

        foreach (var snmpDiscovery in discoveryOptions)
        {
            devices.AddRange(await InnerDiscoverySnmpDevicesAsync(snmpDiscovery, intervalMs));
        }

        var allDevices = SnmpCollapseDevices(devices);

        // No timeout is passed here, so the follow-up gets use SnmpExpandDevices' default of 5000
        // ms, not intervalMs.
        SnmpExpandDevices(allDevices, oids);

        return allDevices;
    }

    /// <summary>
    /// Scans each options range in turn by direct SNMP gets, then merges and expands the devices
    /// the same way as discovery, with timeoutMs used for both the scan and the follow-up gets.
    /// </summary>
    public static async Task<SnmpDevice[]> SnmpScanDevicesAsync(SnmpScanOptions[] scanOptions = null, string[] oids = null, int timeoutMs = 5000, CancellationToken cancellationToken = default)
    {
        if (oids is null)
        {
            oids = _commonOids;
        }
        else
        {
            oids = oids.Union(_commonOids).Distinct().ToArray();
        }

        var devices = new List<SnmpDevice>();

        foreach (var snmpDiscovery in scanOptions)
        {
            devices.AddRange(await InnerScanSnmpDevicesAsync(snmpDiscovery, timeoutMs, cancellationToken));
        }

        var allDevices = SnmpCollapseDevices(devices);

        SnmpExpandDevices(allDevices, oids, timeoutMs);

        return allDevices;
    }

    /// <summary>
    /// Groups devices by Endpoint, treating null as empty text, and returns the first device of
    /// each group; later devices in a group add only their first discovery option, and only when no
    /// option already held compares equal to it. For example, the same endpoint found by options A
    /// and B yields one device holding [A, B]. Variables of the later devices are not carried over.
    /// </summary>
    public static SnmpDevice[] SnmpCollapseDevices(IEnumerable<SnmpDevice> devices)
    {
        // Sorting puts equal endpoints next to each other, so comparing each device with the last
        // kept one is enough to find every duplicate.
        devices = devices.OrderBy(x => x.Endpoint ?? "");

        var resultDevices = new List<SnmpDevice>();
        SnmpDevice mainDevice = null;

        foreach (var device in devices)
        {
            if (mainDevice is null || (mainDevice?.Endpoint ?? "") != (device.Endpoint ?? ""))
            {
                mainDevice = device;
                resultDevices.Add(mainDevice);
            }
            else
            {
                // Select second discovery options as not matching...
                if (mainDevice.DiscoveryOptions.FirstOrDefault(x => x.CompareTo(device.DiscoveryOptions[0]) == 0) is null)
                {
                    // Union also removes options that are equal by Equals, on top of the CompareTo
                    // check above.
                    mainDevice.DiscoveryOptions = mainDevice.DiscoveryOptions.Union(
                        new SnmpDiscoveryOptionsBase[] { 
                            device.DiscoveryOptions[0] 
                        }
                    ).ToArray();
                }
            }
        }

        return resultDevices.ToArray();
    }

    /// <summary>
    /// Changes the given devices in place: for each one it requests only the OIDs it does not yet
    /// hold and adds the values that came back. Nothing happens when oids is null or empty.
    /// </summary>
    public static void SnmpExpandDevices(IEnumerable<SnmpDevice> devices, string[] oids, int timeoutMs = 5000)
    {
        if (oids is null || oids.Length == 0) return;

        devices = devices.OrderBy(x => x.Endpoint ?? "");

        foreach (var device in devices)
        {
            var deviceOids = oids;

            if (device.Variables is not null)
            {
                // OIDs the device already holds are not requested again.
                deviceOids = oids.Except(device.Variables.Select(x => x.Id)).ToArray();
            }

            // Skips the network round trip when the device already holds every requested OID.
            if (deviceOids.Length == 0) continue;

            // Getting variables from connected devices... A device that does not answer in time
            // or rejects the get keeps what the discovery or scan found.
            SnmpVariable[] vars = null;
            try
            {
                // Uses ActualDiscoveryOptions for credentials, so the device is asked with the
                // authentication data that setting selects among the options merged by
                // SnmpCollapseDevices.
                vars = SnmpGet(device.Endpoint, device.ActualDiscoveryOptions.SnmpAuthData, deviceOids, timeoutMs);
            }
            catch
            {

            }

            // Filtering out unsupported OIDs...
            if (vars is not null && vars.Length > 0)
            {
                // Values whose text starts with "NoSuch" are agent replies for OIDs it does not
                // hold, so they are not stored.
                vars = vars.Where(x => !x.Data.StartsWith("NoSuch")).ToArray();

                if (vars.Length > 0)
                {
                    // Updating endpoint...
                    if (device.Variables is not null)
                    {
                        // Union keeps existing variables first and drops new ones equal to them by
                        // SnmpVariable's own equality.
                        device.Variables = device.Variables.Union(vars).ToArray();
                    }
                    else
                    {
                        device.Variables = vars;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the OID tree from oid, defaulting to "1.3.6.1.2.1" when it is blank, and returns every
    /// variable the agent gave back. authData must be SnmpAuthData for v1 and v2 and SnmpV3AuthData
    /// for v3, or the cast throws.
    /// </summary>
    public static SnmpVariable[] SnmpWalk(string endpoint, SnmpAuthDataBase authData, string oid = null, WalkMode mode = WalkMode.WithinSubtree, int timeoutMs = 5000)
    {
        if (string.IsNullOrWhiteSpace(endpoint)) throw new ArgumentNullException(nameof(endpoint));
        var endPoint = endpoint.ParseIPEndPoint();;
        var result = new List<Variable>();
        
        if (string.IsNullOrWhiteSpace(oid)) oid = "1.3.6.1.2.1"; 
        var pathOid = new ObjectIdentifier(oid);
        
        // v1 has no bulk request, so the walk goes one GetNext at a time with the community
        // string.
        if (authData.Version == VersionCode.V1)
        {
            SnmpAuthData snmpAuthData = (SnmpAuthData)authData;

            Messenger.Walk(
                authData.Version,
                endPoint,
                new OctetString(snmpAuthData.Community),
                pathOid,
                result,
                timeoutMs,
                mode);
        }
        else if (authData.Version == VersionCode.V2)
        {
            // v2 uses GetBulk with the community and an optional context name; a blank context
            // becomes an empty string.
            SnmpAuthData snmpAuthData = (SnmpAuthData)authData;

            Messenger.BulkWalk(
                authData.Version,
                endPoint,
                new OctetString(snmpAuthData.Community),
                new OctetString(string.IsNullOrWhiteSpace(snmpAuthData.ContextName) ? string.Empty : snmpAuthData.ContextName),
                pathOid,
                result,
                timeoutMs,
                10,
                mode,
                null,
                null);
        }
        else
        {
            // Any version other than V1 or V2 takes the v3 path.
            SnmpV3AuthData snmpAuthData = (SnmpV3AuthData)authData;
            // GetPrivacyProvider runs before the security name check, so a bad security level or
            // method is reported first.
            IPrivacyProvider privacy = GetPrivacyProvider(snmpAuthData);

            if (string.IsNullOrEmpty(snmpAuthData.SecurityName))
            {
                throw new ArgumentException("Security name need to be specified for v3.");
            }

            // The last argument sends a discovery request first and passes its report, which
            // carries the agent's engine data that the v3 walk needs.
            Messenger.BulkWalk(
                authData.Version,
                endPoint,
                new OctetString(snmpAuthData.SecurityName),
                new OctetString(string.IsNullOrWhiteSpace(snmpAuthData.ContextName) ? string.Empty : snmpAuthData.ContextName),
                pathOid,
                result,
                timeoutMs,
                10,
                mode,
                privacy,
                Messenger.GetNextDiscovery(SnmpType.GetBulkRequestPdu).GetResponse(timeoutMs, endPoint));
        }

        // Id and Data become text and Bytes keeps the raw encoding, the same shape SnmpGet
        // returns.
        return result.Select(x => new SnmpVariable()
        {
            Id = x.Id.ToString(),
            Data = x.Data.ToString(),
            Bytes = x.Data.ToBytes()
        }).ToArray();
    }

    /// <summary>
    /// Reads the given OIDs from one agent in a single get; oids must not be null. Exceptions from
    /// the library, such as a timeout, reach the caller, which is what InnerScanSnmpDevicesAsync
    /// and SnmpExpandDevices rely on to treat an address as silent.
    /// </summary>
    public static SnmpVariable[] SnmpGet(string endpoint, SnmpAuthDataBase authData, string[] oids = null, int timeoutMs = 5000)
    {
        if (string.IsNullOrWhiteSpace(endpoint)) throw new ArgumentNullException(nameof(endpoint));
        if (oids is null) throw new ArgumentNullException(nameof(oids));

        var endPoint = endpoint.ParseIPEndPoint();

        // v1 and v2 share this branch; only the version code passed to Messenger.Get differs, and
        // duplicate OIDs are removed before sending.
        if (authData.Version != VersionCode.V3)
        {
            SnmpAuthData snmpAuthData = (SnmpAuthData)authData;

            var msgVariables = Messenger.Get(
                snmpAuthData.Version,
                endPoint,
                new OctetString(snmpAuthData.Community),
                new List<Variable>(oids.Distinct().Select(x => new Variable(new ObjectIdentifier(x)))),
                timeoutMs);

            var variables = new List<SnmpVariable>();

            foreach (var x in msgVariables)
            {
                variables.Add(new SnmpVariable()
                {
                    Id = x.Id.ToString(),
                    Data = x.Data.ToString(),
                    Bytes = x.Data.ToBytes()
                });
            }

            return variables.ToArray();
        }
        else
        {
            SnmpV3AuthData snmpAuthData = (SnmpV3AuthData)authData;
            IPrivacyProvider privacy = GetPrivacyProvider(snmpAuthData);

            if (string.IsNullOrEmpty(snmpAuthData.SecurityName))
            {
                throw new ArgumentException("Security name need to be specified for v3.");
            }

            // The v3 request is built by hand from a discovery report rather than through
            // Messenger.Get.
            var variables = oids.Select(x => new Variable(new ObjectIdentifier(x))).ToList();

            // Handles "engine boots" and "engine time"
            ISnmpMessage report = Messenger.GetNextDiscovery(SnmpType.GetRequestPdu).GetResponse(timeoutMs, endPoint);

            // Based on https://github.com/lextudio/sharpsnmplib/blob/master/Samples/V3GetSample.cs
            var request = new GetRequestMessage(
                VersionCode.V3,
                Messenger.NextMessageId,
                Messenger.NextRequestId,
                new OctetString(snmpAuthData.SecurityName),
                new OctetString(string.IsNullOrWhiteSpace(snmpAuthData.ContextName) ? string.Empty : snmpAuthData.ContextName),
                variables,
                privacy,
                Messenger.MaxMessageSize,
                report);

            // No need to call HandleResponse. We have already handled the report to engine.
            ISnmpMessage response = request.GetResponse(timeoutMs, endPoint);

            // A report instead of a response means the agent refused the request at the security
            // layer.
            if (response is ReportMessage)
            {
                if (response.Pdu().Variables.Count == 0)
                {
                    throw new ArgumentException("Wrong report message received");
                }

                ObjectIdentifier id = response.Pdu().Variables[0].Id;
                // Only the out-of-time-window report is retried, once, passing the new report so
                // the request carries the agent's current engine time; any other report throws
                // with the library's message for that OID.
                if (id != Messenger.NotInTimeWindow)
                {
                    throw new ArgumentException(Messenger.GetErrorMessage(id));
                }

                // According to RFC 3414, send a second request and try again.
                response = new GetRequestMessage(
                VersionCode.V3,
                Messenger.NextMessageId,
                Messenger.NextRequestId,
                new OctetString(snmpAuthData.SecurityName),
                new OctetString(string.IsNullOrWhiteSpace(snmpAuthData.ContextName) ? string.Empty : snmpAuthData.ContextName),
                variables,
                privacy,
                Messenger.MaxMessageSize,
                response)
                .GetResponse(timeoutMs, endPoint);
            }
            else if (response.Pdu().ErrorStatus.ToInt32() != 0) // != ErrorCode.NoError
            {
                // A normal response with a non-zero error status becomes an ErrorException naming
                // the agent's address.
                throw ErrorException.Create(
                    "Error in response",
                    endPoint.Address,
                    response);
            }

            // Converts in the order the agent returned the variables.
            return response.Pdu().Variables.Select(x => new SnmpVariable()
            {
                Id = x.Id.ToString(),
                Data = x.Data.ToString(),
                Bytes = x.Data.ToBytes()
            }).ToArray();
        }
    }

    /// <summary>
    /// Pings every address from startAddress to endAddress inclusive and returns those that
    /// answered. CheckLocalSubnetRange limits both ends to one private subnet with start not above
    /// end, so the range has between 1 and 256 addresses.
    /// </summary>
    public static async Task<string[]> PingRangeAsync(string startAddress, string endAddress, int attempts = 1, int timeoutMs = 1000, CancellationToken cancellationToken = default)
    {
        NetworkAssistant.CheckLocalSubnetRange(startAddress, endAddress);
        List<IPAddress> ipAddresses = new List<IPAddress>();
        var startAddressInt = startAddress.AddressToInt();
        // End minus start plus one counts both ends; indexes 0 to rangeCount - 1 are added back to
        // the start value to rebuild each address.
        var rangeCount = endAddress.AddressToInt() - startAddress.AddressToInt() + 1;

        // At most one probe per processor core runs at a time, each blocking for up to attempts ×
        // timeoutMs.
        var result = await Task.Run(() => Parallel.ForEach(
                Enumerable.Range(0, (int)rangeCount),
                new ParallelOptions()
                {
                    MaxDegreeOfParallelism = Environment.ProcessorCount,
                    CancellationToken = cancellationToken,
                },
                (v) =>
                {
                    try
                    {
                        var address = (startAddressInt + v).IntToAddress();

                        // An address that throws while pinging is treated like one that did not
                        // answer.
                        if (NetworkAssistant.Ping($"{address}", attempts, timeoutMs, out var _))
                        {
                            // The list is shared by all parallel probes, so each add is locked;
                            // answers are stored in finishing order, not address order.
                            lock (ipAddresses)
                            {
                                ipAddresses.Add(address);
                            }
                        }
                    }
                    catch
                    {

                    }
                }));

        // The loop runs on the thread pool, so the caller's thread is not held for the scan, and
        // it has ended when awaited. Cancellation throws out of ForEach before this point.
        while (!result.IsCompleted)
        {
            await Task.Delay(100);
        }

        return ipAddresses.Select(x => $"{x}").ToArray();
    }

    /// <summary>
    /// Sends up to attempts echo requests and returns true at the first success, with elapsedMs
    /// timing that one attempt only. Failed or throwing attempts are tried again; when all fail, or
    /// attempts is zero or less, it returns false with elapsedMs 0.
    /// </summary>
    [DebuggerStepThrough]
    public static bool Ping(string host, int attempts, int timeoutMs, out long elapsedMs)
    {
        if (string.IsNullOrWhiteSpace(host))
            throw new ArgumentNullException(nameof(host));

        elapsedMs = 0;
        Ping ping = new Ping();

        for (int i = 0; i < attempts; i++)
        {
            try
            {
                // A new stopwatch per attempt keeps the time of earlier failed attempts out of
                // elapsedMs.
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                var reply = ping.Send(host, timeoutMs);

                if (reply != null && reply.Status == IPStatus.Success)
                {
                    elapsedMs = stopwatch.ElapsedMilliseconds;
                    return true;
                }
            }
            catch
            {

            }
        }

        return false;
    }

    /// <summary>
    /// Same scan as PingRangeAsync, but an address counts as up when a TCP connection to port
    /// succeeds within timeoutMs.
    /// </summary>
    public static async Task<string[]> PingPortRange(string startAddress, string endAddress, int port, int timeoutMs = 1000, CancellationToken cancellationToken = default)
    {
        NetworkAssistant.CheckLocalSubnetRange(startAddress, endAddress);
        List<IPAddress> ipAddresses = new List<IPAddress>();
        var startAddressInt = startAddress.AddressToInt();
        var rangeCount = endAddress.AddressToInt() - startAddress.AddressToInt() + 1;

        var result = await Task.Run(() => Parallel.ForEach(
                Enumerable.Range(0, (int)rangeCount),
                new ParallelOptions()
                {
                    MaxDegreeOfParallelism = Environment.ProcessorCount,
                    CancellationToken = cancellationToken,
                },
                (v) =>
                {
                    try
                    {
                        var address = (startAddressInt + v).IntToAddress();

                        if (NetworkAssistant.PingPort($"{address}", port, timeoutMs, out var _))
                        {
                            lock (ipAddresses)
                            {
                                ipAddresses.Add(address);
                            }
                        }
                    }
                    catch
                    {

                    }
                }));

        while (!result.IsCompleted)
        {
            await Task.Delay(100);
        }

        return ipAddresses.Select(x => $"{x}").ToArray();
    }

    /// <summary>
    /// Tries a TCP connection to host and port and reports whether it opened within timeoutMs;
    /// elapsedMs is the wall time of the whole try, including a timeout.
    /// </summary>
    [DebuggerStepThrough]
    public static bool PingPort(string host, int port, int timeoutMs, out long elapsedMs)
    {
        if (string.IsNullOrWhiteSpace(host))
            throw new ArgumentNullException(nameof(host));

        // Lowercasing lets the host name comparison below ignore case.
        host = host.ToLower();
        var hostName = (NetworkAssistant.GetHostName() ?? string.Empty).ToLower();

        // For any host other than this machine, a missing network returns false at once instead of
        // waiting out the timeout.
        if (host != hostName && host != "localhost" && host != "127.0.0.1")
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                elapsedMs = 0;
                return false;
            }
        }

        // The socket is IPv4 only, so a host that resolves only to IPv6 cannot connect.
        using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        {
            client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 0)); // Force quick aborts on dispose.
            var start = DateTime.Now;
            // Asyncronously attempt to connect to the remote host and port.
            IAsyncResult iResult = client.BeginConnect(host, port, null, null);

            // Grab the WaitHandle of the IAsyncResult so we can close it later.
            var waitHandle = iResult.AsyncWaitHandle;
            bool connected = true;

            try
            {
                // Wait the specified timeout for the connection to complete.
                if (!iResult.AsyncWaitHandle.WaitOne(timeoutMs, false))
                {
                    // Close the connection if we timed out.
                    client.Close();
                    // After Close, EndConnect throws, which the catch swallows; connected is
                    // already false either way.
                    connected = false;
                }

                // Required to check for errors and throws exception if there is an error.
                client.EndConnect(iResult);
            }
            catch
            {
                connected = false;
            }
            finally
            {
                // The wait handle is released in every path, whether the connect worked, failed or
                // timed out.
                waitHandle.Close();
                waitHandle.Dispose();
            }

            elapsedMs = (long)DateTime.Now.Subtract(start).TotalMilliseconds;
            return connected;
        }
    }

    /// <summary>
    /// Returns the hardware address ARP resolves for a private IPv4 address; CheckLocalAddress
    /// throws first when the address is blank, not private or not valid.
    /// </summary>
    [DebuggerStepThrough]
    public static PhysicalAddress Lookup(string address)
    {
        NetworkAssistant.CheckLocalAddress(address);
        return Arp.Lookup(IPAddress.Parse(address));
    }

    /// <summary>
    /// Resolves the hardware address of each address in the range, keyed by address text; addresses
    /// with no entry or that throw are left out.
    /// </summary>
    public static async Task<Dictionary<string, string>> LookupRangeAsync(string startAddress, string endAddress, CancellationToken cancellationToken = default)
    {
        NetworkAssistant.CheckLocalSubnetRange(startAddress, endAddress);
        var data = new Dictionary<string, string>();
        long startAddressInt = startAddress.AddressToInt();
        long rangeCount = endAddress.AddressToInt() - startAddress.AddressToInt() + 1;

        var result = await Task.Run(() => Parallel.ForEach(
                Enumerable.Range(0, (int)rangeCount),
                new ParallelOptions()
                {
                    MaxDegreeOfParallelism = Environment.ProcessorCount,
                    CancellationToken = cancellationToken,
                },
                (v) =>
                {
                    try
                    {
                        var address = (startAddressInt + v).IntToAddress();
                        var result = NetworkAssistant.Lookup($"{address}");

                        if (result is not null)
                        {
                            lock (data)
                            {
                                // Keys cannot collide because each index gives a different
                                // address, so Add does not throw here.
                                data.Add($"{address}", $"{result}");
                            }
                        }
                    }
                    catch
                    {

                    }
                }));

        while (!result.IsCompleted)
        {
            await Task.Delay(100);
        }

        return data;
    }

    /// <summary>
    /// Throws when address is blank or not private, then lets IPAddress.Parse throw for a malformed
    /// one.
    /// </summary>
    public static void CheckLocalAddress(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
            throw new ArgumentNullException(nameof(address));
        // IsLocal parses each part as a number, so a non-numeric part fails there with a
        // FormatException before the parse below.
        if (!NetworkAssistant.IsLocal(address))
            throw new ArgumentException($"{nameof(address)} must be local");

        // Check valid addresses...
        IPAddress.Parse(address);
    }

    public static void CheckLocalSubnetRange(string startAddress, string endAddress)
    {
        if (string.IsNullOrWhiteSpace(startAddress))
            throw new ArgumentNullException(nameof(startAddress));
        if (!NetworkAssistant.IsLocal(startAddress))
            throw new ArgumentException($"{nameof(startAddress)} must be local");
        if (string.IsNullOrWhiteSpace(endAddress))
            throw new ArgumentNullException(nameof(endAddress));
        if (!NetworkAssistant.IsLocal(endAddress))
            throw new ArgumentException($"{nameof(endAddress)} must be local");

        // Check valid addresses...
        IPAddress.Parse(startAddress);
        IPAddress.Parse(endAddress);

        // The first three parts are compared as text, so "010" and "10" count as different.
        var startAddressBytes = startAddress.Split('.');
        var endAddressBytes = endAddress.Split('.');

        if (startAddressBytes[0] != endAddressBytes[0] ||
            startAddressBytes[1] != endAddressBytes[1] ||
            startAddressBytes[2] != endAddressBytes[2])
            throw new ArgumentException($"Only one subnet allowed");

        if (int.Parse(startAddressBytes[3]) > int.Parse(endAddressBytes[3]))
            throw new ArgumentException($"The start address cannot be greater than the end address");
    }

    public static bool IsLocal(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
            throw new ArgumentNullException(nameof(address));

        // Empty parts are dropped before int.Parse, so "10..1" still reads as starting with 10.
        int[] arValue = address.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s)).ToArray();

        if (address == "127.0.0.1" ||
            arValue[0] == 10 ||
            (arValue[0] == 192 && arValue[1] == 168) ||
            (arValue[0] == 172 && arValue[1] >= 16 && arValue[1] <= 31))
            return true;

        return false;
    }

    /// <summary>
    /// Decides by adapter name alone, with case-sensitive matches on these fixed prefixes and
    /// words.
    /// </summary>
    public static bool IsVirtual(NetworkInterface adapter)
    {
        return adapter.Name.StartsWith("VMware") || adapter.Name.StartsWith("vEthernet") || adapter.Name.Contains("Virtual") || adapter.Name.Contains("Host-Only");
    }

    /// <summary>
    /// Gives null instead of throwing when the local host name cannot be read; PingPort turns that
    /// into an empty string.
    /// </summary>
    public static string? GetHostName()
    {
        try
        {
            return Dns.GetHostName();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Uses the address's IPv4 mask, so it serves only the IPv4 entries GetBroadcastAddresses
    /// passes in.
    /// </summary>
    private static IPAddress GetBroadcastAddress(UnicastIPAddressInformation unicastAddress)
    {
        return GetBroadcastAddress(unicastAddress.Address, unicastAddress.IPv4Mask);
    }

    private static IPAddress GetBroadcastAddress(IPAddress address, IPAddress mask)
    {
        // Both values are read with the same byte order and rebuilt with it too, and the OR and
        // NOT work bit by bit, so the result is correct whatever the machine's byte order.
        uint ipAddress = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
        uint ipMaskV4 = BitConverter.ToUInt32(mask.GetAddressBytes(), 0);
        uint broadCastIpAddress = ipAddress | ~ipMaskV4;

        return new IPAddress(BitConverter.GetBytes(broadCastIpAddress));
    }

    /// <summary>
    /// Runs one discovery broadcast on the options' endpoint and turns each answering agent into a
    /// device that holds the variable it reported, if any, and this one options entry.
    /// </summary>
    private static async Task<SnmpDevice[]> InnerDiscoverySnmpDevicesAsync(SnmpDiscoveryOptions discoveryOptions, int intervalMs)
    {
        OctetString community = null;

        // A community is sent only for SnmpAuthData with a non-blank community; v3 data and blank
        // communities send null.
        if (discoveryOptions.SnmpAuthData is SnmpAuthData snmpAuthV2 && !string.IsNullOrWhiteSpace(snmpAuthV2.Community))
        {
            community = new OctetString(snmpAuthV2.Community);
        }

        var endPoint = discoveryOptions.BroadcastEndpoint.ParseIPEndPoint();

        var rawDevices = new List<AgentFoundEventArgs>();
        // AgentFound may be raised from other threads, so adds to the list are locked.
        EventHandler<AgentFoundEventArgs> agentFound = (s, e) => { lock (rawDevices) rawDevices.Add(e); };
        // The discoverer is shared, so a handler attached here also sees agents from any other
        // discovery running on it at the same time.
        _discoverer.AgentFound += agentFound;

        try
        {
            await _discoverer.DiscoverAsync(discoveryOptions.SnmpAuthData.Version, endPoint, community, intervalMs);
        }
        finally
        {
            // Detaching in finally keeps handlers from piling up on the shared discoverer when
            // discovery throws.
            _discoverer.AgentFound -= agentFound;
        }

        var devices = new List<SnmpDevice>();

        lock (rawDevices)
        {
            // An agent whose variable is missing or does not parse gets an empty Variables array
            // instead of null.
            devices.AddRange(rawDevices.Select(x => new SnmpDevice()
            {
                Endpoint = $"{x.Agent}",
                Variables = x.Variable?.ParseSnmpVariable() is { } variable ? new[] { variable } : Array.Empty<SnmpVariable>(),
                DiscoveryOptions = new SnmpDiscoveryOptions[] { discoveryOptions }
            }));
        }

        return devices.ToArray();
    }

    /// <summary>
    /// Probes each address of the range on the options' port with a single SNMP get and keeps every
    /// address that answers with a value. Any exception, a timeout included, counts as no device.
    /// </summary>
    private static async Task<SnmpDevice[]> InnerScanSnmpDevicesAsync(SnmpScanOptions discoveryOptions, int timeoutMs, CancellationToken cancellationToken = default)
    {
        NetworkAssistant.CheckLocalSubnetRange(discoveryOptions.StartAddress, discoveryOptions.EndAddress);
        // Includes virtual adapters, so their broadcast addresses are skipped too.
        var broadcastAddresses = NetworkAssistant.GetBroadcastAddresses();
        var snmpDevices = new List<SnmpDevice>();
        long startAddressInt = discoveryOptions.StartAddress.AddressToInt();
        long rangeCount = discoveryOptions.EndAddress.AddressToInt() - discoveryOptions.StartAddress.AddressToInt() + 1;

        var result = await Task.Run(() => Parallel.ForEach(
                Enumerable.Range(0, (int)rangeCount),
                new ParallelOptions()
                {
                    MaxDegreeOfParallelism = Environment.ProcessorCount,
                    CancellationToken = cancellationToken,
                },
                (v) =>
                {
                    var address = (startAddressInt + v).IntToAddress();

                    try
                    {
                        // Broadcast addresses are skipped so they are not probed as if they were
                        // hosts.
                        if (broadcastAddresses.Contains($"{address}")) return;

                        string endpoint = $"{address}:{discoveryOptions.Port}";
                        // The answered variable is stored on the device, so SnmpExpandDevices does
                        // not ask for this OID again.
                        var result = NetworkAssistant.SnmpGet(endpoint, discoveryOptions.SnmpAuthData, new string[] { "1.3.6.1.2.1.1.3.0" }, timeoutMs).FirstOrDefault();

                        if (result is not null)
                        {
                            lock (snmpDevices)
                            {
                                snmpDevices.Add(new SnmpDevice()
                                {
                                    Endpoint = endpoint,
                                    Variables = new SnmpVariable[] { result },
                                    DiscoveryOptions = new SnmpScanOptions[] { discoveryOptions }
                                });
                            }
                        }

                    }
                    catch
                    {

                    }

                }));

        while (!result.IsCompleted)
        {
            await Task.Delay(100);
        }

        return snmpDevices.ToArray();
    }

    /// <summary>
    /// Maps the security level to library flags, picks the authentication provider only when
    /// authentication is on, and wraps it in a privacy provider. DES is the only privacy method
    /// handled, and only where the runtime supports it; any other method throws.
    /// </summary>
    private static IPrivacyProvider GetPrivacyProvider(SnmpV3AuthData snmpAuthData)
    {
        Levels level;

        // Reportable is set at every level, so the agent can answer with report messages such as
        // the time-window report SnmpGet retries on.
        switch (snmpAuthData.SecurityLevel)
        {
            case SnmpV3SecurityLevel.NoAuthNoPriv:
                level = Levels.Reportable;
                break;
            case SnmpV3SecurityLevel.AuthNoPriv:
                level = Levels.Authentication | Levels.Reportable;
                break;
            case SnmpV3SecurityLevel.AuthPriv:
                level = Levels.Privacy | Levels.Authentication | Levels.Reportable;
                break;
            default: throw new ArgumentException("No such security level: " + snmpAuthData.SecurityLevel.ToString());
        }   

        // Without authentication the default provider is used and AuthMethod and AuthPassphrase
        // are ignored.
        IAuthenticationProvider auth = (level & Levels.Authentication) == Levels.Authentication
            ? GetAuthenticationProviderByName(snmpAuthData.AuthMethod, snmpAuthData.AuthPassphrase)
            : DefaultAuthenticationProvider.Instance;
        IPrivacyProvider privacy;

        if ((level & Levels.Privacy) == Levels.Privacy)
        {
            if (snmpAuthData.PrivacyMethod == SnmpV3PrivacyMethod.DES)
            {
                if (DESPrivacyProvider.IsSupported)
                {
                    privacy = new DESPrivacyProvider(new OctetString(snmpAuthData.PrivacyPassphrase), auth);
                }
                else
                {
                    throw new ArgumentException("DES (ECB) is not supported by .NET Core");
                } 
            }
            else
            {
                throw new ArgumentException("No such privacy method: " + snmpAuthData.PrivacyMethod.ToString());
            }
        }
        else
        {
            // Without privacy, messages go unencrypted but still carry the authentication provider
            // chosen above.
            privacy = new DefaultPrivacyProvider(auth);
        }

        return privacy;
    }

    /// <summary>
    /// Only MD5 and SHA are mapped, SHA to SHA-1; any other method throws.
    /// </summary>
    private static IAuthenticationProvider GetAuthenticationProviderByName(SnmpV3AuthMethod method, string phrase)
    {
        switch (method)
        { 
            case SnmpV3AuthMethod.MD5:
                return new MD5AuthenticationProvider(new OctetString(phrase));
            case SnmpV3AuthMethod.SHA:
                return new SHA1AuthenticationProvider(new OctetString(phrase));
            default:
                throw new ArgumentException("No such authentication method: " + method.ToString());
        }
    }

}
