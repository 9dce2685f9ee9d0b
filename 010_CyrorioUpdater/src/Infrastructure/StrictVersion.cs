namespace Cyrorio.Updater.Infrastructure;

/// <summary>
/// Versions are exactly three dot-separated decimal numbers ("2.1.0"): no sign, whitespace,
/// leading zeros or fourth part.
/// </summary>
public static class StrictVersion
{
    public static Version Parse(string value) =>
        TryParse(value, out var version) ? version : throw new FormatException($"'{value}' is not a strict x.y.z version.");

    public static bool TryParse(string? value, out Version version)
    {
        version = null!;
        var parts = value?.Split('.');
        if (parts is not { Length: 3 } || parts.Any(part =>
                part.Length is 0 or > 9 || !part.All(char.IsAsciiDigit) || (part.Length > 1 && part[0] == '0')))
        {
            return false;
        }

        version = new Version(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
        return true;
    }

    public static string Format(Version version) => $"{version.Major}.{version.Minor}.{version.Build}";
}

public sealed class UpdateDeferredException(string message, Exception? inner = null) : Exception(message, inner);

public sealed class UpdateRolledBackException(string message, Exception inner) : Exception(message, inner);
