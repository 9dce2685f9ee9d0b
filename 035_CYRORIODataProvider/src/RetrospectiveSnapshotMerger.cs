/*
 * Builds a retrospective result by diffing earlier items against current ones by key, keeping each
 * item and marking it when it exists only among the earlier ones.
 */
namespace CYRORIO.DataProvider
{
    using CYRORIO.Stat.Models.Interfaces;
    using CYRORIO.Utils;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class RetrospectiveSnapshotMerger<T, K> : IRetrospectiveSnapshotMerger<T> where T : class, ISupportDataDeleted where K : IEquatable<K>
    {
        private readonly Func<T, K> _keySelector;

        public RetrospectiveSnapshotMerger(Func<T, K> keySelector)
        {
            this._keySelector = keySelector;
        }

        /// <summary>
        /// Merge to get a retrospective result.
        /// </summary>
        public IReadOnlyCollection<T> Merge(IEnumerable<T> old, IEnumerable<T> @new)
        {
            // Earlier items already flagged DataDeleted are left out before diffing. DataDeleted
            // is then set on each returned item itself, true only for Deleted. For items in both
            // sets, the @new instance is returned.
            return CollectionUtil.GetDiff(old.Where(x=>!x.DataDeleted), @new, new EqualityComparerFromKeySelector<T,K>(this._keySelector))
                .Select(x=> { x.Item1.DataDeleted = x.Item2 == CollectionUtil.DiffType.Deleted;  return x.Item1; }).ToList();
        }
    }
}
