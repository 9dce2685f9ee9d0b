using System.Text;

namespace CYRORIO.Agent.Helpers
{
    /// <summary>
    /// The string extensions for attaches.
    /// </summary>
    public static class ReportExtensions
    {
        /// <summary>
        /// Cuts the report if it's too big.
        /// </summary>
        /// <param name="report">The file content.</param>
        /// <returns>New content.</returns>
        public static string CutReport(this string report)
        {
            // Null, empty and whitespace-only input all become an empty string.
            if (string.IsNullOrWhiteSpace(report))
            {
                return string.Empty;
            }

            // 100 kb
            if (report.Length <= 102400)
            {
                return report;
            }

            StringBuilder sb = new StringBuilder();
            // For a 200000-character report this keeps characters 0 to 101368, then the marker,
            // then the last 1024 starting at 198976.
            sb.Append(report, 0, 101369); // 99 kb
            sb.AppendLine(string.Empty);
            sb.AppendLine("Обрезано! Прочитайте лог для подробностей!");
            // и еще хвост, журнала
            sb.Append(report, report.Length - 1024, 1024);

            return sb.ToString();
        }
    }
}
