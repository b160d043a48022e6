/*
 * Equality comparer built from two delegates, so equality and hashing can be supplied inline
 * without writing a new class.
 */
using System;
using System.Collections.Generic;

namespace RenraLin.Helpers
{
    public class GenericEqualityComparer<T> : IEqualityComparer<T>
    {
        private Func<T, T, bool> _equalsFunc;
        private Func<T, int> _getHashCodeFunc;
        /// <summary>
        /// Both delegates are required and must agree: items the first calls equal need equal hash
        /// codes, or hashed collections miss matches.
        /// </summary>
        public GenericEqualityComparer(Func<T, T, bool> equalsFunc, Func<T, int> getHashCodeFunc)
        {
            _equalsFunc = equalsFunc ?? throw new ArgumentNullException(nameof(equalsFunc));
            _getHashCodeFunc = getHashCodeFunc ?? throw new ArgumentNullException(nameof(getHashCodeFunc));
        }

        public bool Equals(T x, T y)
        {
            return _equalsFunc.Invoke(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _getHashCodeFunc.Invoke(obj);
        }
    }
}
