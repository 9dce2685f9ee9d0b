/*
 * Case-insensitive ordinal string checks; each one calls an instance method on @string, so a null
 * receiver throws NullReferenceException.
 */
using System;

namespace CYRORIO.Stat.Models.Extensions
{
    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string @string, string value)
        {
            return @string.Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool StartsWithIgnoreCase(this string @string, string value)
        {
            return @string.StartsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string @string, string value)
        {
            // IndexOf returns -1 when value is absent, so >= 0 means found; an empty value is
            // found at index 0.
            return @string.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
