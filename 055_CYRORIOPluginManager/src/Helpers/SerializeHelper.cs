/*
 * Holds shared System.Text.Json settings and extension helpers. Output is compact camelCase for
 * transport or indented camelCase for display, and input is read case-insensitively.
 */
using System.Text.Json;

namespace CYRORIO.Plugin.Manager.Helpers
{
    public static class SerializeHelper
    {
        public static JsonSerializerOptions JsonSerializerOptions { get; private set; } = new JsonSerializerOptions
        {
            WriteIndented = false,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        public static JsonSerializerOptions JsonSerializerOptionsForDisplay { get; private set; } = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        /// <summary>
        /// No naming policy is set here. Case-insensitive matching is what lets camelCase JSON
        /// written above bind back to PascalCase properties.
        /// </summary>
        public static JsonSerializerOptions JsonDeserializerOptions { get; private set; } = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        public static string Serialize<T>(this T obj)
        {
            return JsonSerializer.Serialize(obj, JsonSerializerOptions);
        }

        public static string SerializeForDisplay<T>(this T obj)
        {
            return JsonSerializer.Serialize(obj, JsonSerializerOptionsForDisplay);
        }

        /// <summary>
        /// Uses options from the caller, and through the object parameter it serializes the runtime
        /// type of obj rather than a generic T.
        /// </summary>
        public static string Serialize(object obj, JsonSerializerOptions jsonSerializerOptions)
        {
            return JsonSerializer.Serialize(obj, jsonSerializerOptions);
        }

        public static T Deserialize<T>(this string json)
        {
            return JsonSerializer.Deserialize<T>(json, JsonDeserializerOptions);
        }

        /// <summary>
        /// Copies by round-tripping through JSON, so only members the serializer both writes and
        /// reads survive. Property FooBar is written as fooBar and read back into FooBar, even when
        /// T differs from obj's type.
        /// </summary>
        public static T DeepCopy<T>(object obj)
        {
            var json = JsonSerializer.Serialize(obj, JsonSerializerOptions);
            return JsonSerializer.Deserialize<T>(json, JsonDeserializerOptions);
        }
    }
}
