/*
 * Adapts a pair of delegates into an IEqualityComparer<T> for LINQ and hash-based collections.
 */
using System;
using System.Collections.Generic;

namespace Valvonix.Toolbox.Tools
{
    public class FuncEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> comparer;
        private readonly Func<T, int> hash;

        /// <summary>
        /// A constant hash of 0 agrees with any equality function but puts every item in one
        /// bucket, so each lookup compares against all earlier items.
        /// </summary>
        public FuncEqualityComparer(Func<T, T, bool> comparer)
            : this(comparer, t => 0) { }

        public FuncEqualityComparer(Func<T, T, bool> comparer, Func<T, int> hash)
        {
            this.comparer = comparer;
            this.hash = hash;
        }

        public bool Equals(T x, T y)
        {
            return comparer(x, y);
        }

        public int GetHashCode(T obj)
        {
            return hash(obj);
        }
    }
}
