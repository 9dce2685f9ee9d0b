// Stand-in for Lextm.SharpSnmpLib.Messaging (not served by NuGet): SNMP v1/v2c get, get-next walk, get-bulk walk
// and broadcast discovery over UDP. SNMP v3 (USM) is not implemented: every v3 request fails with NotSupportedException.
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging;

public enum WalkMode { WithinSubtree }

public interface ISnmpMessage
{
    VersionCode Version { get; }
    ISnmpPdu Pdu();
}

public interface ISnmpPdu
{
    SnmpType TypeCode { get; }
    Integer32 RequestId { get; }
    Integer32 ErrorStatus { get; }
    Integer32 ErrorIndex { get; }
    IList<Variable> Variables { get; }
}

/// <summary>A v1/v2c message: version, community and one PDU.</summary>
public class SnmpMessage : ISnmpMessage, ISnmpPdu
{
    public SnmpMessage(VersionCode version, OctetString community, SnmpType type, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
    {
        if (version == VersionCode.V3) throw V3NotSupported();
        Version = version; Community = community; TypeCode = type; Variables = variables;
        RequestId = new Integer32(requestId); ErrorStatus = new Integer32(errorStatus); ErrorIndex = new Integer32(errorIndex);
    }

    public VersionCode Version { get; }
    public OctetString Community { get; }
    public SnmpType TypeCode { get; }
    public Integer32 RequestId { get; }
    public Integer32 ErrorStatus { get; }
    public Integer32 ErrorIndex { get; }
    public IList<Variable> Variables { get; }
    public ISnmpPdu Pdu() => this;

    public byte[] ToBytes() => Ber.Sequence((byte)SnmpType.Sequence,
        new Integer32((int)Version).ToBytes(),
        Community.ToBytes(),
        Ber.Sequence((byte)TypeCode, RequestId.ToBytes(), ErrorStatus.ToBytes(), ErrorIndex.ToBytes(),
            Ber.Sequence((byte)SnmpType.Sequence, Variables.Select(v => Ber.Sequence((byte)SnmpType.Sequence, v.Id.ToBytes(), v.Data.ToBytes())).ToArray())));

    public static SnmpMessage Parse(byte[] data)
    {
        var pos = 0;
        var message = Ber.ReadAll(Ber.Read(data, ref pos).Content);
        var version = (VersionCode)((Integer32)SnmpData.Decode(message[0].Type, message[0].Content)).ToInt32();
        if (version == VersionCode.V3) throw V3NotSupported();
        var pdu = Ber.ReadAll(message[2].Content);
        int Int(int i) => ((Integer32)SnmpData.Decode(pdu[i].Type, pdu[i].Content)).ToInt32();
        var variables = Ber.ReadAll(pdu[3].Content).Select(v =>
        {
            var pair = Ber.ReadAll(v.Content);
            return new Variable(new ObjectIdentifier(pair[0].Content), SnmpData.Decode(pair[1].Type, pair[1].Content));
        }).ToList();
        return new SnmpMessage(version, new OctetString(message[1].Content), (SnmpType)message[2].Type, Int(0), Int(1), Int(2), variables);
    }

    /// <summary>Sends this request and waits for the response with the same request ID.</summary>
    public SnmpMessage GetResponse(int timeout, IPEndPoint receiver)
    {
        using var socket = new Socket(receiver.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        socket.Connect(receiver);
        socket.Send(ToBytes());
        var buffer = new byte[Messenger.MaxMessageSize];
        var deadline = Environment.TickCount64 + timeout;
        while (true)
        {
            var left = deadline - Environment.TickCount64;
            if (left <= 0 || !socket.Poll((int)Math.Min(left * 1000, int.MaxValue), SelectMode.SelectRead))
                throw new TimeoutException($"No SNMP response from {receiver} within {timeout} ms");
            var length = socket.Receive(buffer);
            SnmpMessage response;
            try { response = Parse(buffer.AsSpan(0, length).ToArray()); }
            catch (FormatException) { continue; }
            catch (InvalidCastException) { continue; }
            catch (ArgumentOutOfRangeException) { continue; }
            if (response.RequestId.ToInt32() == RequestId.ToInt32()) return response;
        }
    }

    internal static NotSupportedException V3NotSupported() =>
        new("SNMP v3 is not supported by the SharpSnmpLib stand-in (stubs/SharpSnmpLib): use v1 or v2c");
}

/// <summary>A v3 get request. The stand-in has no USM, so it can't be built.</summary>
public sealed class GetRequestMessage : ISnmpMessage
{
    public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
        IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report) => throw SnmpMessage.V3NotSupported();

    public VersionCode Version => VersionCode.V3;
    public ISnmpPdu Pdu() => throw SnmpMessage.V3NotSupported();
}

/// <summary>A v3 report. Never received by the stand-in.</summary>
public sealed class ReportMessage : ISnmpMessage
{
    private ReportMessage() { }
    public VersionCode Version => VersionCode.V3;
    public ISnmpPdu Pdu() => throw SnmpMessage.V3NotSupported();
}

/// <summary>The v3 engine discovery exchange: not supported.</summary>
public sealed class Discovery
{
    internal Discovery() { }
    public ReportMessage GetResponse(int timeout, IPEndPoint receiver) => throw SnmpMessage.V3NotSupported();
}

public static class SnmpMessageExtension
{
    public static ISnmpMessage GetResponse(this ISnmpMessage request, int timeout, IPEndPoint receiver) =>
        request is SnmpMessage message ? message.GetResponse(timeout, receiver) : throw SnmpMessage.V3NotSupported();
}

public static class Messenger
{
    private static int _requestId = Random.Shared.Next(1, int.MaxValue / 2);

    public static int NextRequestId => Interlocked.Increment(ref _requestId);
    public static int NextMessageId => NextRequestId;
    public static int MaxMessageSize => 65507;
    public static ObjectIdentifier NotInTimeWindow { get; } = new("1.3.6.1.6.3.15.1.1.2.0");

    public static Discovery GetNextDiscovery(SnmpType type) => new();

    public static string GetErrorMessage(ObjectIdentifier id) => $"SNMP v3 report {id}";

    public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
    {
        var response = Request(version, endpoint, community, SnmpType.GetRequestPdu, 0, 0, variables, timeout);
        if (response.ErrorStatus.ToInt32() != 0) throw ErrorException.Create("Error in response", endpoint.Address, response);
        return response.Variables;
    }

    /// <summary>Walks with one get-next per step until a value falls outside the subtree.</summary>
    public static int Walk(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table, IList<Variable> list, int timeout, WalkMode mode)
    {
        var seed = table;
        while (true)
        {
            var response = Request(version, endpoint, community, SnmpType.GetNextRequestPdu, 0, 0, new List<Variable> { new(seed) }, timeout);
            // noSuchName (2) is how a v1 agent tells the end of its MIB.
            if (response.ErrorStatus.ToInt32() == 2) return list.Count;
            if (response.ErrorStatus.ToInt32() != 0) throw ErrorException.Create("Error in response", endpoint.Address, response);
            var next = response.Variables[0];
            if (!Append(next, table, list)) return list.Count;
            seed = next.Id;
        }
    }

    /// <summary>Walks with get-bulk requests of maxRepetitions values each.</summary>
    public static int BulkWalk(VersionCode version, IPEndPoint endpoint, OctetString community, OctetString context, ObjectIdentifier table,
        IList<Variable> list, int timeout, int maxRepetitions, WalkMode mode, IPrivacyProvider privacy, ISnmpMessage report)
    {
        if (version != VersionCode.V2) throw version == VersionCode.V3 ? SnmpMessage.V3NotSupported() : new NotSupportedException("Get-bulk needs SNMP v2c");
        var seed = table;
        while (true)
        {
            var response = Request(version, endpoint, community, SnmpType.GetBulkRequestPdu, 0, maxRepetitions, new List<Variable> { new(seed) }, timeout);
            if (response.ErrorStatus.ToInt32() != 0) throw ErrorException.Create("Error in response", endpoint.Address, response);
            if (response.Variables.Count == 0) return list.Count;
            foreach (var next in response.Variables)
            {
                if (!Append(next, table, list)) return list.Count;
                seed = next.Id;
            }
        }
    }

    private static bool Append(Variable next, ObjectIdentifier table, IList<Variable> list)
    {
        if (next.Data.TypeCode == SnmpType.EndOfMibView || !next.Id.IsUnder(table)) return false;
        list.Add(next);
        return true;
    }

    private static SnmpMessage Request(VersionCode version, IPEndPoint endpoint, OctetString community, SnmpType type, int field1, int field2, IList<Variable> variables, int timeout) =>
        new SnmpMessage(version, community, type, NextRequestId, field1, field2, variables).GetResponse(timeout, endpoint);
}

public sealed class AgentFoundEventArgs : EventArgs
{
    public AgentFoundEventArgs(IPEndPoint agent, Variable variable) { Agent = agent; Variable = variable; }
    public IPEndPoint Agent { get; }
    public Variable Variable { get; }
}

/// <summary>Sends one v1/v2c get of sysDescr to a (broadcast) endpoint and reports every agent that answers within the interval.</summary>
public sealed class Discoverer
{
    private static readonly ObjectIdentifier SysDescr = new("1.3.6.1.2.1.1.1.0");

    public event EventHandler<AgentFoundEventArgs> AgentFound;

    public async Task DiscoverAsync(VersionCode version, IPEndPoint broadcastAddress, OctetString community, int interval)
    {
        if (version == VersionCode.V3 || community is null) throw SnmpMessage.V3NotSupported();
        using var socket = new Socket(broadcastAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp) { EnableBroadcast = true };
        socket.Bind(new IPEndPoint(IPAddress.Any, 0));
        var request = new SnmpMessage(version, community, SnmpType.GetRequestPdu, Messenger.NextRequestId, 0, 0, new List<Variable> { new(SysDescr) });
        await socket.SendToAsync(request.ToBytes(), broadcastAddress);
        using var stop = new CancellationTokenSource(interval);
        var buffer = new byte[Messenger.MaxMessageSize];
        while (true)
        {
            SocketReceiveFromResult received;
            try { received = await socket.ReceiveFromAsync(buffer, new IPEndPoint(IPAddress.Any, 0), stop.Token); }
            catch (OperationCanceledException) { return; }
            try
            {
                var response = SnmpMessage.Parse(buffer.AsSpan(0, received.ReceivedBytes).ToArray());
                if (response.RequestId.ToInt32() != request.RequestId.ToInt32() || response.ErrorStatus.ToInt32() != 0) continue;
                AgentFound?.Invoke(this, new AgentFoundEventArgs((IPEndPoint)received.RemoteEndPoint, response.Variables.FirstOrDefault()));
            }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or ArgumentOutOfRangeException or NotSupportedException) { }
        }
    }
}
