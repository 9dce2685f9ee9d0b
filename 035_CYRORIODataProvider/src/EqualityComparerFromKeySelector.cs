/*
 * Compares items by a key taken from each item. Two items are equal when they are the same
 * reference or both null, unequal when only one is null, and otherwise compared with the keys'
 * Equals.
 */
namespace CYRORIO.DataProvider
{
    using System;
    using System.Collections.Generic;

    public class EqualityComparerFromKeySelector<T, K> : EqualityComparer<T> where K : IEquatable<K>
    {
        private readonly Func<T, K> _keySelector;

        public EqualityComparerFromKeySelector(Func<T, K> keySelector)
        {
            this._keySelector = keySelector;
        }

        public override bool Equals(T left, T right)
        {
            if ((object)left == (object)right) return true;
            if (left is null || right is null) return false;
            return _keySelector(left).Equals(_keySelector(right));
        }

        public override int GetHashCode(T val)
        {
            // Hashes the selected key, so items with equal keys get equal hashes.
            return _keySelector(val).GetHashCode();
        }
    } 
}
