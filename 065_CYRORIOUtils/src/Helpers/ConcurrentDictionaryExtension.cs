/*
 * Copies an array of key/value pairs into a ConcurrentDictionary, adding new keys and overwriting
 * existing ones.
 */
using System.Collections.Concurrent;

namespace CYRORIO.Utils.Helpers
{
    /// <summary>
    /// ConcurrentDictionary扩展方法类
    /// </summary>
    public static class ConcurrentDictionaryExtension
    {
        #region # 第一部分：由方法组成的静态类 —— public static void AddOrUpdate<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue>[] values) 
        /// <summary>
        /// 安全添加
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary"></param>
        /// <param name="values"></param>
        public static void AddOrUpdate<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue>[] values)
        {
            // The indexer set adds or replaces, so a key repeated in values ends with its last
            // value: (k,1),(k,2) leaves k = 2. Each write is atomic, but the batch is not.
            foreach (var value in values)
                dictionary[value.Key] = value.Value;
        }
        #endregion
    }
}
