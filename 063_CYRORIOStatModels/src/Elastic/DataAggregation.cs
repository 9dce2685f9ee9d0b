namespace CYRORIO.Stat.Models.Elastic
{
    /// <summary>
    /// Contains aggregation result
    /// </summary>
    public class DataAggregation
    {
        /// <summary>
        /// Result keys
        /// </summary>
        public object[] Keys { get; set; } = new object[0];

        /// <summary>
        /// Result values
        /// </summary>
        public double?[] Values { get; set; } = new double?[0];

        /// <summary>
        /// Total number of items
        /// </summary>
        public long Count { get; set; } = 0;
    }
}
