/*
 * Matches documents whose FieldPath array holds any element of Values.
 */
namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class WhereArrayContainsAnyFilter : BaseFilter
    {
    }
}
