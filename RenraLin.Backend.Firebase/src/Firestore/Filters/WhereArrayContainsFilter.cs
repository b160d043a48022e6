/*
 * Matches documents whose FieldPath array contains the single Value.
 */
namespace RenraLin.Backend.Firebase.Firestore.Filters
{
    public class WhereArrayContainsFilter : BaseFilter
    {
    }
}
