/*
 * One query condition: a FieldPath with either a single Value or a Values collection.
 */
using System.Collections;

namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class BaseFilter
    {
        public string FieldPath { get; set; }

        public object Value { get; set; }

        public IEnumerable Values { get; set; }
    }
}
