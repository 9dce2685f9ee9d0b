// Stands in for the CronExpressionDescriptor package (not served by NuGet): turns the Quartz cron
// expressions the 066 schedules build into English text. Only GetDescription and the two options
// the callers set exist.
using System.Globalization;

namespace CronExpressionDescriptor
{
    public class Options
    {
        public string Locale { get; set; }
        /// <summary>True: day-of-week numbers count Sunday as 0; false: Sunday is 1 (Quartz).</summary>
        public bool DayOfWeekStartIndexZero { get; set; } = true;
    }

    public static class ExpressionDescriptor
    {
        private static readonly string[] Ordinals = { "", "first", "second", "third", "fourth", "fifth" };

        public static string GetDescription(string expression, Options options = null)
        {
            options ??= new Options();
            var f = (expression ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 6 || f.Length > 7)
            {
                throw new FormatException($"Error: Expression has {f.Length} parts. Exactly 6 or 7 parts are required.");
            }

            var text = $"At {Time(f[0], f[1], f[2])}";
            if (f[3].StartsWith("*/"))
            {
                text += $", every {Number(f[3][2..])} days";
            }
            else if (f[3] != "*" && f[3] != "?")
            {
                text += $", on day {Number(f[3])} of the month";
            }

            if (f[5].EndsWith('L'))
            {
                text += $", on the last {Day(f[5][..^1], options)} of the month";
            }
            else if (f[5].Contains('#'))
            {
                var p = f[5].Split('#');
                text += $", on the {Ordinals[Number(p[1])]} {Day(p[0], options)} of the month";
            }
            else if (f[5] != "*" && f[5] != "?")
            {
                var days = f[5].Split(',').Select(d => Day(d, options)).ToArray();
                text += days.Length == 1 ? $", only on {days[0]}" : $", only on {string.Join(", ", days[..^1])} and {days[^1]}";
            }

            if (f[4] != "*")
            {
                text += $", only in {CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(Number(f[4]))}";
            }
            return text;
        }

        private static string Time(string second, string minute, string hour)
        {
            var time = DateTime.MinValue.AddHours(Number(hour)).AddMinutes(Number(minute)).AddSeconds(Number(second));
            return time.ToString(time.Second == 0 ? "hh:mm tt" : "hh:mm:ss tt", CultureInfo.InvariantCulture);
        }

        private static string Day(string value, Options options)
        {
            if (!int.TryParse(value, out var n))
            {
                return Enum.GetNames<DayOfWeek>().FirstOrDefault(d => d.StartsWith(value, StringComparison.OrdinalIgnoreCase))
                    ?? throw new FormatException($"Unknown day of week '{value}'");
            }
            return ((DayOfWeek)((n - (options.DayOfWeekStartIndexZero ? 0 : 1) + 7) % 7)).ToString();
        }

        private static int Number(string value)
        {
            return int.TryParse(value, out var n) ? n : throw new FormatException($"Unsupported cron value '{value}'");
        }
    }
}
