// Stand-in for Lextm.SharpSnmpLib (not served by NuGet): the SNMP data types the project uses and their BER encoding.
using System.Net;
using System.Numerics;
using System.Text;
using Lextm.SharpSnmpLib.Messaging;

namespace Lextm.SharpSnmpLib;

public enum VersionCode { V1 = 0, V2 = 1, V3 = 3 }

public enum SnmpType : byte
{
    Integer32 = 0x02, OctetString = 0x04, Null = 0x05, ObjectIdentifier = 0x06, Sequence = 0x30,
    IPAddress = 0x40, Counter32 = 0x41, Gauge32 = 0x42, TimeTicks = 0x43, Opaque = 0x44, Counter64 = 0x46,
    NoSuchObject = 0x80, NoSuchInstance = 0x81, EndOfMibView = 0x82,
    GetRequestPdu = 0xA0, GetNextRequestPdu = 0xA1, ResponsePdu = 0xA2, GetBulkRequestPdu = 0xA5, ReportPdu = 0xA8
}

public interface ISnmpData
{
    SnmpType TypeCode { get; }
    /// <summary>The full BER encoding: type, length, content.</summary>
    byte[] ToBytes();
}

/// <summary>Any value given by its type and BER content octets.</summary>
public class SnmpData : ISnmpData
{
    public SnmpType TypeCode { get; }
    protected readonly byte[] Content;

    public SnmpData(SnmpType type, byte[] content) { TypeCode = type; Content = content; }

    public byte[] ToBytes() => Ber.Tlv((byte)TypeCode, Content);

    public override string ToString() => TypeCode switch
    {
        SnmpType.Counter32 or SnmpType.Gauge32 or SnmpType.Counter64 => Ber.Unsigned(Content).ToString(),
        SnmpType.TimeTicks => TimeSpan.FromMilliseconds((double)Ber.Unsigned(Content) * 10).ToString(),
        SnmpType.IPAddress => new IPAddress(Content).ToString(),
        SnmpType.NoSuchObject or SnmpType.NoSuchInstance or SnmpType.EndOfMibView or SnmpType.Null => TypeCode.ToString(),
        _ => Convert.ToHexString(Content)
    };

    internal static ISnmpData Decode(byte type, byte[] content) => (SnmpType)type switch
    {
        SnmpType.Integer32 => new Integer32((int)new BigInteger(content, false, true)),
        SnmpType.OctetString => new OctetString(content),
        SnmpType.ObjectIdentifier => new ObjectIdentifier(content),
        _ => new SnmpData((SnmpType)type, content)
    };
}

public sealed class Integer32 : SnmpData
{
    private readonly int _value;
    public Integer32(int value) : base(SnmpType.Integer32, new BigInteger(value).ToByteArray(false, true)) { _value = value; }
    public int ToInt32() => _value;
    public override string ToString() => _value.ToString();
}

public sealed class OctetString : SnmpData
{
    public OctetString(string text) : base(SnmpType.OctetString, Encoding.UTF8.GetBytes(text ?? "")) { }
    public OctetString(byte[] raw) : base(SnmpType.OctetString, raw) { }
    public override string ToString() => Encoding.UTF8.GetString(Content);
}

public sealed class ObjectIdentifier : SnmpData, IEquatable<ObjectIdentifier>
{
    private readonly uint[] _arcs;

    public ObjectIdentifier(string text) : this(text.Trim('.').Split('.').Select(uint.Parse).ToArray()) { }

    public ObjectIdentifier(uint[] arcs) : base(SnmpType.ObjectIdentifier, Encode(arcs)) { _arcs = arcs; }

    internal ObjectIdentifier(byte[] content) : this(Decode(content)) { }

    public uint[] ToNumerical() => _arcs;

    internal bool IsUnder(ObjectIdentifier root) => _arcs.Length > root._arcs.Length && _arcs.Take(root._arcs.Length).SequenceEqual(root._arcs);

    private static byte[] Encode(uint[] arcs)
    {
        if (arcs.Length < 2) throw new ArgumentException("An OID needs at least two arcs");
        var result = new List<byte>();
        foreach (var arc in arcs.Skip(2).Prepend(arcs[0] * 40 + arcs[1]))
        {
            var chunk = new Stack<byte>();
            var v = arc;
            do { chunk.Push((byte)((v & 0x7F) | (chunk.Count > 0 ? 0x80u : 0u))); v >>= 7; } while (v > 0);
            result.AddRange(chunk);
        }
        return result.ToArray();
    }

    private static uint[] Decode(byte[] content)
    {
        var arcs = new List<uint>();
        uint v = 0;
        foreach (var b in content)
        {
            v = (v << 7) | (uint)(b & 0x7F);
            if ((b & 0x80) != 0) continue;
            if (arcs.Count == 0) { arcs.Add(Math.Min(v / 40, 2)); arcs.Add(v - arcs[0] * 40); }
            else arcs.Add(v);
            v = 0;
        }
        return arcs.ToArray();
    }

    public override string ToString() => string.Join(".", _arcs);
    public bool Equals(ObjectIdentifier other) => other is not null && _arcs.SequenceEqual(other._arcs);
    public override bool Equals(object obj) => Equals(obj as ObjectIdentifier);
    public override int GetHashCode() => ToString().GetHashCode();
    public static bool operator ==(ObjectIdentifier a, ObjectIdentifier b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ObjectIdentifier a, ObjectIdentifier b) => !(a == b);
}

public sealed class Variable
{
    public Variable(ObjectIdentifier id) : this(id, new SnmpData(SnmpType.Null, Array.Empty<byte>())) { }
    public Variable(ObjectIdentifier id, ISnmpData data) { Id = id; Data = data; }

    public ObjectIdentifier Id { get; }
    public ISnmpData Data { get; }

    public override string ToString() => $"Variable: Id: {Id}; Data: {Data}";
}

public sealed class ErrorException : Exception
{
    private ErrorException(string message) : base(message) { }

    public IPAddress Agent { get; private init; }
    public ISnmpMessage Body { get; private init; }

    public static ErrorException Create(string message, IPAddress agent, ISnmpMessage body) =>
        new($"{message}: agent {agent}, error status {body?.Pdu().ErrorStatus.ToInt32()}, index {body?.Pdu().ErrorIndex.ToInt32()}") { Agent = agent, Body = body };
}

/// <summary>BER (X.690) type-length-value coding.</summary>
internal static class Ber
{
    public static byte[] Tlv(byte type, byte[] content)
    {
        var result = new List<byte> { type };
        if (content.Length < 0x80) result.Add((byte)content.Length);
        else
        {
            var len = new BigInteger(content.Length).ToByteArray(true, true);
            result.Add((byte)(0x80 | len.Length));
            result.AddRange(len);
        }
        result.AddRange(content);
        return result.ToArray();
    }

    public static byte[] Sequence(byte type, params byte[][] items) => Tlv(type, items.SelectMany(x => x).ToArray());

    /// <summary>Reads one TLV at pos and moves pos past it.</summary>
    public static (byte Type, byte[] Content) Read(byte[] data, ref int pos)
    {
        var type = data[pos++];
        int length = data[pos++];
        if ((length & 0x80) != 0)
        {
            var n = length & 0x7F;
            length = 0;
            for (var i = 0; i < n; i++) length = (length << 8) | data[pos++];
        }
        if (length < 0 || pos + length > data.Length) throw new FormatException("Truncated BER value");
        var content = data.AsSpan(pos, length).ToArray();
        pos += length;
        return (type, content);
    }

    public static List<(byte Type, byte[] Content)> ReadAll(byte[] data)
    {
        var items = new List<(byte, byte[])>();
        for (var pos = 0; pos < data.Length;) items.Add(Read(data, ref pos));
        return items;
    }

    public static ulong Unsigned(byte[] content) => (ulong)new BigInteger(content, true, true);
}
