/*
 * Reports the local time zone's offset from UTC, then derives minute and text forms from that
 * single lookup.
 */
using System;

namespace CYRORIO.Plugins.CommonDefines
{
    public static class TimeZoneHelper
    {
        /// <summary>
        /// 获取当前系统的时区偏移量
        /// 通过获取本地时区当前时间相对于UTC时间的偏移量来返回时间跨度
        /// </summary>
        /// <returns>返回当前时区的时间跨度偏移量</returns>
        public static TimeSpan GetTimeZoneOffset()
        {
            // Passing the current UTC instant gives the offset in effect now, so daylight saving
            // is included when active.
            return TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
        }
        /// <summary>
        /// 获取当前系统的时区偏移量（以分钟为单位）
        /// </summary>
        /// <returns>返回相对于UTC的时区偏移量，单位为分钟</returns>
        public static int GetTimeZoneOffsetInMinutes()
        {
            // For example, +05:30 becomes 330 and -05:00 becomes -300.
            return (int)GetTimeZoneOffset().TotalMinutes;
        }
        /// <summary>
        /// 获取当前时间及其时区偏移量的字符串表示
        /// 返回格式为：当前日期时间（UTC偏移量）
        /// </summary>
        /// <returns>
        /// 返回一个字符串，包含当前日期时间和时区偏移量
        /// 偏移量部分会显示小时和分钟，例如"UTC+08:00"或"UTC-05:30"
        /// </returns>
        public static string GetTimeOffsetString()
        {
            var offset = GetTimeZoneOffset();
            // For -05:30, Hours is -5, which D2 formats as "-05", and Abs turns Minutes -30 into
            // "30". The date part follows the current culture.
            return $"{DateTime.Now} (UTC{(offset.Hours >= 0 ? "+" : "")}{offset.Hours:D2}:{Math.Abs(offset.Minutes):D2})";
        }
        /// <summary>
        /// 获取带有UTC时区偏移量的当前日期时间字符串
        /// </summary>
        /// <returns>返回一个字符串,格式为"当前日期时间 (UTC±HH:mm)",例如:"2024-03-14 15:30:00 (UTC+08:00)"</returns>
        public static string GetDateTimeWithOffsetString()
        {
            // Returns the same text as GetTimeOffsetString.
            return GetTimeOffsetString();
        }
    }
}
