/*
 * Turns a URL query string into a serializable search description and offers helpers that add
 * host-id and deleted-flag filters afterwards. Parse reads each query key once and routes it by
 * name to paging, sorting, include/exclude, aggregation or field-filter handling. For each field
 * it calls ParseFieldKey to decide whether the field goes into the Header part (keys that resolve
 * under the Detail index name) or into the top-level part. Keys with DataQueryList's prefix are
 * skipped in that loop and handed, with the whole query, to DataQueryList.Parse. The Init methods
 * create missing nested objects so the Add methods can extend arrays without null checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;
using Nest;
using CYRORIO.Stat.Models.Extensions;


namespace CYRORIO.Stat.Models.Elastic
{
    public class DataQuery
    {
        /// <summary>
        /// Query keys starting with this prefix become field filters in Parse; ParseFieldKey
        /// rewrites ExtFieldPrefix into it before resolving the field.
        /// </summary>
        public const string FieldPrefix = "field.";
        public const string ExtFieldPrefix = "ext.field.";



        /// <summary>
        /// Parse fills this from the query value whose key equals CYRORIOStatConstants.HostId.
        /// </summary>
        [JsonProperty(PropertyName = "Id")]
        public string Id { get; set; }

        /// <summary>
        /// Parse sets this to 0 and overwrites it only when the matching key's value parses as an
        /// int; an unparsable value keeps the previous value.
        /// </summary>
        [JsonProperty(PropertyName = "Offset")]
        public int? Offset { get; set; }

        /// <summary>
        /// Parse starts this at the caller's default size; the full and short size keys can both
        /// replace it, and the one read last wins.
        /// </summary>
        [JsonProperty(PropertyName = "Size")]
        public int? Size { get; set; }

        /// <summary>
        /// Set to the same default as Size, but overridden through separate full and short
        /// group-by-size keys.
        /// </summary>
        [JsonProperty(PropertyName = "GroupBySize")]
        public int? GroupBySize { get; set; }

        /// <summary>
        /// Parse fills this from the value whose key equals CYRORIOStatConstants.CollTime.
        /// </summary>
        [JsonProperty(PropertyName = "Query")]
        public string Query { get; set; }

        /// <summary>
        /// Holds the entries whose field keys ParseFieldKey flagged as Detail fields; the top-level
        /// properties hold the rest.
        /// </summary>
        [JsonProperty(PropertyName = "Header")]
        public HeaderPart Header { get; set; }

        [JsonProperty(PropertyName = "Includes")]
        public string[] Includes { get; set; }

        [JsonProperty(PropertyName = "Excludes")]
        public string[] Excludes { get; set; }

        [JsonProperty(PropertyName = "Filter")]
        public FilterPart Filter { get; set; }

        [JsonProperty(PropertyName = "Sorting")]
        public DataSort[] Sorting { get; set; }

        [JsonProperty(PropertyName = "Aggregations")]
        public AggregationsPart Aggregations { get; set; }

        /// <summary>
        /// Built by DataQueryList.Parse from the same query string, after the main loop has ignored
        /// that class's own prefixed keys.
        /// </summary>
        [JsonProperty(PropertyName = "ExtQueryList")]
        public DataQueryList ExtQueryList { get; set; }



        /// <summary>
        /// One text condition; Parse sets Operator from a Description-prefixed value and falls back
        /// to Contains.
        /// </summary>
        public class TextFilter
        {
            public string Field { get; set; }
            public string Value { get; set; }
            public TextFilterOperator Operator { get; set; }
        }

        /// <summary>
        /// Only added through AddFilterBoolDataDeleted; Parse never creates these.
        /// </summary>
        public class BoolFilter
        {
            public string Field { get; set; }
            public bool Value { get; set; }
        }

        /// <summary>
        /// Parse fills both bounds from two long values, so they are whole numbers stored as
        /// doubles.
        /// </summary>
        public class RangeFilter
        {
            public string Field { get; set; }

            [JsonProperty(PropertyName = "MinValue")]
            public double? MinValue { get; set; }

            [JsonProperty(PropertyName = "MaxValue")]
            public double? MaxValue { get; set; }
        }

        /// <summary>
        /// Parse fills both bounds when both halves of a two-part value parse as DateTime.
        /// </summary>
        public class DateFilter
        {
            public string Field { get; set; }

            [JsonProperty(PropertyName = "MinValue")]
            public DateTime? MinValue { get; set; }

            [JsonProperty(PropertyName = "MaxValue")]
            public DateTime? MaxValue { get; set; }
        }

        /// <summary>
        /// Parse always fills Text, Range and Date (possibly as empty arrays) and leaves Bool null.
        /// </summary>
        public class FilterPart
        {
            [JsonProperty(PropertyName = "Text")]
            public TextFilter[] Text { get; set; }

            [JsonProperty(PropertyName = "Bool")]
            public BoolFilter[] Bool { get; set; }

            [JsonProperty(PropertyName = "Range")]
            public RangeFilter[] Range { get; set; }

            [JsonProperty(PropertyName = "Date")]
            public DateFilter[] Date { get; set; }
        }

        /// <summary>
        /// Value uses Nest's SortOrder; Parse defaults it to Ascending.
        /// </summary>
        public class DataSort
        {
            public string Field { get; set; }
            public SortOrder Value { get; set; }
        }

        /// <summary>
        /// Each member holds the raw query value unparsed; Parse attaches an instance only if at
        /// least one member is non-blank.
        /// </summary>
        public class AggregationsPart
        {
            [JsonProperty(PropertyName = "GroupBy")]
            public string GroupBy { get; set; }

            [JsonProperty(PropertyName = "Average")]
            public string Average { get; set; }

            [JsonProperty(PropertyName = "Max")]
            public string Max { get; set; }

            [JsonProperty(PropertyName = "Min")]
            public string Min { get; set; }

            [JsonProperty(PropertyName = "Sum")]
            public string Sum { get; set; }
        }

        /// <summary>
        /// Mirrors the top-level include, filter, sorting and aggregation members for Detail
        /// fields.
        /// </summary>
        public class HeaderPart
        {
            [JsonProperty(PropertyName = "Includes")]
            public string[] Includes { get; set; }

            [JsonProperty(PropertyName = "Excludes")]
            public string[] Excludes { get; set; }

            [JsonProperty(PropertyName = "Filter")]
            public FilterPart Filter { get; set; }

            [JsonProperty(PropertyName = "Sorting")]
            public DataSort[] Sorting { get; set; }

            [JsonProperty(PropertyName = "Aggregations")]
            public AggregationsPart Aggregations { get; set; }
        }



        /// <summary>
        /// Normalizes a field key and reports whether it belongs to the Detail index (isIncExtLog)
        /// along with the bare field name. Null or empty input yields false and an empty name.
        /// </summary>
        private static void ParseFieldKey(string fieldKey, out bool isIncExtLog, out string fieldText)
        {
            isIncExtLog = false;
            fieldText = string.Empty;

            if (string.IsNullOrEmpty(fieldKey))
            {
                return;
            }

            // Replace rewrites every occurrence, not just a leading one, so "ext.field.cpu"
            // becomes "field.cpu" before the lookups below.
            fieldKey = fieldKey.Replace(ExtFieldPrefix, FieldPrefix).Trim();

            string fieldFullText;
            // Keys already prefixed with an index name are kept as given; a few well-known keys
            // are mapped to their long field names.
            if (fieldKey.StartsWithIgnoreCase(CYRORIOStatIndexNames.Info) || fieldKey.StartsWithIgnoreCase(CYRORIOStatIndexNames.Detail))
            {
                fieldFullText = fieldKey;
            }
            else if (fieldKey.EqualsIgnoreCase(CYRORIOStatConstants.HostId))
            {
                fieldFullText = CYRORIOStatConstants.HostId;
            }
            else if (fieldKey.EqualsIgnoreCase(CYRORIOStatConstants.CollTime))
            {
                fieldFullText = CYRORIOStatConstants.CollTimeLongField;
            }
            else if (fieldKey.EqualsIgnoreCase(CYRORIOStatConstants.AgtRegTime))
            {
                fieldFullText = CYRORIOStatConstants.AgtRegTimeLongField;
            }
            else if (fieldKey.EqualsIgnoreCase(CYRORIOStatConstants.AgtRegStatus))
            {
                fieldFullText = CYRORIOStatConstants.AgtRegStatusLongField;
            }
            else if (fieldKey.EqualsIgnoreCase(CYRORIOStatConstants.IsDataDeleted))
            {
                fieldFullText = CYRORIOStatConstants.IsDataDeletedField;
            }
            else
            {
                // Any other key gets the Info prefix, which the Info branch below strips again.
                // The result is the trimmed key itself, with isIncExtLog false.
                fieldFullText = CYRORIOStatIndexNames.Info + fieldKey;
            }

            // Detail is tested before Info, so a key that starts with the Detail name is always
            // flagged as a Detail field.
            if (fieldFullText.StartsWithIgnoreCase(CYRORIOStatIndexNames.Detail))
            {
                isIncExtLog = true;
                fieldText = fieldFullText.Substring(CYRORIOStatIndexNames.Detail.Length);
                return;
            }

            if (fieldFullText.StartsWithIgnoreCase(CYRORIOStatIndexNames.Info))
            {
                fieldText = fieldFullText.Substring(CYRORIOStatIndexNames.Info.Length);
                return;
            }

            // Reached only by a mapped constant that starts with neither index name; it is
            // returned unchanged.
            fieldText = fieldFullText;
        }

        /// <summary>
        /// Builds a DataQuery from a URL query string, using elasticDefautSize as the default for
        /// both Size and GroupBySize. Unknown keys are ignored.
        /// </summary>
        public static DataQuery Parse(string urlQuery, int elasticDefautSize)
        {
            var result = new DataQuery
            {
                Header = new HeaderPart(),
                Filter = new FilterPart(),

                Offset = 0,
                Size = elasticDefautSize,
                GroupBySize = elasticDefautSize,
            };
            // Header.Filter is created here so the array assignments after the loop can write into
            // it without a null check.
            result.Header.Filter = new FilterPart();

            #region 解析 @ 字段

            // ParseQueryString joins the values of a repeated key with commas and gives a null key
            // to a bare value without '='. The loop below skips null keys.
            var queryMap = HttpUtility.ParseQueryString(urlQuery);



            // These two are shared by every ParseFieldKey call in the loop, so they always hold
            // the result of the most recent call, including one made for an earlier key.
            bool isIncExtField = false;
            string fieldText = string.Empty;

            // sortingList receives Detail fields (Header.Sorting) and sortingList2 receives the
            // rest (Sorting); each header/plain list pair below splits the same way.
            var sortingList = new List<DataSort>();
            var sortingList2 = new List<DataSort>();

            var headerIncludeList = new List<string>();
            var includeList = new List<string>();
            var headerExcludeList = new List<string>();
            var excludeList = new List<string>();

            var headerTextFilters = new List<TextFilter>();
            var textFilters = new List<TextFilter>();
            var headerRangeFilters = new List<RangeFilter>();
            var rangeFilters = new List<RangeFilter>();
            var headerDateFilters = new List<DateFilter>();
            var dateFilters = new List<DateFilter>();

            var headerAggregationsPart = new AggregationsPart();
            var aggregationsPart = new AggregationsPart();
            foreach (var elemName in queryMap.Keys)
            {
                var elemNameString = elemName?.ToString();
                // DataQueryList prefixed keys are left for DataQueryList.Parse, which reads the
                // whole query string at the end.
                if (string.IsNullOrWhiteSpace(elemNameString) || elemNameString.StartsWithIgnoreCase(DataQueryList.FieldPrefix))
                {
                    continue;
                }

                if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.SortingNameShort))
                {
                    // The sort value is a colon-separated token list. Direction tokens set the
                    // order, and any other token is parsed as the field. With tokens F:D, where D
                    // equals SortingDescName, the result is field F, Descending. If several tokens
                    // of a kind appear, the last one wins.
                    var sortExprs = queryMap[elemNameString].Split(':');

                    var tmpSortValue = SortOrder.Ascending;
                    foreach (var sortExpr in sortExprs)
                    {
                        if (sortExpr.EqualsIgnoreCase(CYRORIOStatConstants.SortingDescName))
                        {
                            tmpSortValue = SortOrder.Descending;
                        }
                        else if (sortExpr.EqualsIgnoreCase(CYRORIOStatConstants.SortingAscName))
                        {
                            tmpSortValue = SortOrder.Ascending;
                        }
                        else
                        {
                            ParseFieldKey(sortExpr, out isIncExtField, out fieldText);
                        }
                    }

                    // If the value had no field token, Field and the Detail flag are whatever the
                    // previous ParseFieldKey call left, or empty and false if there was none.
                    var dataSort = new DataSort
                    {
                        Field = fieldText,
                        Value = tmpSortValue,
                    };
                    if (isIncExtField)
                    {
                        sortingList.Add(dataSort);
                    }
                    else
                    {
                        sortingList2.Add(dataSort);
                    }
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.OffsetNameShort))
                {
                    if (int.TryParse(queryMap[elemNameString], out int intValue))
                    {
                        result.Offset = intValue;
                    }
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.SizeNameFull) ||
                    elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.SizeNameShort))
                {
                    if (int.TryParse(queryMap[elemNameString], out int intValue))
                    {
                        result.Size = intValue;
                    }
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.GroupBySizeNameFull) ||
                    elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.GroupBySizeNameShort))
                {
                    if (int.TryParse(queryMap[elemNameString], out int intValue))
                    {
                        result.GroupBySize = intValue;
                    }
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.HostId))
                {
                    result.Id = queryMap[elemNameString];
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.CollTime))
                {
                    result.Query = queryMap[elemNameString];
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.HeaderName))
                {
                    // A comma-separated list in which each entry is routed separately, so one
                    // value can feed both Header.Includes and Includes. Empty entries are dropped.
                    var includeFields = queryMap[elemNameString].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var includeField in includeFields)
                    {
                        ParseFieldKey(includeField, out isIncExtField, out fieldText);
                        if (isIncExtField)
                        {
                            headerIncludeList.Add(fieldText);
                        }
                        else
                        {
                            includeList.Add(fieldText);
                        }
                    }
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.FooterName))
                {
                    // Same split as the include list, but entries go to the exclude lists.
                    var excludeFields = queryMap[elemNameString].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var excludeField in excludeFields)
                    {
                        ParseFieldKey(excludeField, out isIncExtField, out fieldText);
                        if (isIncExtField)
                        {
                            headerExcludeList.Add(fieldText);
                        }
                        else
                        {
                            excludeList.Add(fieldText);
                        }
                    }
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.AggGroupByHeaderNameShort))
                {
                    // These short-named keys fill the Header aggregation part; the longer-named
                    // keys further down fill the top-level part.
                    headerAggregationsPart.GroupBy = queryMap[elemNameString];
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.AggAverageHeaderNameShort))
                {
                    headerAggregationsPart.Average = queryMap[elemNameString];
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.AggMaxHeaderNameShort))
                {
                    headerAggregationsPart.Max = queryMap[elemNameString];
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.AggMinHeaderNameShort))
                {
                    headerAggregationsPart.Min = queryMap[elemNameString];
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.AggSumHeaderNameShort))
                {
                    headerAggregationsPart.Sum = queryMap[elemNameString];
                }



                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.AggGroupByName))
                {
                    aggregationsPart.GroupBy = queryMap[elemNameString];
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.AggAverageName))
                {
                    aggregationsPart.Average = queryMap[elemNameString];
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.AggMaxName))
                {
                    aggregationsPart.Max = queryMap[elemNameString];
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.AggMinName))
                {
                    aggregationsPart.Min = queryMap[elemNameString];
                }
                else if (elemNameString.EqualsIgnoreCase(CYRORIOStatConstants.AggSumName))
                {
                    aggregationsPart.Sum = queryMap[elemNameString];
                }



                else if (elemNameString.StartsWithIgnoreCase(FieldPrefix))
                {
                    // A field key takes one of three forms: a two-part range value becomes a range
                    // or date filter, and anything else becomes a text filter.
                    var elemValue = queryMap[elemNameString];

                    ParseFieldKey(elemNameString, out isIncExtField, out fieldText);

                    var textFilterOperator = TextFilterOperator.Contains;
                    // Each TextFilterOperator member is checked for a Description attribute
                    // through reflection. If the value starts with that description followed by
                    // FilterPairName, the first such member becomes the operator. The value then
                    // loses the description plus one character.
                    foreach (TextFilterOperator tmptextFilterOperator in Enum.GetValues(typeof(TextFilterOperator)))
                    {
                        var filterPrefix = (tmptextFilterOperator.GetType().GetMember(tmptextFilterOperator.ToString()).Where(x => x.MemberType == MemberTypes.Field).FirstOrDefault().GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute)?.Description;
                        if (!string.IsNullOrWhiteSpace(filterPrefix) && elemValue.StartsWithIgnoreCase(filterPrefix + CYRORIOStatConstants.FilterPairName))
                        {
                            elemValue = elemValue.Substring((filterPrefix ?? string.Empty).Length + 1);
                            textFilterOperator = tmptextFilterOperator;
                            break;
                        }
                    }

                    string[] elemValueParts;
                    // Empty pieces are removed, so a value with the separator at one end gives one
                    // part and stays a text filter; three or more parts also stay text.
                    elemValueParts = elemValue.Split(new string[] { CYRORIOStatConstants.RangeSeparator }, StringSplitOptions.RemoveEmptyEntries);
                    if (elemValueParts.Length == 2)
                    {
                        // Both halves must parse as long for a range filter. The bounds are
                        // assigned in the order given and are never swapped.
                        if (long.TryParse(elemValueParts[0], out long leftValue) && long.TryParse(elemValueParts[1], out long rightValue))
                        {
                            var rangeFilter = new RangeFilter
                            {
                                Field = fieldText,
                                MinValue = leftValue,
                                MaxValue = rightValue,
                            };
                            if (isIncExtField)
                            {
                                headerRangeFilters.Add(rangeFilter);
                            }
                            else
                            {
                                rangeFilters.Add(rangeFilter);
                            }
                        }

                        // This check is independent of the long check above, so a two-part value
                        // can yield a range filter, a date filter, both, or neither. If neither
                        // check passes, the value is dropped entirely.
                        if (DateTime.TryParse(elemValueParts[0], out DateTime dateLeftValue) && DateTime.TryParse(elemValueParts[1], out DateTime dateRightValue))
                        {
                            var dateFilter = new DateFilter
                            {
                                Field = fieldText,
                                MinValue = dateLeftValue,
                                MaxValue = dateRightValue,
                            };
                            if (isIncExtField)
                            {
                                headerDateFilters.Add(dateFilter);
                            }
                            else
                            {
                                dateFilters.Add(dateFilter);
                            }
                        }
                    }
                    else
                    {
                        // The remaining value, after any operator prefix has been removed, is
                        // stored as typed.
                        var elemTextFilter = new TextFilter
                        {
                            Field = fieldText,
                            Value = elemValue,
                            Operator = textFilterOperator
                        };
                        if (isIncExtField)
                        {
                            headerTextFilters.Add(elemTextFilter);
                        }
                        else
                        {
                            textFilters.Add(elemTextFilter);
                        }
                    }
                }

            }

            #endregion

            // Every list becomes an array even when empty, so callers see empty arrays rather than
            // null for sorting, includes, excludes and the three filter kinds.
            result.Header.Sorting = sortingList.ToArray();
            result.Sorting = sortingList2.ToArray();

            result.Header.Filter.Text = headerTextFilters.ToArray();
            result.Header.Filter.Range = headerRangeFilters.ToArray();
            result.Header.Filter.Date = headerDateFilters.ToArray();

            result.Filter.Text = textFilters.ToArray();
            result.Filter.Range = rangeFilters.ToArray();
            result.Filter.Date = dateFilters.ToArray();

            result.Header.Includes = headerIncludeList.ToArray();
            result.Includes = includeList.ToArray();
            result.Header.Excludes = headerExcludeList.ToArray();
            result.Excludes = excludeList.ToArray();

            // DataQueryList reads the same query string with the same default size; its prefixed
            // keys were skipped in the loop above.
            result.ExtQueryList = DataQueryList.Parse(urlQuery, elasticDefautSize);

            // Null members concatenate as empty strings. If all five are null or whitespace, the
            // sum is blank and Aggregations stays null.
            if (!string.IsNullOrWhiteSpace(headerAggregationsPart.GroupBy + headerAggregationsPart.Average + headerAggregationsPart.Max + headerAggregationsPart.Min + headerAggregationsPart.Sum))
            {
                result.Header.Aggregations = headerAggregationsPart;
            }
            if (!string.IsNullOrWhiteSpace(aggregationsPart.GroupBy + aggregationsPart.Average + aggregationsPart.Max + aggregationsPart.Min + aggregationsPart.Sum))
            {
                result.Aggregations = aggregationsPart;
            }

            return result;
        }



        /// <summary>
        /// Creates Header, Header.Filter and an empty Text array only where they are null; existing
        /// data is left alone, so repeated calls do nothing more.
        /// </summary>
        public void InitHeaderFilterText()
        {
            if (Header == null)
            {
                Header = new HeaderPart();
            }
            if (Header.Filter == null)
            {
                Header.Filter = new FilterPart();
            }
            if (Header.Filter.Text == null)
            {
                Header.Filter.Text = new TextFilter[0];
            }
        }

        /// <summary>
        /// Adds one text filter on the host-id field whose value is all hids joined with
        /// FilterValueSeparator. An empty array gives an empty value, and a null array makes
        /// string.Join throw ArgumentNullException.
        /// </summary>
        public void AddHeaderFilterTextHids(string[] hids)
        {
            this.InitHeaderFilterText();

            // TextFilter does not override equality, so Union compares by reference. The new
            // instance is therefore always appended after the existing filters.
            this.Header.Filter.Text = this.Header.Filter.Text.Union(new TextFilter[] { new TextFilter {
                                        Field = CYRORIOStatConstants.HostId, Value = string.Join(CYRORIOStatConstants.FilterValueSeparator, hids)
                                    } }
                                ).ToArray();
        }



        /// <summary>
        /// Bool is the one FilterPart array Parse leaves null, so it must be created before
        /// AddFilterBoolDataDeleted can use Union on it.
        /// </summary>
        public void InitFilterBool()
        {
            if (Filter == null)
            {
                Filter = new FilterPart();
            }
            if (Filter.Bool == null)
            {
                Filter.Bool = new BoolFilter[0];
            }
        }

        /// <summary>
        /// Each call appends another filter on IsDataDeletedField, because the Union below compares
        /// BoolFilter by reference. Calling it twice leaves two entries, even with the same value.
        /// </summary>
        public void AddFilterBoolDataDeleted(bool value)
        {
            this.InitFilterBool();

            this.Filter.Bool = this.Filter.Bool.Union(new BoolFilter[] {
                new BoolFilter {
                    Field = CYRORIOStatConstants.IsDataDeletedField, Value = value
                }
            }).ToArray();
        }
    }
}
