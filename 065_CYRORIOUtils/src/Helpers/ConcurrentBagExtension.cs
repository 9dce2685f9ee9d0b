/*
 * Adds each element of an array to a ConcurrentBag.
 */
using System.Collections.Concurrent;

namespace CYRORIO.Utils.Helpers
{
    /// <summary>
    /// ConcurrentBag扩展方法类
    /// </summary>
    public static class ConcurrentBagExtension
    {
        #region # 第一部分：由方法组成的静态类 —— public static void AddRange<T>(this ConcurrentBag<T> bag, T[] values) 
        /// <summary>
        /// 安全添加
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bag"></param>
        /// <param name="values"></param>
        public static void AddRange<T>(this ConcurrentBag<T> bag, T[] values)
        {
            // Each Add is thread-safe on its own, but the loop is not atomic, so other threads can
            // see only part of values; duplicates are all kept.
            foreach (var value in values)
                bag.Add(value);
        }
        #endregion
    }
}
