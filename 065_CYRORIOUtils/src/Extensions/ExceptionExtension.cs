/*
 * Decides whether a caught exception should be thrown again, and builds readable text from
 * exception chains. IsRethrow accepts a ProblemException whose KnownType is above 未知错误, or an
 * exception whose message starts with one of the given prefixes, ignoring case; Rethrow then
 * throws the same instance. GetMessage uses GetInnerException to add the innermost exception's
 * text to the outer message.
 */
namespace CYRORIO.Utils.Extensions
{
    /// <summary>
    /// 异常扩展方法类
    /// </summary>
    public static class ExceptionExtension
    {
        #region # 第一部分：由方法组成的静态类 —— public static bool IsRethrow(this Exception ex, string[] prefix = null)
        /// <summary>
        /// 判断是否需要重新抛出
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static bool IsRethrow(this Exception ex, string[]? prefix = null)
        {
            if (ex is null) return false;
            // Checked before the prefixes, so such an exception is rethrown even when prefix is
            // null.
            if (ex is Exceptions.ProblemException pex && pex.KnownType > Exceptions.ProblemKnownType.未知错误)
                return true;
            if (prefix == null) return false;

            // An empty prefix array yields false.
            return prefix.Any(p => ex.Message.StartsWithIgnoreCase(p));
        }
        #endregion

        #region # 第一部分：由方法组成的静态类 —— public static void Rethrow(this Exception ex, string[] prefix = null)
        /// <summary>
        /// 如果需要则抛出异常，由和Exceptions的前缀或者已知业务异常决定
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="prefix"></param>
        public static void Rethrow(this Exception ex, string[]? prefix = null)
        {
            // A null ex makes IsRethrow return false, so nothing is thrown.
            if (ex.IsRethrow(prefix)) throw ex;
        }
        #endregion

        #region # 第一部分：由方法组成的静态类 —— public static Exception GetInnerException(this Exception ex)
        /// <summary>
        /// 获得最里层的异常实体
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static Exception GetInnerException(this Exception ex)
        {
            if (ex is AggregateException aex)
            {
                // For an aggregate, InnerException is tried first and the first of InnerExceptions
                // is the fallback. For example, an AggregateException wrapping an IOException that
                // wraps a SocketException resolves to the SocketException; an aggregate with no
                // inner exceptions is itself the result.
                var item = aex.InnerException ?? aex.InnerExceptions.FirstOrDefault();
                if (item is null) return ex;

                return item.GetInnerException();
            }

            if (ex.InnerException is null) return ex;

            return ex.InnerException.GetInnerException();
        }
        #endregion

        #region # 第一部分：由方法组成的静态类 —— public static string GetMessage(this Exception ex)
        /// <summary>
        /// 获得异常消息
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetMessage(this Exception ex)
        {
            string message = ex.Message;
            var inner = ex.GetInnerException();
            // GetInnerException returns ex itself when there is no inner exception, and a message
            // contains itself, so nothing is added in that case. "Save failed" wrapping "disk
            // full" gives "Save failed（disk full）", and a ProblemException then also gets " with
            // code" and its Code.
            if (inner is not null && !ex.Message.ContainsIgnoreCase(inner.Message))
                message += $"（{inner.Message}）";

            if (ex is Exceptions.ProblemException pex)
                message += $" with code {pex.Code}";

            return message;
        }
        #endregion
    }
}
