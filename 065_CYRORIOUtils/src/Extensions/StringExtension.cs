/*
 * Provides string comparisons that ignore case under the invariant culture, an equality that
 * tolerates null with a comparison the caller chooses, and a Base64 shape check. It also decodes
 * base64url to UTF-8 text and joins segments so that exactly one delimiter stands between them.
 */
using System.Text.RegularExpressions;

namespace CYRORIO.Utils.Extensions
{
    /// <summary>
    /// 字符串扩展方法
    /// </summary>
    public static class StringExtension
    {
        #region # 第一部分：由方法组成的静态类 —— public static bool EqualsIgnoreCase(this string @string, string value)
        /// <summary>
        /// 扩展方法：是否相等（忽略大小写）
        /// </summary>
        /// <param name="string"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool EqualsIgnoreCase(this string @string, string value)
        {
            // Calls the instance method on the receiver, so a null receiver throws
            // NullReferenceException; the same holds for the three methods below.
            return @string.Equals(value, StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion
        
        #region # 第一部分：由方法组成的静态类 —— public static bool StartsWithIgnoreCase(this string @string, string value)
        /// <summary>
        /// 扩展方法：是否以开头值开始（忽略大小写）
        /// </summary>
        /// <param name="string"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool StartsWithIgnoreCase(this string @string, string value)
        {
            return @string.StartsWith(value, StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion

        #region # 第一部分：由方法组成的静态类 —— public static bool EndsWithIgnoreCase(this string @string, string value)
        /// <summary>
        /// 扩展方法：是否以结尾值结束（忽略大小写）
        /// </summary>
        /// <param name="string"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool EndsWithIgnoreCase(this string @string, string value)
        {
            return @string.EndsWith(value, StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion

        #region # 第一部分：由方法组成的静态类 —— public static bool ContainsIgnoreCase(this string @string, string value)
        /// <summary>
        /// 扩展方法：是否包含（忽略大小写）
        /// </summary>
        /// <param name="string"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ContainsIgnoreCase(this string @string, string value)
        {
            return @string.Contains(value, StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion

        #region # 第一部分：由方法组成的静态类 —— public static bool EqualsExt(this string sourceString, string anotherString, StringComparison comparisonType = StringComparison.CurrentCultureIgnoreCase)
        /// <summary>
        /// 扩展方法：判断两个字符串是否相等
        /// </summary>
        /// <param name="sourceString">字符串</param>
        /// <param name="anotherString">相比较的字符串</param>
        /// <param name="comparisonType">比较方式</param>
        /// <returns>布尔值</returns>
        public static bool EqualsExt(this string sourceString, string? anotherString, StringComparison comparisonType = StringComparison.CurrentCultureIgnoreCase)
        {
            // Null and empty count as the same value, so EqualsExt(null, "") is true. The default
            // comparison uses the current culture, not the invariant culture used above.
            if (string.IsNullOrEmpty(sourceString))//调用者得为非空
                return string.IsNullOrEmpty(anotherString);
            if (string.IsNullOrEmpty(anotherString))//如果为空则返回False
                return false;
            return sourceString.Equals(anotherString, comparisonType);
        }
        #endregion

        #region # 第一部分：由方法组成的静态类 —— public static bool IsBase64String(this string @string)
        /// <summary>
        /// 扩展方法：是否Base64字符串
        /// </summary>
        /// <param name="string"></param>
        /// <returns></returns>
        public static bool IsBase64String(this string @string)
        {
            // Surrounding whitespace is ignored; the trimmed length must then be a multiple of 4,
            // so 8 characters can pass and 6 cannot.
            @string = @string.Trim();
            // Only the standard alphabet is accepted, followed by up to three '=' at the end, so
            // the '-' and '_' of base64url fail.
            return (@string.Length % 4 == 0) && Regex.IsMatch(@string, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
        }
        #endregion

        #region # 第一部分：由方法组成的静态类 —— public static string FromBase64Url(string source)
        /// <summary>
        /// 将base64url编码的字符串解码
        /// base64url是Base64编码的一种方式，主要是字符表和base64编码稍有不同。
        /// 1.字符表中 “+”  用“ -” 代替,“/”  用“_”代替
        /// 2.“=” 不进行替换， 是否需要补足“=”与具体业务相关
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string FromBase64Url(string source)
        {
            // Maps the base64url alphabet back to the standard one; the replacements keep the
            // length, so source.Length can be used below.
            var decoded = source.Replace('_', '/').Replace('-', '+');
            // Restores padding from the remainder: 6 characters (remainder 2) get "==" to make 8,
            // 7 get "=", and a multiple of 4 gets none. Remainder 1 is left for FromBase64String
            // to reject.
            switch (source.Length % 4)
            {
                case 2: decoded += "=="; break;
                case 3: decoded += "="; break;
            }

            // Invalid Base64 throws FormatException; the decoded bytes are read as UTF-8 text.
            var data = Convert.FromBase64String(decoded);
            return System.Text.Encoding.UTF8.GetString(data);
        }
        #endregion

        #region # 第一部分：由方法组成的静态类 —— public static string Combine(this string @string, char demiliter, params string[] values)
        /// <summary>
        /// 扩展方法：串联字符串
        /// </summary>
        /// <param name="string"></param>
        /// <param name="demiliter"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static string Combine(this string @string, char demiliter, params string?[] values)
        {
            // Each Aggregate step trims the delimiter from the end of the text so far and from the
            // start of the next value, then joins them with one delimiter. For example,
            // "a/".Combine('/', "/b", "c") gives "a/b", then "a/b/c". A null entry in values
            // throws at TrimStart.
            if (values.Length == 0)
                return @string;
            //  为了发生式编程流畅性,让把两个字符串相加写在一个 Lambda 中,为此声明了 a 和 b 两个临时变量.
            return values.Aggregate(@string, (a, b) => a.TrimEnd(demiliter) + demiliter + b.TrimStart(demiliter));
        }
        #endregion
    }
}
