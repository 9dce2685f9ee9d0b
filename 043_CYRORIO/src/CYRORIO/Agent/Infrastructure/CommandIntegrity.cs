/*
 * Produces a lowercase SHA-256 hex digest of a JSON payload in a canonical form and checks a
 * supplied hash against it. ComputePayloadHash writes the element through WriteCanonical into
 * memory and hashes the bytes. PayloadHashMatches strips an optional "sha256:" prefix, lowercases
 * the supplied hash, and compares it in fixed time.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Infrastructure;

public static class CommandIntegrity
{
    /// <summary>
    /// Computes a canonical SHA-256 over nested JSON. Object properties are
    /// sorted recursively and output uses minimal JSON syntax.
    /// </summary>
    public static string ComputePayloadHash(JsonElement payload)
    {
        using var buffer = new MemoryStream();
        using var writer = new Utf8JsonWriter(buffer);
        WriteCanonical(payload, writer);
        writer.Flush();

        // GetBuffer returns the whole backing array, which can be longer than the data, so only
        // the first Length bytes are hashed.
        var hash = SHA256.HashData(buffer.GetBuffer().AsSpan(0, checked((int)buffer.Length)));
        return Convert.ToHexStringLower(hash);
    }

    public static bool PayloadHashMatches(JsonElement payload, string expectedHash)
    {
        if (string.IsNullOrWhiteSpace(expectedHash)) return false;

        // The prefix matches case-insensitively, so "SHA256:ab12" and "ab12" are treated alike.
        var normalized = expectedHash.StartsWith(
            "sha256:",
            StringComparison.OrdinalIgnoreCase)
            ? expectedHash["sha256:".Length..]
            : expectedHash;

        var computed = Encoding.ASCII.GetBytes(ComputePayloadHash(payload));
        var provided = Encoding.ASCII.GetBytes(normalized.ToLowerInvariant());
        // FixedTimeEquals compares the contents without an early exit; a length mismatch fails
        // before it is called.
        return computed.Length == provided.Length
               && CryptographicOperations.FixedTimeEquals(computed, provided);
    }

    private static void WriteCanonical(JsonElement element, Utf8JsonWriter writer)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                writer.WriteStartObject();
                // Sorting names ordinally makes key order irrelevant: {"b":1,"a":2} and
                // {"a":2,"b":1} hash the same.
                foreach (var property in element.EnumerateObject()
                             .OrderBy(property => property.Name, StringComparer.Ordinal))
                {
                    writer.WritePropertyName(property.Name);
                    WriteCanonical(property.Value, writer);
                }
                writer.WriteEndObject();
                break;

            case JsonValueKind.Array:
                writer.WriteStartArray();
                // Array elements keep their order, which is part of the hash.
                foreach (var item in element.EnumerateArray())
                    WriteCanonical(item, writer);
                writer.WriteEndArray();
                break;

            case JsonValueKind.String:
                // The text is decoded and then re-escaped by the writer, so different escapings of
                // the same string produce the same bytes.
                writer.WriteStringValue(element.GetString());
                break;

            case JsonValueKind.Number:
                // Numbers keep their source text, so 1 and 1.0 hash differently.
                writer.WriteRawValue(element.GetRawText(), skipInputValidation: true);
                break;

            case JsonValueKind.True:
                writer.WriteBooleanValue(true);
                break;

            case JsonValueKind.False:
                writer.WriteBooleanValue(false);
                break;

            case JsonValueKind.Null:
                writer.WriteNullValue();
                break;

            default:
                throw new JsonException($"Unsupported JSON value kind: {element.ValueKind}.");
        }
    }
}
