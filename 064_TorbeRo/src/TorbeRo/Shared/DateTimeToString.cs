/*
 * Formats a DateTime bound value as text, using the optional StringFormat pattern when it is set
 * and the current culture's short date otherwise.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace TorbeRo.Shared
{
    [Obfuscation()]
    public class DateTimeToString : ConvertorBase<DateTimeToString>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var date = (DateTime)value;
            // A null or empty StringFormat falls back to ToShortDateString, and a non-DateTime
            // value fails at the cast.
            return !string.IsNullOrEmpty(StringFormat) ? date.ToString(StringFormat) : date.ToShortDateString();
        }
        public string StringFormat { get; set; }
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
