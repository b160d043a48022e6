/*
 * Equality comparer that compares and hashes items by one selected field, such as p => p.Id, for
 * hashed sets, dictionaries or LINQ Distinct.
 */
using System;
using System.Collections.Generic;

namespace RenraLin.Helpers
{
    public class FieldEqualityComparer<TSource, TField> : IEqualityComparer<TSource>
    {
        private Func<TSource, TField> _fieldSelector;
        public FieldEqualityComparer(Func<TSource, TField> pkSelector)
        {
            _fieldSelector = pkSelector ?? throw new ArgumentNullException(nameof(pkSelector));
        }
        public bool Equals(TSource x, TSource y)
        {
            // Uses the field type's own Equals, called on x's field.
            return _fieldSelector.Invoke(x).Equals(_fieldSelector.Invoke(y));
        }

        public int GetHashCode(TSource obj)
        {
            return _fieldSelector.Invoke(obj).GetHashCode();
        }
    }
}
