// Stand-in for Lextm.SharpSnmpLib.Security (not served by NuGet): the SNMP v3 credential holders the project names.
// They only carry the settings; v3 requests fail in the Messaging stand-in with NotSupportedException.
namespace Lextm.SharpSnmpLib.Security;

[Flags]
public enum Levels { None = 0, Authentication = 1, Privacy = 2, Reportable = 4 }

public interface IAuthenticationProvider { }

public interface IPrivacyProvider
{
    IAuthenticationProvider AuthenticationProvider { get; }
}

public sealed class DefaultAuthenticationProvider : IAuthenticationProvider
{
    public static DefaultAuthenticationProvider Instance { get; } = new();
}

public sealed class MD5AuthenticationProvider(OctetString phrase) : IAuthenticationProvider
{
    public OctetString Phrase { get; } = phrase;
}

public sealed class SHA1AuthenticationProvider(OctetString phrase) : IAuthenticationProvider
{
    public OctetString Phrase { get; } = phrase;
}

public sealed class DefaultPrivacyProvider(IAuthenticationProvider auth) : IPrivacyProvider
{
    public IAuthenticationProvider AuthenticationProvider { get; } = auth;
}

public sealed class DESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : IPrivacyProvider
{
    public static bool IsSupported => true;
    public OctetString Phrase { get; } = phrase;
    public IAuthenticationProvider AuthenticationProvider { get; } = auth;
}
