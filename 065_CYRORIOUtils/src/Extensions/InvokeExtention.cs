/*
 * Runs an optional function on a default value and returns its result, falling back to that
 * default when the function is missing or returns null.
 */
namespace CYRORIO.Utils.Extensions
{
    /// <summary>
    /// 通用对象委托的执行扩展
    /// </summary>
    public static class InvokeExtention
    {
        #region # 第一部分：由方法组成的静态类 —— public static TReturn InvokeOrDefault<T, TReturn>(this Func<T, TReturn> func, T @default)
        /// <summary>
        /// 执行委托方法并返回结果，结果为空或失败则返回默认值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TReturn"></typeparam>
        /// <param name="func"></param>
        /// <param name="default">默认值</param>
        /// <returns></returns>
        public static TReturn InvokeOrDefault<T, TReturn>(this Func<T, TReturn>? func, T @default) where T : class, TReturn where TReturn : class
        {
            // The default is also the function's argument; there is no catch, so an exception from
            // func reaches the caller.
            var result = (func?.Invoke(@default) ?? default)!;
            if (result is null)
                result = @default;
            return result;
        }
        #endregion
    }
}
