/*
 * GetDiff compares two sequences as sets under a given comparer and tags each distinct element
 * with Added, Deleted or None. Example: old {a,b} and new {b,c} give (a, Deleted), (b, None), (c,
 * Added), in hash-set order. For an element held by both sets, the new sequence's instance is
 * returned, since it enters the union first.
 */
namespace CYRORIO.DataProvider
{
    using System.Collections.Generic;
    using System.Linq;

    public static class CollectionUtil
    {
        public enum DiffType
        {
            None,
            Added,
            Deleted
        }
        public static IEnumerable<(T, DiffType)> GetDiff<T>(IEnumerable<T> olds, IEnumerable<T> news, IEqualityComparer<T> comparer)
        {
            var oldSet = olds.ToHashSet(comparer);
            var newSet = news.ToHashSet(comparer);

            var diffSet = new HashSet<T>(newSet.Concat(oldSet), comparer);

            return diffSet.Select(entry =>
            {
                bool oldHas = oldSet.Contains(entry);
                bool newHas = newSet.Contains(entry);
                if (oldHas && !newHas)
                {
                    return (entry, DiffType.Deleted);
                }
                if (!oldHas && newHas)
                {
                    return (entry, DiffType.Added);
                }
                if (oldHas && newHas)
                {
                    return (entry, DiffType.None);
                }

                // Unreachable, as every element of the union is in at least one of the two sets.
                throw new System.InvalidOperationException();
            });
        }
    }
}
