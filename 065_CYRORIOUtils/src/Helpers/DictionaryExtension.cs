/*
 * Copies an array of key/value pairs into a Dictionary, adding new keys and overwriting existing
 * ones.
 */
namespace CYRORIO.Utils.Helpers
{
    /// <summary>
    /// Dictionary扩展方法类
    /// </summary>
    public static class DictionaryExtension
    {
        #region # 第一部分：由方法组成的静态类 —— public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue>[] values) 
        /// <summary>
        /// 安全添加
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionary"></param>
        /// <param name="values"></param>
        public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue>[] values)
        {
            // A key repeated in values keeps its last value; Dictionary is not thread-safe, so
            // concurrent callers must lock around this call.
            foreach (var value in values)
                dictionary[value.Key] = value.Value;
        }
        #endregion
    }
}
